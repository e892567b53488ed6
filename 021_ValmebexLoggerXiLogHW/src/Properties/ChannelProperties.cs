using System;
using System.Collections;
using System.Xml;

using DalleRex.CommonData;

using Valmebex.Logger.XiLog.HW.Sensors;
using Valmebex.Logger.XiLog.HW.Utilities;

namespace Valmebex.Logger.XiLog.HW.Properties
{
	/// <summary>
	/// What the digital and analogue channels of a XiLog share: the board they sit on, whether they log, the
	/// logging function and units, daily SMS reports, the sensor, the daily and windowed event triggers, and
	/// dirty flags that say what DownloadChanges must send.
	/// </summary>
	public abstract class ChannelProperties
	{
		public enum ChannelTypeEnum
		{
			Digital,
			Analogue
		}

		/// <summary>
		/// The parts of a channel that are sent separately: the analogue config (CCA), the digital config (CCD),
		/// an auto calibration (ACAL) and the flow total (FT).
		/// </summary>
		public enum Flags
		{
			CCA,
			CCD,
			AUTO_CAL,
			FLOW_TOTAL
		}

		protected ChannelProperties(XiLogProperties xiLog, BoardProperties board, Sensor sensor, ChannelTypeEnum type)
		{
			this.m_XiLog		= xiLog;
			this.m_Board		= board;
			this.m_Sensor		= sensor;
			this.m_ChannelType	= type;
			this.m_Events		= new ChannelEventsProperties(this);
		}

		#region Abstract members
		public abstract void SetDirty();
		public abstract void Reset();
		public abstract void SetSensor(string sensorName);
		public abstract LoggingFunctionType[] GetLoggingFunctions(BaseSensorType sensorType);
		public abstract void Upload(XiLogLogger logger);
		public abstract void DownloadChanges(XiLogLogger logger);
		public abstract void DownloadAll(XiLogLogger logger);
		public abstract void LoadXml(XmlElement e, XmlDocument doc);
		public abstract void SaveXml(XmlElement e, XmlDocument doc);
		#endregion

		/// <summary>
		/// Label and value pairs for a report of the channel: name, sensor, logging function, units and
		/// daily reports.
		/// </summary>
		public virtual void GetValues(ArrayList arData)
		{
			arData.Add(this.Text);
			arData.Add(this.Enabled ? XiLogRes.GetResourceString("srOn") : XiLogRes.GetResourceString("srOff"));
			arData.Add(XiLogRes.GetResourceString("srSensor"));
			arData.Add(this.SensorName);
			arData.Add(XiLogRes.GetResourceString("srLoggingFunction"));
			arData.Add(new LoggingFunctionType(this.LoggingFunction).Description);
			arData.Add(XiLogRes.GetResourceString("srUnits"));
			arData.Add(this.Units.ShortDescription);
			arData.Add(XiLogRes.GetResourceString("srDailyReports"));
			arData.Add(this.DailyReports ? XiLogRes.GetResourceString("srOn") : XiLogRes.GetResourceString("srOff"));
		}

		#region Helpers for the channel types
		/// <summary>Marks the channel's config and its event triggers to be sent.</summary>
		protected void BaseSetDirty()
		{
			this.SetDirty(this.ChannelType == ChannelTypeEnum.Analogue ? Flags.CCA : Flags.CCD, true);
			this.m_Events.DailyEvents.IsDirty		= true;
			this.m_Events.WindowedEvents.IsDirty	= true;
		}

		/// <summary>Back to an unused channel with no triggers; nothing is left to send.</summary>
		protected void BaseReset()
		{
			this.m_Enabled			= false;
			this.m_DailyReports		= false;
			this.m_Description		= "";
			this.m_Events.DailyEvents.Parse("");
			this.m_Events.WindowedEvents.Parse("");
			this.m_DirtyFlags.Clear();
		}

		protected void SetDirty(Flags flag, bool dirty)
		{
			this.m_DirtyFlags[flag]	= dirty;
			if (dirty)
				this.PropertyChanged(false);
		}

		public bool IsFlagDirty(Flags flag)
		{
			return this.m_DirtyFlags.ContainsKey(flag) && (bool)this.m_DirtyFlags[flag];
		}

