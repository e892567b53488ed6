using System;
using DalleRex.CommonData;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// The various calculations required to generate a config for the WMR logger
	/// are stored in this class
	/// </summary>
	public class XiLogWmrCalculations
	{
		/// <summary>
		/// Creates a new instance of <see cref="XiLogWmrCalculations"/>
		/// </summary>
		public XiLogWmrCalculations() {}
		
		/// <summary>
		/// Get the FCAL from the FRM
		/// </summary>
		/// <param name="a_fltFRM">The flow rate multiplier being entered</param>
		/// <param name="a_enConvertFromDataUnits">The Dataunits selected for the WMR channel</param>
		/// <returns>FCAL - non rounded</returns>
		public static double GetFCal(float a_fltFRM, DataUnitsEnum a_enConvertFromDataUnits)
		{
			//FRM == 0 check need because a_dblFCal can't be 0 as it would cause divide by zero errors
			if(a_enConvertFromDataUnits == DataUnitsEnum.OffDataUnits || a_fltFRM == 0)
			{
				//dataunits are curently set to offdataunits - therefore no conversion required
				return 1;
			}
			else
			{
				// The FRM is treated as a rate in the selected data units and converted to data
				// units per second, so the result scales directly with the entered multiplier.
				return DataUnitsType.ConvertUnits(a_fltFRM, a_enConvertFromDataUnits, DataUnitsEnum.DataUnitsPerSecond);    //=Dataunits per second/ sample per second
			}
		}

		/// <summary>
		/// Gets the flash fire status based on <see cref="WmrSensorType.SensorEnum"/>
		/// </summary>
		/// <param name="a_enWmrSensor"><see cref="WmrSensorType.SensorEnum"/></param>
		/// <param name="a_intFlashFireA">0 or 1</param>
		/// <param name="a_intFlashFireB">0 or 1</param>
		/// <returns>True or False</returns>
		public static bool GetFlashFire(WmrSensorType.SensorEnum a_enWmrSensor, int a_intFlashFireA, int a_intFlashFireB)
		{
			// Starts as false, so any sensor value outside the cases below reports flash fire as
			// off.
			bool blnFlashFire	= false;
			// Convert.ToBoolean maps any nonzero int to true, so values other than 0 or 1 still
			// read as set.
			bool blnFlashFireA	= Convert.ToBoolean(a_intFlashFireA);
			bool blnFlashFireB	= Convert.ToBoolean(a_intFlashFireB);

			switch(a_enWmrSensor)
			{
				case WmrSensorType.SensorEnum.NoLogging:
				// Single channel types use only channel A, so channel B's flag is ignored here.
				case WmrSensorType.SensorEnum.SingleChannel:
				case WmrSensorType.SensorEnum.SingleChannelAlarm:
					blnFlashFire = blnFlashFireA;
					break;
				case WmrSensorType.SensorEnum.BiDirectional:
				// Two channel types report flash fire only when both channels have it set,
				// matching SetFlashFire which writes the same value to both.
				case WmrSensorType.SensorEnum.Independant:
					blnFlashFire = blnFlashFireA & blnFlashFireB;
					break;
				default:
					break;
			}

			return blnFlashFire;
		}

		/// <summary>
		/// Sets the flash fire property
		/// </summary>
		/// <remarks>
		/// Flash fire locks both Channels to the same sensor type.
		/// This function sets the flash fire of the channels appropriate to the sensor type
		/// to true or false
		/// </remarks>
		/// <param name="a_WmrConfig"><see cref="XiLogWMRLoggerConfig"/></param>
		/// <param name="a_blnFlashfire">True or False</param>
		public static void SetFlashFire(ref XiLogWMRLoggerConfig a_WmrConfig, bool a_blnFlashfire)
		{
			if(a_WmrConfig != null)
			{
				// The stored int is cast without a range check; a value that is not a defined
				// member falls to the default case and leaves both channels unchanged.
				WmrSensorType.SensorEnum enSensorType = (WmrSensorType.SensorEnum)a_WmrConfig.SensorType;
				switch(enSensorType)
				{
					case WmrSensorType.SensorEnum.NoLogging:
						break;
					case WmrSensorType.SensorEnum.SingleChannel:
					// Channel B is forced off for single channel types so that a later
					// GetFlashFire and the logger see only channel A as flash fired.
					case WmrSensorType.SensorEnum.SingleChannelAlarm:
						((XiLogWMRChannelConfig)a_WmrConfig.Channels[0]).FlashFire	= Convert.ToInt32(a_blnFlashfire);
						((XiLogWMRChannelConfig)a_WmrConfig.Channels[1]).FlashFire	= Convert.ToInt32(false);
						break;
					case WmrSensorType.SensorEnum.BiDirectional:
					case WmrSensorType.SensorEnum.Independant:
						((XiLogWMRChannelConfig)a_WmrConfig.Channels[0]).FlashFire	= Convert.ToInt32(a_blnFlashfire);
						((XiLogWMRChannelConfig)a_WmrConfig.Channels[1]).FlashFire	= Convert.ToInt32(a_blnFlashfire);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Calculates the PIR based on the dataunits
		/// </summary>
		public static double CalculatePIRvalue(DataUnitsEnum a_enDataUnits, float a_fltFCAL)
		{
			// Units not listed below, including litres being absent from the list, keep a base of
			// 1. For example litres with an FCAL of 0.5 gives 1000 / 0.5 = 2000.
			double dblPIR = 1.0;
			
			switch(a_enDataUnits)
			{
				case(DataUnitsEnum.Litres):
					dblPIR = 1000.0d;
					break;
				case(DataUnitsEnum.ImperialGallons):
				case(DataUnitsEnum.USGallons):
				case(DataUnitsEnum.CubicFeet):
					dblPIR = 1.0d;
					break;
			}
			// An FCAL of 0 gives infinity rather than an exception because the division is done in
			// double; GetFCal returns 1 in place of 0 for this reason.
			return(dblPIR / (double)(a_fltFCAL));
		}

		/// <summary>
		/// Calculates the FRM based on the dataunits
		/// </summary>
		public static float CalculateFRMvalue(DataUnitsEnum a_enDataUnits, double a_dblFCAL)
		{
			// This is the inverse of the conversion in GetFCal, going from per second back to the
			// chosen units; the float cast can lose precision on large values.
			return(	Convert.ToSingle(DataUnitsType.ConvertUnits(a_dblFCAL, DataUnitsEnum.DataUnitsPerSecond, a_enDataUnits)));
		}
	}
}
