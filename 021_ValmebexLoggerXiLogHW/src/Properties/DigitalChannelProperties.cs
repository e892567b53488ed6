/*
 * Keeps a digital channel's settings in step with the logger and the site XML. Upload reads CCD
 * through Setup, then the flow total and the triggers. The setters mark CCD or FLOW_TOTAL dirty
 * when a value changes, DownloadChanges sends only the dirty parts, and the base then clears every
 * flag. DownloadAll marks everything but the flow total and reuses DownloadChanges.
 */
using System;
using System.Xml;

using DalleRex.CommonData;

using Valmebex.Logger.XiLog.HW.Args;
using Valmebex.Logger.XiLog.HW.Sensors;
using Valmebex.Logger.XiLog.HW.Utilities;

namespace Valmebex.Logger.XiLog.HW.Properties
{
	/// <summary>
	/// Digital (pulse) channel settings: the meter, its two calibration factors (FCAL A and B), external power
	/// and voltage doubler, and the flow total; transferred with CCD and FT.
	/// </summary>
	public class DigitalChannelProperties : ChannelProperties
	{
		public DigitalChannelProperties(XiLogProperties XiLog, BoardProperties board)
			: base(XiLog, board, new DigitalSensor(), ChannelProperties.ChannelTypeEnum.Digital)
		{
			// Goes through the setter, so CCD is marked dirty if the default unit's index differs
			// from litres per second.
			this.Units = new DataUnit(DataUnitsEnum.LitresPerSec);
		}

		public override void SetDirty()
		{
			base.BaseSetDirty();
		}

		/// <summary>
		/// Clears the calibration and the flow total directly, so a reset leaves nothing to download.
		/// </summary>
		public override void Reset()
		{
			base.BaseReset();
			this.m_FCAL_A = 0.0f;
			this.m_FCAL_B = 0.0f;
			this.m_FlowTotal = 0;
		}

		#region Public Properties
		public float FCAL_A
		{
			get { return m_FCAL_A; }
			set
			{
				if (m_FCAL_A != value)
				{
					m_FCAL_A = value;
					this.SetDirty(Flags.CCD, true);
				}
			}
		}

		public float FCAL_B
		{
			get { return m_FCAL_B; }
			set
			{
				if (m_FCAL_B != value)
				{
					m_FCAL_B = value;
					this.SetDirty(Flags.CCD, true);
				}
			}
		}

		/// <summary>The meter's running total; a new value is sent to the logger by DownloadChanges.</summary>
		public int FlowTotal
		{
			get { return m_FlowTotal; }
			set
			{
				if (m_FlowTotal != value)
				{
					m_FlowTotal = value;
					this.SetDirty(Flags.FLOW_TOTAL, true);
				}
			}
		}
		#endregion

		public override void SetSensor(string name)
		{
			// A name that is unknown, or belongs to a sensor that is not digital, gives null, and
			// the overload below then keeps the current sensor.
			this.SetSensor(DigitalSensors.Instance.LookUp(name) as DigitalSensor);
		}

		/// <summary>
		/// Takes the meter and its default calibration factor for both FCALs.
		/// </summary>
		public void SetSensor(DigitalSensor s)
		{
			if (s == null)
				return;
			Sensor.Copy(s);
			this.FCAL_A = s.DefaultFCal;
			this.FCAL_B = s.DefaultFCal;
			// The FCAL setters mark CCD only when a factor changes; this line sends the new sensor
			// even when its default equals the old factors.
			this.SetDirty(Flags.CCD, true);
		}

		public override LoggingFunctionType[] GetLoggingFunctions(BaseSensorType sensorType)
		{
			// Each case returns a single choice: no sensor (or a type that is not digital) gives
			// NoDisplay, a rain gauge RAIN, and any other meter FLOW.
			DigitalSensorType DST = sensorType as DigitalSensorType;
			if (DST == null || DST.SensorType == DigitalSensorType.DigitalType.NO_SENSOR)
				return new LoggingFunctionType[] { new LoggingFunctionType(LoggingFunctionEnum.NoDisplay) };
			if (DST.IsRainType)
				return new LoggingFunctionType[] { new LoggingFunctionType(LoggingFunctionEnum.RAIN) };
			return new LoggingFunctionType[] { new LoggingFunctionType(LoggingFunctionEnum.FLOW) };
		}

		/// <summary>
		/// Reads the channel config (CCD) and the flow total (FT), then the event triggers.
		/// </summary>
		public override void Upload(XiLogLogger logger)
		{
			DigitalChannelArgs dcfg = logger.GetDigitalChannelConfig(Board);
			if (dcfg != null)
				this.Setup(dcfg);

			int flowTotal = logger.GetFlowTotal(Board);
			// A negative total means no reading, so the current one stays; the field is written
			// directly so the value read is not marked to be sent back.
			if (flowTotal >= 0)
				this.m_FlowTotal = flowTotal;

			base.BaseUpload(logger);
		}