		/// <summary>Reads the channel's daily and windowed event triggers from the logger.</summary>
		protected void BaseUpload(XiLogLogger logger)
		{
			bool isAnalogue		= this.ChannelType == ChannelTypeEnum.Analogue;
			logger.GetDailyEventTriggers(this.Board, isAnalogue, this.m_Events.DailyEvents);
			logger.GetWindowedEventTriggers(this.Board, isAnalogue, this.m_Events.WindowedEvents);
		}

		/// <summary>Sends the event triggers that changed; the channel is then clean.</summary>
		protected void BaseDownloadChanges(XiLogLogger logger)
		{
			bool isAnalogue		= this.ChannelType == ChannelTypeEnum.Analogue;
			if (this.m_Events.DailyEvents.IsDirty)
			{
				logger.SetDailyEventTriggers(this.Board, isAnalogue, this.m_Events.DailyEvents);
				this.m_Events.DailyEvents.IsDirty		= false;
			}
			if (this.m_Events.WindowedEvents.IsDirty)
			{
				logger.SetWindowedEventTriggers(this.Board, isAnalogue, this.m_Events.WindowedEvents);
				this.m_Events.WindowedEvents.IsDirty	= false;
			}
			this.m_DirtyFlags.Clear();
		}

		/// <summary>After a full download the logger holds everything: nothing is left to send.</summary>
		protected void BaseDownloadAll(XiLogLogger logger)
		{
			this.ClearDirtyFlags();
		}

		protected void BaseLoadXml(XmlElement e, XmlDocument doc)
		{
			XmlHelper	xml		= new XmlHelper(doc);
			this.m_Enabled			= xml.GetItemBool(e, "Enabled");
			this.m_Description		= xml.GetItemString(e, "Description");
			this.m_LoggingFunction	= (LoggingFunctionEnum)xml.GetItemInt(e, "LoggingFunction");
			this.m_DailyReports		= xml.GetItemBool(e, "DailyReports");
			DataUnit	units		= DataUnits.LookUp(xml.GetItemInt(e, "Units"));
			if (units != null)
				this.m_Units		= units;
			this.SetSensor(xml.GetItemString(e, "Sensor"));
			this.m_Events.LoadXml(e, doc);
		}

		protected void BaseSaveXml(XmlElement e, XmlDocument doc)
		{
			XmlHelper	xml		= new XmlHelper(doc);
			xml.SaveItem(e, "Enabled", this.m_Enabled);
			xml.SaveItem(e, "Description", this.m_Description);
			xml.SaveItem(e, "LoggingFunction", (int)this.m_LoggingFunction);
			xml.SaveItem(e, "DailyReports", this.m_DailyReports);
			xml.SaveItem(e, "Units", this.Units.Index);
			xml.SaveItem(e, "Sensor", this.SensorName);
			this.m_Events.SaveXml(e, doc);
		}

		/// <summary>The description the logger keeps for the channel: the user's one, else the logging function's name.</summary>
		protected string ChannelDownloadDescription()
		{
			if (this.m_Description.Length > 0)
				return this.m_Description;
			return new LoggingFunctionType(this.m_LoggingFunction).Description;
		}

		public void PropertyChanged(bool internalChange)
		{
			this.m_XiLog.PropertyChanged(internalChange);
		}
		#endregion

		#region Public Properties
		public DataUnit Units
		{
			get { return this.m_Units; }
			set
			{
				if (value != null && (this.m_Units == null || this.m_Units.Index != value.Index))
				{
					this.m_Units	= value;
					this.SetDirty(this.ChannelType == ChannelTypeEnum.Analogue ? Flags.CCA : Flags.CCD, true);
				}
			}
		}

		public bool Enabled
		{
			get { return this.m_Enabled; }
			set
			{
				if (this.m_Enabled != value)
				{
					this.m_Enabled	= value;
					this.SetDirty(this.ChannelType == ChannelTypeEnum.Analogue ? Flags.CCA : Flags.CCD, true);
				}
			}
		}

		public LoggingFunctionEnum LoggingFunction
		{
			get { return this.m_LoggingFunction; }
			set
			{
				if (this.m_LoggingFunction != value)
				{
					this.m_LoggingFunction	= value;
					this.SetDirty(this.ChannelType == ChannelTypeEnum.Analogue ? Flags.CCA : Flags.CCD, true);
				}
			}
		}

