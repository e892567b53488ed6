/*
 * Holds an analogue channel's calibration settings (base value, zero offset, span, sensitivity)
 * and its auto-calibrate request, and moves them between the logger, XML and display lists. Upload
 * reads the board's analogue configuration and passes it to Setup, which picks a sensor and then
 * overwrites its defaults with the device's values. DownloadChanges builds an AnalogueChannelArgs
 * from the current state, fills each field only if its dirty flag is set, sends it, and then fires
 * any pending auto-calibration. The property setters raise the CCA or AUTO_CAL flag only when a
 * value really changes, and those flags decide what DownloadChanges sends.
 */
using System;
using System.Xml;

using DalleRex.CommonData;

using Valmebex.Logger.XiLog.HW.Args;
using Valmebex.Logger.XiLog.HW.Sensors;
using Valmebex.Logger.XiLog.HW.Utilities;

namespace Valmebex.Logger.XiLog.HW.Properties
{
	public class AnalogueChannelProperties : ChannelProperties
	{
		/// <summary>
		/// New channels start with sensor index 0, the Analogue channel type and Bar units.
		/// </summary>
		public AnalogueChannelProperties(XiLogProperties XiLog, BoardProperties board)
			: base(XiLog, board, new AnalogueSensor(0), ChannelProperties.ChannelTypeEnum.Analogue)
		{
			this.Units = new DataUnit(DataUnitsEnum.Bar);
		}

		public override void SetDirty()
		{
			base.BaseSetDirty();
		}

		/// <summary>
		/// Writes the backing fields directly rather than through the setters, so clearing the
		/// values raises no CCA or AUTO_CAL flag.
		/// </summary>
		public override void Reset()
		{
			base.BaseReset();
			this.m_BaseValue = 0.0f;
			this.m_ZeroOffset = 0.0f;
			this.m_Span = 0.0f;
			this.m_Sensitivity = 0.0f;
			this.m_AutoCalibrate = false; 
		}

		#region Public Properties
		public float BaseValue
		{
			get { return m_BaseValue; }
			set
			{
				// Assigning an unchanged value leaves the CCA flag alone, as do the matching
				// checks in the three setters below, so reloading identical values does not force
				// a download.
				if (m_BaseValue != value)
				{
					m_BaseValue = value;
					this.SetDirty(Flags.CCA, true);
				}
			}
		}

		public float ZeroOffset
		{
			get { return m_ZeroOffset; }
			set
			{
				if (m_ZeroOffset != value)
				{
					m_ZeroOffset = value;
					this.SetDirty(Flags.CCA, true);
				}
			}
		}

		public float Span
		{
			get { return m_Span; }
			set
			{
				if (m_Span != value)
				{
					m_Span = value;
					this.SetDirty(Flags.CCA, true);
				}
			}
		}

		public float Sensitivity
		{
			get { return m_Sensitivity; }
			set
			{
				if (m_Sensitivity != value)
				{
					m_Sensitivity = value;
					this.SetDirty(Flags.CCA, true);
				}
			}
		}

		/// <summary>
		/// Uses its own AUTO_CAL flag, not CCA, so DownloadChanges can tell when a calibration
		/// request is the only change.
		/// </summary>
		public bool AutoCalibrate
		{
			get { return m_AutoCalibrate; }
			set
			{
				if (m_AutoCalibrate != value)
				{
					m_AutoCalibrate = value;
					this.SetDirty(Flags.AUTO_CAL, true);
				}
			}
		}
		#endregion

		/// <summary>
		/// An unknown name, or one that is not an AnalogueSensor, leaves the current sensor as it
		/// is.
		/// </summary>
		public override void SetSensor(string name)
		{
			AnalogueSensor s = AnalogueSensors.Instance.LookUp(name) as AnalogueSensor;
			if (s != null)
				this.SetSensor(s);
		}

		/// <summary>
		/// Copies the sensor into the existing Sensor object and then takes its defaults through
		/// the setters, reading -1 as "no value": a sensor with Span -1 gives Span 0. Because the
		/// setters are used, any changed value raises CCA, and a pending auto-calibration is
		/// cancelled.
		/// </summary>
		public void SetSensor(AnalogueSensor s)
		{
			if (s == null)
				return;
			Sensor.Copy(s);

			if (s != null)
			{
				this.BaseValue			= (s.BaseValue == -1) ? 0 : s.BaseValue;
				this.Sensitivity		= (s.Sensitivity == -1) ? 0 : s.Sensitivity;
				this.Span				= (s.Span == -1) ? 0 : s.Span;
				this.ZeroOffset			= (s.ZeroOffset == -1) ? 0 : s.ZeroOffset;
				this.AutoCalibrate		= false;
			}
		}

