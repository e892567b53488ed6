using System;
using System.Resources;
using System.Reflection;


namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// <see cref="WmrSensorType"/> describes the various sensor types that can be used in a WMR logger
	/// </summary>
	public class WmrSensorType
	{
		/// <summary>
		/// Specifies all possible sensor types
		/// </summary>
		public enum SensorEnum{NoLogging = 0,SingleChannel = 1,BiDirectional = 2,Independant = 12,SingleChannelAlarm = 13};

		/// <summary> Resource Manager to load resources from </summary>
		private static ResourceManager resourceManager =
			new ResourceManager("WmrLoggerDB.Language", Assembly.GetExecutingAssembly());

		/// <summary>
		/// Defaults to SingleChannel, although the only constructor shown always overwrites it.
		/// </summary>
		private SensorEnum m_enSensorEnum = SensorEnum.SingleChannel;

		/// <summary>
		/// <see cref="WmrSensorType.SensorEnum"/> this <see cref="WmrSensorType"/> gives the description of
		/// </summary>
		public SensorEnum enSensor
		{
			get
			{
				return m_enSensorEnum;
			}
		}

		/// <summary>
		/// The description of this <see cref="WmrSensorType.SensorEnum"/>
		/// </summary>
		public string Description
		{
			get { return ToString(); }
		}
	

		/// <summary>
		/// Constructs a default instance of a <see cref="WmrSensorType"/>
		/// </summary>
		/// <param name="a_enSensorEnum">The <see cref="WmrSensorType.SensorEnum"/> member to construct this <see cref="WmrSensorType"/> with</param>
		public WmrSensorType(SensorEnum a_enSensorEnum)
		{
			m_enSensorEnum = a_enSensorEnum;
		}

		/// <summary>
		/// Returns a list of <see cref="WmrSensorType"/>s
		/// </summary>
		public static WmrSensorType[] GetUnits()
		{
			// The list order is the display order and differs from numeric order only in placing
			// 12 before 13 after 2; a new member must be added here and in GetDescription.
			return new WmrSensorType[] {
										   new WmrSensorType(SensorEnum.NoLogging),
										   new WmrSensorType(SensorEnum.SingleChannel),
										   new WmrSensorType(SensorEnum.BiDirectional),
										   new WmrSensorType(SensorEnum.Independant),
										   new WmrSensorType(SensorEnum.SingleChannelAlarm)};
		}

		/// <summary>
		/// Gets the descriptoon of a <see cref="WmrSensorType"/> as a result of a given sensor type
		/// </summary>
		/// <param name="a_enDataUnits"><see cref="WmrSensorType.SensorEnum"/></param>
		/// <returns>String</returns>
		public static string GetDescription(WmrSensorType.SensorEnum a_enDataUnits)
		{
			// An undefined sensor value, such as an unchecked int cast, returns this empty string.
			string strDescription = "";
			switch(a_enDataUnits)
			{
				case SensorEnum.NoLogging:					strDescription = resourceManager.GetString("srNoLogging");				break;
				case SensorEnum.SingleChannel:				strDescription = resourceManager.GetString("srSingleChannel");		break;
				// This resource key contains a hyphen, unlike the enum name, so it must match the
				// resource file exactly or GetString returns null.
				case SensorEnum.BiDirectional:				strDescription = resourceManager.GetString("srBi-Directional");		break;
				case SensorEnum.Independant:				strDescription = resourceManager.GetString("srIndependant");			break;
				case SensorEnum.SingleChannelAlarm:			strDescription = resourceManager.GetString("srSingleChannelAlarm");	break;
			}
			return strDescription;
		}

		/// <summary>
		/// Returns a description of this <see cref="WmrSensorType"/>
		/// </summary>
		public override string ToString()
		{
			// Description is routed through here, so both give the same localized text for the
			// current UI culture.
			return GetDescription(m_enSensorEnum);
		}
	}
}
