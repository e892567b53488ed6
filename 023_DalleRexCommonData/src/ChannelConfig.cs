using System;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace DalleRex.CommonData
{
	/// <summary>
	/// The configuration of one channel of the logger at a site, kept in the document of its LoggerConfig: what
	/// every channel has (ID, sensor, description, logging function) and the logging functions it declares. A
	/// derived class keeps its own values through SaveChannelXML and LoadChannelXML.
	/// </summary>
	public class ChannelConfig
	{
		//----------------------------------------------------------------
		private const string LOGGING_FUNCTIONS_ELEMENT = "LoggingFunctions";
		private const string LOGGING_FUNCTION_ELEMENT = "LoggingFunctionConfig";

		public string ID = "";
		public string SensorName = "";
		public string Description = "";
		public LoggingFunctionEnum LoggingFunction = LoggingFunctionEnum.Undefined;
		private LoggerConfig m_objOwner;
		private ArrayList m_objLoggingFunctions = new ArrayList();

		//----------------------------------------------------------------
		public ChannelConfig(LoggerConfig a_objOwner)
		{
			m_objOwner = a_objOwner;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Sets the channel up from the arguments its logger's GetChannelArgs gives for a stored channel; the first is
		/// the owning LoggerConfig.
		/// </summary>
		public virtual void Init(object[] a_objArgs)
		{
			if (a_objArgs != null && a_objArgs.Length > 0 && a_objArgs[0] is LoggerConfig)
			{
				m_objOwner = (LoggerConfig)a_objArgs[0];
			}
		}

		//----------------------------------------------------------------
		public LoggerConfig Owner
		{
			get { return m_objOwner; }
		}

		//----------------------------------------------------------------
		/// <summary>The document of the owning configuration.</summary>
		public XmlDocument XMLDocument
		{
			get { return m_objOwner.XMLDocument; }
		}

		//----------------------------------------------------------------
		/// <summary>The logging functions (LoggingFunctionConfig) the channel declares.</summary>
		public ArrayList LoggingFunctions
		{
			get { return m_objLoggingFunctions; }
		}

		//----------------------------------------------------------------
		/// <summary>Answers a question of the program about the channel; false when it has no answer.</summary>
		public virtual bool GetCustomChannelInfo(string a_sMessage, ref ArrayList a_objData)
		{
			return false;
		}

		//----------------------------------------------------------------
		/// <summary>
		/// Writes the derived class's values into the channel element and declares its logging functions; false when
		/// it has nothing to save (then no logging functions are written).
		/// </summary>
		protected virtual bool SaveChannelXML(XmlElement a_objElement)
		{
			return true;
		}

		//----------------------------------------------------------------
		/// <summary>Reads the derived class's values from the channel element, after the common ones.</summary>
		protected virtual bool LoadChannelXML(XmlElement a_objElement)
		{
			return true;
		}

		//----------------------------------------------------------------
		/// <summary>Writes the channel into its element of the owner's document.</summary>
		internal void SaveXML(XmlElement a_objElement)
		{
			a_objElement.SetAttribute("id", ID);
			a_objElement.SetAttribute("SensorName", SensorName);
			a_objElement.SetAttribute("Description", Description);
			a_objElement.SetAttribute("LoggingFunction", LoggingFunction.ToString());
			// The derived class declares the logging functions afresh on each save.
			m_objLoggingFunctions.Clear();
			if (!SaveChannelXML(a_objElement))
			{
				return;
			}
			XmlElement objFunctions = (XmlElement)a_objElement.AppendChild(XMLDocument.CreateElement(LOGGING_FUNCTIONS_ELEMENT));
			foreach (LoggingFunctionConfig objFunction in m_objLoggingFunctions)
			{
				XmlElement objElement = (XmlElement)objFunctions.AppendChild(XMLDocument.CreateElement(LOGGING_FUNCTION_ELEMENT));
				objElement.SetAttribute("ReadingsType", objFunction.ReadingsType.ReadingsTypeEnum.ToString());
				objElement.SetAttribute("DataUnits", objFunction.DataUnits.DataUnitsEnum.ToString());
				objElement.SetAttribute("DataInterval", ((long)objFunction.DataInterval.TotalSeconds).ToString(CultureInfo.InvariantCulture));
			}
		}

		//----------------------------------------------------------------
		/// <summary>Reads the channel from its element of the owner's document.</summary>
		internal void LoadXML(XmlElement a_objElement)
		{
			ID = a_objElement.GetAttribute("id");
			SensorName = a_objElement.GetAttribute("SensorName");
			Description = a_objElement.GetAttribute("Description");
			if (a_objElement.HasAttribute("LoggingFunction"))
			{
				LoggingFunction = (LoggingFunctionEnum)Enum.Parse(typeof(LoggingFunctionEnum), a_objElement.GetAttribute("LoggingFunction"));
			}
			m_objLoggingFunctions.Clear();
			XmlElement objFunctions = a_objElement[LOGGING_FUNCTIONS_ELEMENT];
			if (objFunctions != null)
			{
				foreach (XmlNode objNode in objFunctions.ChildNodes)
				{
					XmlElement objElement = objNode as XmlElement;
					if (objElement != null && objElement.Name == LOGGING_FUNCTION_ELEMENT)
					{
						LoggingFunctionConfig objFunction = new LoggingFunctionConfig(this);
						objFunction.ReadingsType = (ReadingsType)(ReadingsTypeEnum)Enum.Parse(typeof(ReadingsTypeEnum), objElement.GetAttribute("ReadingsType"));
						objFunction.DataUnits = new DataUnitsType((DataUnitsEnum)Enum.Parse(typeof(DataUnitsEnum), objElement.GetAttribute("DataUnits")));
						objFunction.DataInterval = TimeSpan.FromSeconds(long.Parse(objElement.GetAttribute("DataInterval"), CultureInfo.InvariantCulture));
						m_objLoggingFunctions.Add(objFunction);
					}
				}
			}
			LoadChannelXML(a_objElement);
		}
	}
}