		/// <summary>
		/// Transducers offer maximum and minimum, voltage and current offer every
		/// LoggingFunctionEnum value except AlarmQuality1, AlarmQuality2 and NoDisplay in
		/// declaration order, and anything else, including a non-analogue type, gets just
		/// NoDisplay.
		/// </summary>
		public override LoggingFunctionType[] GetLoggingFunctions(BaseSensorType sensorType)
		{
			AnalogueSensorType AST = sensorType as AnalogueSensorType;
			if (AST == null)
				return new LoggingFunctionType[] { new LoggingFunctionType(LoggingFunctionEnum.NoDisplay) };

			switch (AST.SensorType)
			{
				case AnalogueSensorType.AnalogueType.TRANSDUCER:
					return new LoggingFunctionType[]
					{
						new LoggingFunctionType(LoggingFunctionEnum.MaximumVal),
						new LoggingFunctionType(LoggingFunctionEnum.MinimumVal)
					};

				case AnalogueSensorType.AnalogueType.VOLTAGE:
				case AnalogueSensorType.AnalogueType.CURRENT:
					{
						System.Collections.ArrayList	a	= new System.Collections.ArrayList();
						foreach (LoggingFunctionEnum lf in Enum.GetValues(typeof(DalleRex.CommonData.LoggingFunctionEnum)))
							switch (lf)
							{
								case DalleRex.CommonData.LoggingFunctionEnum.AlarmQuality1:
								case DalleRex.CommonData.LoggingFunctionEnum.AlarmQuality2:
								case DalleRex.CommonData.LoggingFunctionEnum.NoDisplay:
									break;

								default:
									if (lf != DalleRex.CommonData.LoggingFunctionEnum.NoDisplay)
										a.Add(lf);
									break;
							}

						// Converts the untyped list into the typed array that callers expect.
						LoggingFunctionType[] lft = new LoggingFunctionType[a.Count];
						for (int i = 0; i < lft.Length; i++)
							lft[i] = new LoggingFunctionType((LoggingFunctionEnum)a[i]);
						return lft;
					}

				default:
					return new LoggingFunctionType[] { new LoggingFunctionType(LoggingFunctionEnum.NoDisplay) };
			}
		}

		/// <summary>
		/// Base value and span labels default to the unit's short text, while sensitivity and zero
		/// offset keep the caller's text unless the sensor type sets them; a null type changes
		/// nothing.
		/// </summary>
		public void GetUnitsText(AnalogueSensorType sensorType, ref string strBaseValue, ref string strSpan, ref string strSensitivity, ref string strZeroOffset)
		{
			if (sensorType == null)
				return;

			strBaseValue	= Units.ShortDescription;
			strSpan			= Units.ShortDescription;

			switch (sensorType.SensorType)
			{
				case AnalogueSensorType.AnalogueType.TRANSDUCER:
					strSpan				= XiLogRes.GetResourceString("srBar");
					strSensitivity		= XiLogRes.GetResourceString("srMilliVoltsAtTenVolts");
					strBaseValue		= XiLogRes.GetResourceString("srMetresAbrev");
					break;

				case AnalogueSensorType.AnalogueType.VOLTAGE:
					strZeroOffset		= XiLogRes.GetResourceString("srVolts");
					break;

				case AnalogueSensorType.AnalogueType.CURRENT:
					strZeroOffset		= XiLogRes.GetResourceString("srMilliAmps");
					break;
			}
		}

		public override void Upload(XiLogLogger logger)
		{
			// If the logger returns no configuration, the local values are kept and only the base
			// upload runs.
			AnalogueChannelArgs	acfg	= logger.GetAnalogueChannelConfigDetails(Board);
			if (acfg != null)
				this.Setup(acfg);

			base.BaseUpload(logger);
		}