		/// <summary>The logging function a channel description names ("Pressure"); the current one when it names none.</summary>
		public LoggingFunctionEnum LookupDescription(string description)
		{
			LoggingFunctionEnum	e	= LoggingFunctionType.ParseNoException(description);
			return (e == LoggingFunctionEnum.Undefined) ? this.m_LoggingFunction : e;
		}

		public bool DailyReports
		{
			get { return this.m_DailyReports; }
			set
			{
				if (this.m_DailyReports != value)
				{
					this.m_DailyReports	= value;
					this.SetDirty(this.ChannelType == ChannelTypeEnum.Analogue ? Flags.CCA : Flags.CCD, true);
				}
			}
		}

		public XiLogProperties XiLog
		{
			get { return this.m_XiLog; }
		}

		public Sensor Sensor
		{
			get { return this.m_Sensor; }
			set { this.m_Sensor = value; }
		}

		public BaseSensorType SensorType
		{
			get { return this.m_Sensor.SensorType; }
		}

		public BoardProperties.BoardType Board
		{
			get { return this.m_Board.Board; }
		}

		/// <summary>True while something of the channel config is still to be sent (the event triggers count separately).</summary>
		public bool IsDirty
		{
			get { return this.m_DirtyFlags.ContainsValue(true); }
		}

		/// <summary>The messages DownloadChanges sends: one for each dirty flag and each changed set of event triggers.</summary>
		public int TotalDirty
		{
			get
			{
				int	i	= 0;
				foreach (DictionaryEntry entry in this.m_DirtyFlags)
					if ((bool)entry.Value)
						i++;
				if (this.m_Events.DailyEvents.IsDirty)
					i++;
				if (this.m_Events.WindowedEvents.IsDirty)
					i++;
				return i;
			}
		}

		public void ClearDirtyFlags()
		{
			this.m_DirtyFlags.Clear();
			this.m_Events.DailyEvents.IsDirty		= false;
			this.m_Events.WindowedEvents.IsDirty	= false;
			this.m_Sensor.IsDirty					= false;
			this.m_Sensor.SensorType.IsDirty		= false;
		}

		public ChannelEventsProperties Events
		{
			get { return this.m_Events; }
		}

		public ChannelTypeEnum ChannelType
		{
			get { return this.m_ChannelType; }
		}

		/// <summary>"Digital 1", "Analogue 2": the type and board number.</summary>
		public string Text
		{
			get
			{
				return string.Format("{0} {1}", XiLogRes.GetResourceString(this.m_ChannelType == ChannelTypeEnum.Digital ? "srDigital" : "srAnalogue"), this.m_Board.BoardNumber);
			}
		}

		/// <summary>A channel that logs needs a sensor; errors are added to the text, one a line.</summary>
		public bool Validate(ref string errors)
		{
			if (this.m_Enabled && this.m_Sensor.SensorType.Value() == 0)
			{
				errors	+= string.Format(XiLogRes.GetResourceString("srErrNoSensor"), this.Text);
				return false;
			}
			return true;
		}

		/// <summary>"D1", "A2": the type letter and board number; the channel's key in the site configuration.</summary>
		public string ID
		{
			get { return string.Format("{0}{1}", this.m_ChannelType == ChannelTypeEnum.Digital ? "D" : "A", this.m_Board.BoardNumber); }
		}

		public string SensorName
		{
			get { return this.m_Sensor.Name; }
		}

		/// <summary>The description sent to the logger; empty means the logging function's name.</summary>
		public string ChannelDescription
		{
			get { return this.m_Description; }
			set
			{
				if (this.m_Description != (value ?? ""))
				{
					this.m_Description	= value ?? "";
					this.SetDirty(this.ChannelType == ChannelTypeEnum.Analogue ? Flags.CCA : Flags.CCD, true);
				}
			}
		}
		#endregion

		#region Private Properties
		XiLogProperties				m_XiLog;
		BoardProperties				m_Board;
		Sensor						m_Sensor;
		ChannelTypeEnum				m_ChannelType;
		ChannelEventsProperties		m_Events;
		DataUnit					m_Units			= new DataUnit();
		bool						m_Enabled;
		bool						m_DailyReports;
		string						m_Description	= "";
		LoggingFunctionEnum			m_LoggingFunction;
		Hashtable					m_DirtyFlags	= new Hashtable();
		#endregion
	}
}