		public void Setup(DigitalChannelArgs cfg)
		{
			// Sensor type 0 means a disabled channel; these setters mark CCD for each value that
			// differs from the current one.
			this.Enabled			= cfg.SensorType != 0;
			this.LoggingFunction	= this.LookupDescription(cfg.ChannelDescription);
			this.DailyReports		= cfg.SMSReportFlag;
			this.Units				= cfg.Units;

			// An unknown sensor index keeps the current sensor, but the sensor type from the
			// config is still copied in.
			DigitalSensor s			= DigitalSensors.Instance.LookUp(cfg.SensorIndex) as DigitalSensor;
			if (s != null)
				Sensor.Copy(s);
			this.Sensor.SensorType.Copy(DigitalSensorTypes.LookUp(cfg.SensorType));
			((DigitalSensor)this.Sensor).AuxPower			= cfg.ExternalPower;
			((DigitalSensor)this.Sensor).VoltageDoubler	= cfg.VoltageDoubler;

			// Device calibration values are applied after the sensor, so they replace its defaults.
			this.FCAL_A				= cfg.FCALA;
			this.FCAL_B				= cfg.FCALB;
		}

		public override void DownloadChanges(XiLogLogger logger)
		{
			if (this.IsFlagDirty(Flags.CCD))
			{
				DigitalSensor		s	= this.Sensor as DigitalSensor;
				DigitalChannelArgs	cfg	= new DigitalChannelArgs();
				cfg.ChannelDescription	= this.ChannelDownloadDescription();
				cfg.SMSReportFlag		= this.DailyReports;
				cfg.SensorIndex			= s.Index;
				// A disabled channel goes out as sensor type 0, which Setup reads back as Enabled
				// false; a flow meter with Enabled off is sent as 0 but keeps its sensor index.
				cfg.SensorType			= (Enabled == false) ? 0 : s.SensorType.Value();
				cfg.ExternalPower		= s.AuxPower;
				cfg.VoltageDoubler		= s.VoltageDoubler;
				cfg.FCALA				= this.FCAL_A;
				cfg.FCALB				= this.FCAL_B;
				cfg.Units				= this.Units;
				logger.SetDigitalChannelConfig(this.Board, cfg);
			}

			if (this.IsFlagDirty(Flags.FLOW_TOTAL))
				logger.SetFlowTotal(this.Board, this.FlowTotal);

			// Must come after both flag checks, because it sends the dirty triggers and then
			// clears every flag.
			base.BaseDownloadChanges(logger);
		}

		public override void DownloadAll(XiLogLogger logger)
		{
			this.SetDirty();
			this.DownloadChanges(logger);

			base.BaseDownloadAll(logger);
		}

		public override void LoadXml(XmlElement e, XmlDocument doc)
		{
			XmlHelper	Xml	= new XmlHelper(doc);

			base.BaseLoadXml(e, doc);

			// The base has already set the sensor by name, which loads its default FCALs; an
			// unknown type keeps the sensor's own type.
			DigitalSensorType	dST	= DigitalSensorTypes.LookUp(Xml.GetItemInt(e, "SensorType"));
			if (dST != null)
				((DigitalSensorType)this.SensorType).Copy(dST);
			((DigitalSensor)this.Sensor).AuxPower		= Xml.GetItemBool(e, "ExternalPower");
			((DigitalSensor)this.Sensor).VoltageDoubler	= Xml.GetItemBool(e, "VoltageDoubler");
			// Read last, so the stored factors replace the sensor defaults.
			FCAL_A			= Xml.GetItemFloat(e, "FCAL_A");
			FCAL_B			= Xml.GetItemFloat(e, "FCAL_B");
		}

		public override void SaveXml(XmlElement e, XmlDocument doc)
		{
			base.BaseSaveXml(e, doc);

			XmlHelper	Xml		= new XmlHelper(doc);
			Xml.SaveItem(e, "SensorType", this.SensorType.Value());
			Xml.SaveItem(e, "ExternalPower", ((DigitalSensor)this.Sensor).AuxPower);
			Xml.SaveItem(e, "VoltageDoubler", ((DigitalSensor)this.Sensor).VoltageDoubler);
			Xml.SaveItem(e, "FCAL_A", this.FCAL_A);
			Xml.SaveItem(e, "FCAL_B", this.FCAL_B);
		}

		#region Private Properties
		float		m_FCAL_A;
		float		m_FCAL_B;
		int			m_FlowTotal;
		#endregion
	}
}