		public void Setup(AnalogueChannelArgs cfg)
		{
			// Sensor type 0 means disabled, the same value DownloadChanges sends for a disabled
			// channel.
			this.Enabled				= cfg.SensorType != 0;
			this.LoggingFunction		= this.LookupDescription(cfg.ChannelDescription);
			this.DailyReports			= cfg.SMSReportFlag;
			this.Units					= DataUnits.LookUp(cfg.UnitIndex);

			bool lookups				= false;
			// For internal loggers the sensor is matched by span: the first transducer whose Span
			// equals cfg.Span wins, and the sensor index is used only if none matches.
			if (XiLog.IsInternal)
			{
				foreach (AnalogueSensor a in AnalogueSensors.Instance)
					if (((AnalogueSensorType)a.SensorType).SensorType == AnalogueSensorType.AnalogueType.TRANSDUCER
						&& a.Span == cfg.Span)
					{
						this.SetSensor(a);
						lookups = true;
						break;
					}
			}
			
			if (lookups == false)
				this.SetSensor(AnalogueSensors.Instance.LookUp(cfg.SensorIndex) as AnalogueSensor);

			// Runs after SetSensor so the device's values replace the sensor's defaults.
			this.BaseValue				= cfg.BaseValue;
			this.ZeroOffset				= cfg.ZeroOffset;
			this.Span					= cfg.Span;
			this.Sensitivity			= cfg.Sensitivity;

			// NoDisplay is swapped for MaximumVal, so an uploaded channel always has a displayed
			// function.
			if (this.LoggingFunction == LoggingFunctionEnum.NoDisplay)
				this.LoggingFunction	= LoggingFunctionEnum.MaximumVal;

			// Internal loggers take the type from the chosen sensor, others from the type code in
			// the configuration, and either is copied into the current sensor's type.
			AnalogueSensorType sensorType	= null;
			if (XiLog.IsInternal)
				sensorType					= ((AnalogueSensor)this.Sensor).SensorType as AnalogueSensorType;
			else
				sensorType					= AnalogueSensorTypes.LookUp(cfg.SensorType);

			this.Sensor.SensorType.Copy(sensorType);
		}
	
		public override void DownloadChanges(XiLogLogger logger)
		{
			if (this.IsDirty)
			{
				// The configuration is skipped when AUTO_CAL is the only dirty flag (TotalDirty
				// 1), because that change is sent on its own by SendAutoCalibration below.
				if (!this.IsFlagDirty(Flags.AUTO_CAL) || this.TotalDirty != 1)
				{
					AnalogueSensor			s		= this.Sensor as AnalogueSensor;

					AnalogueChannelArgs		cfg		= new AnalogueChannelArgs();
					cfg.ChannelDescription			= this.ChannelDownloadDescription();
					cfg.Units						= this.Units;
					cfg.ChannelDescriptionIndex		= ((int)this.LoggingFunction).ToString();

					// NoDisplay units are sent to the logger as Bargauge.
					if (cfg.Units.DataUnitsEnum == DataUnitsEnum.NoDisplay)
						cfg.Units					= new DataUnit(DataUnitsEnum.Bargauge);

					cfg.SensorType					= (Enabled == false) ? 0 : s.SensorType.Value();

					// A disabled channel sends only its description, units, function index and
					// type 0. An enabled one adds daily reports and the four calibration values
					// when CCA is dirty, and the sensor index when the sensor is dirty or the
					// logger is internal.
					if (this.Enabled)
					{
						if (this.IsFlagDirty(Flags.CCA))
							cfg.SMSReportFlag		= this.DailyReports;
						if (this.Sensor.IsDirty || this.XiLog.IsInternal)
							cfg.SensorIndex			= this.Sensor.Index;
						if (this.IsFlagDirty(Flags.CCA))
							cfg.BaseValue			= this.BaseValue;
						if (this.IsFlagDirty(Flags.CCA))
							cfg.ZeroOffset			= this.ZeroOffset;
						if (this.IsFlagDirty(Flags.CCA))
							cfg.Span				= this.Span;
						if (this.IsFlagDirty(Flags.CCA))
							cfg.Sensitivity			= this.Sensitivity;
					}

					logger.SetAnalogueChannelConfig(cfg, this.Board);
				}
			}

			// Runs whether or not a configuration was sent above.
			base.BaseDownloadChanges(logger);

			// Calibration is sent after the channel configuration, and the request is cleared
			// through the setter so it fires once for each time it is set true.
			if (this.AutoCalibrate == true)
			{
				logger.SendAutoCalibration(this.Board);
				this.AutoCalibrate = false;
				this.PropertyChanged(true);
			}
		}

		public override void DownloadAll(XiLogLogger logger)
		{
			// Marking everything dirty first makes DownloadChanges send the full configuration.
			this.SetDirty();
			this.DownloadChanges(logger);

			base.BaseDownloadAll(logger);
		}

		public override void LoadXml(XmlElement e, XmlDocument doc)
		{
			XmlHelper	Xml	= new XmlHelper(doc);

			// The sensor type is copied before the base load; an unknown type code keeps the
			// current type.
			AnalogueSensorType	iST	= AnalogueSensorTypes.LookUp(Xml.GetItemInt(e, "SensorType"));
			if (iST != null)
				((AnalogueSensorType)this.SensorType).Copy(iST);

			base.BaseLoadXml(e, doc);

			// Assigning through the setters raises CCA for any loaded value that differs from the
			// current one.
			BaseValue			= Xml.GetItemFloat(e, "BaseValue");
			ZeroOffset			= Xml.GetItemFloat(e, "ZeroOffset");
			Span				= Xml.GetItemFloat(e, "Span");
			Sensitivity			= Xml.GetItemFloat(e, "Sensitivity");
		}

		public override void SaveXml(XmlElement e, XmlDocument doc)
		{
			base.BaseSaveXml(e, doc);

			XmlHelper	Xml		= new XmlHelper(doc);
			Xml.SaveItem(e, "BaseValue", this.BaseValue);
			Xml.SaveItem(e, "ZeroOffset", this.ZeroOffset);
			Xml.SaveItem(e, "Span", this.Span);
			Xml.SaveItem(e, "Sensitivity", this.Sensitivity);
			// Stored as the type's numeric value, which LoadXml resolves through
			// AnalogueSensorTypes.LookUp.
			Xml.SaveItem(e, "SensorType", this.SensorType.Value());
		}
		
		public override void GetValues(System.Collections.ArrayList arData)
		{
			base.GetValues(arData);
			AnalogueSensorType	aST	= (AnalogueSensorType)this.SensorType;
			// Channels with no sensor or a chlorine sensor add nothing beyond the base values.
			if (aST.SensorType == AnalogueSensorType.AnalogueType.NO_SENSOR
				|| aST.SensorType == AnalogueSensorType.AnalogueType.CHLORINE)
				return;

			string	srBaseValue		= XiLogRes.GetResourceString("srGroundLevel");
			string	srZeroOffset	= XiLogRes.GetResourceString("srACAL");
			string	srSensitivity	= XiLogRes.GetResourceString("srMaxPressure");
			string	srSpan			= XiLogRes.GetResourceString("srPCAL");

			// Transducers keep the default labels; voltage and current use their own, with an
			// empty span label.
			switch (aST.SensorType)
			{
				case AnalogueSensorType.AnalogueType.TRANSDUCER:
					break;

				case AnalogueSensorType.AnalogueType.VOLTAGE:
				case AnalogueSensorType.AnalogueType.CURRENT:
					srBaseValue		= XiLogRes.GetResourceString("srMinVal");
					srZeroOffset	= XiLogRes.GetResourceString("srMinVolts");
					srSensitivity	= XiLogRes.GetResourceString("srMax");
					srSpan			= "";
					break;
			}

			// Entries go into the list as a label then its value, so the list alternates; a pair
			// whose label is empty is left out.
			if (srBaseValue.Length > 0)
			{
				arData.Add(srBaseValue);
				arData.Add(this.BaseValue.ToString());
			}

			if (srZeroOffset.Length > 0)
			{
				arData.Add(srZeroOffset);
				arData.Add(this.ZeroOffset.ToString());
			}

			if (srSensitivity.Length > 0)
			{
				arData.Add(srSensitivity);
				arData.Add(this.Span.ToString());
			}			

			if (srSpan.Length > 0)
			{
				arData.Add(srSpan);
				arData.Add(this.Sensitivity.ToString());
			}
		}

		#region Private Properties
		/// <summary>
		/// Read and written through the properties above, except in Reset.
		/// </summary>
		float		m_BaseValue;
		float		m_ZeroOffset;
		float		m_Span;
		float		m_Sensitivity;
		bool		m_AutoCalibrate;
		#endregion
	}
}
