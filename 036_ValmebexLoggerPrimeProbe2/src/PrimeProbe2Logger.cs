using System;
using Valmebex.Logger.Text;
using Valmebex.Measure;
using Valmebex.SerialComms;
using Valmebex.Utilities;

namespace Valmebex.Logger.PrimeProbe2
{
	/// <summary>
	/// The replies of the PrimeProbe; its own flags start at 0x10000, above the text loggers' flags.
	/// </summary>
	[Flags]
	public enum PrimeProbe2CommandFlags : ulong
	{
		EnergySaving = 0x10000,
		VolumeTotaliser = 0x20000,
		VolumePartialTotaliser = 0x40000,
		VolumePartialNegativeTotaliser = 0x80000,
		VolumeNegativeTotaliser = 0x100000,
		FlowRate = 0x200000,
		FlowUnits = 0x400000,
		FlowRateFullScale1 = 0x800000,
		PipeDiameter = 0x1000000,
		AlarmStatus = 0x2000000
	}

	/// <summary>
	/// Driver of the PrimeProbe insertion flow probe (PrimeProbe 2, and the PrimeProbe 3 on its USB link): a text
	/// logger on a serial line (9600 8N1), "#CMD[=value]" CR out, "!CMD=..." or "ERR:n" CR LF back. It reads the
	/// probe's totalisers, flow rate, flow units, full scale, pipe diameter and alarms, and switches its energy
	/// saving. Every read throws LoggerNotRespondingException when the probe does not answer, and the text
	/// logger's TextLoggerResponseException when it answers with an error.
	/// </summary>
	public class PrimeProbe2Logger : TextLogger, ILogger, ITextLogger
	{
		//----------------------------------------------------------------
		public const string FAMILY_NAME = "PrimeProbe2";
		/// <summary>Settings section of the probe (settings file, ConfigFile).</summary>
		public const string SETTINGS_SECTION = "PrimeProbe2";

		//----------------------------------------------------------------
		/// <summary>True while the probe is reached over its USB link (a PrimeProbe 3).</summary>
		public bool isUsingUSBPort = false;

		//----------------------------------------------------------------
		public PrimeProbe2Logger(CommsType eCommsType)
			: base(eCommsType)
		{
			if (CommsType == CommsType.Serial)
			{
				// the probe sleeps after 30 s without a command: it is woken before that
				HardwareInactivityTimeout = TimeSpan.FromSeconds(20);
				SerialPort.SetUpConnection(BaudRate.BAUDRATE_9600, Parity.NONE, 8, StopBits.STOPBITS_1, FlowControl.None);
			}
		}

		//----------------------------------------------------------------
		private PrimeProbe2LoggerCommandBuilder ProbeCmd
		{
			get { return m_objLoggerCommandBuilder as PrimeProbe2LoggerCommandBuilder; }
		}

		#region ILogger Members
		//----------------------------------------------------------------
		string ILogger.LoggerDescription
		{
			get
			{
				LoggerInformationResponseEventArgs objInformation = GetTextResponse(TextLoggerCommandFlags.LoggerInformation).LastResponseEventArgs as LoggerInformationResponseEventArgs;
				return objInformation == null ? "" : objInformation.LoggerDescription;
			}
		}

		//----------------------------------------------------------------
		string ILogger.LoggerFamilyName
		{
			get { return FAMILY_NAME; }
		}

		//----------------------------------------------------------------
		LoggerResponse[] ILogger.LoggerResponses
		{
			get
			{
				string strPrefix = ((ITextLogger)this).LoggerResponsePrefix;
				return new LoggerResponse[]
				{
					new TextLoggerResponse(strPrefix + PrimeProbe2LoggerCommandBuilder.TC_ENERGY_SAVING, (TextLoggerCommandFlags)PrimeProbe2CommandFlags.EnergySaving, "Energy Saving", typeof(BooleanResponseEventArgs)),
					new TextLoggerResponse(strPrefix + PrimeProbe2LoggerCommandBuilder.TC_VOLUME_TOTALISER, (TextLoggerCommandFlags)PrimeProbe2CommandFlags.VolumeTotaliser, "Volume Totaliser", typeof(FlowRateEventArgs)),
					new TextLoggerResponse(strPrefix + PrimeProbe2LoggerCommandBuilder.TC_VOLUME_PARTIAL_TOTALISER, (TextLoggerCommandFlags)PrimeProbe2CommandFlags.VolumePartialTotaliser, "Volume Partial Totaliser", typeof(FlowRateEventArgs)),
					new TextLoggerResponse(strPrefix + PrimeProbe2LoggerCommandBuilder.TC_VOLUME_PARTIAL_NEGATIVE_TOTALISER, (TextLoggerCommandFlags)PrimeProbe2CommandFlags.VolumePartialNegativeTotaliser, "Volume Partial Negative Totaliser", typeof(FlowRateEventArgs)),
					new TextLoggerResponse(strPrefix + PrimeProbe2LoggerCommandBuilder.TC_VOLUME_NEGATIVE_TOTALISER, (TextLoggerCommandFlags)PrimeProbe2CommandFlags.VolumeNegativeTotaliser, "Volume Negative Totaliser", typeof(FlowRateEventArgs)),
					new TextLoggerResponse(strPrefix + PrimeProbe2LoggerCommandBuilder.TC_FLOW_RATE, (TextLoggerCommandFlags)PrimeProbe2CommandFlags.FlowRate, "Flow Rate", typeof(FlowRateEventArgs)),
					new TextLoggerResponse(strPrefix + PrimeProbe2LoggerCommandBuilder.TC_FLOW_UNITS, (TextLoggerCommandFlags)PrimeProbe2CommandFlags.FlowUnits, "Flow Units", typeof(IntegerResponseEventArgs)),
					new TextLoggerResponse(strPrefix + PrimeProbe2LoggerCommandBuilder.TC_FLOW_RATE_FULL_SCALE_1, (TextLoggerCommandFlags)PrimeProbe2CommandFlags.FlowRateFullScale1, "Flow Rate Full Scale 1", typeof(FlowRateEventArgs)),
					new TextLoggerResponse(strPrefix + PrimeProbe2LoggerCommandBuilder.TC_PIPE_DIAMETER, (TextLoggerCommandFlags)PrimeProbe2CommandFlags.PipeDiameter, "Pipe Diameter", typeof(IntegerResponseEventArgs)),
					new TextLoggerResponse(strPrefix + PrimeProbe2LoggerCommandBuilder.TC_ALARM_STATUS, (TextLoggerCommandFlags)PrimeProbe2CommandFlags.AlarmStatus, "Alarm Status", typeof(AlarmEventArgs))
				};
			}
		}

		//----------------------------------------------------------------
		/// <summary>A probe keeps no site name: it goes by its model.</summary>
		string ILogger.SiteDesc
		{
			get { return ((ILogger)this).LoggerDescription; }
		}

		//----------------------------------------------------------------
		LoggerCommandBuilder ILogger.CreateCommandBuilder()
		{
			return new PrimeProbe2LoggerCommandBuilder(this);
		}
		#endregion

		#region ITextLogger Members
		//----------------------------------------------------------------
		string ITextLogger.LoggerTransmitPrefix
		{
			get { return "#"; }
		}

		//----------------------------------------------------------------
		string ITextLogger.LoggerResponsePrefix
		{
			get { return "!"; }
		}

		//----------------------------------------------------------------
		string ITextLogger.LoggerResponseErrorPrefix
		{
			get { return "ERR:"; }
		}

		//----------------------------------------------------------------
		/// <summary>The probe's memory is not read by address.</summary>
		string ITextLogger.GetEEDesc(LoggerEEMemoryLocations eEEMemoryLocation)
		{
			return eEEMemoryLocation.ToString();
		}
		#endregion

		#region Connect
		//----------------------------------------------------------------
		/// <summary>
		/// Connects to a PrimeProbe 3 over its USB link, which shows on the PC as a serial port: the port number
		/// is the setting USBPort of the section PrimeProbe2 (default 1).
		/// </summary>
		public bool ConnectToUSBPort()
		{
			return Connect(null, new ConfigFile().GetByte(SETTINGS_SECTION, "USBPort", 1));
		}
		#endregion

		#region Probe commands
		//----------------------------------------------------------------
		/// <summary>Sends the command and returns the reply of the flag; throws when the probe does not answer.</summary>
		private LoggerResponseEventArgs Query(string strCommand, PrimeProbe2CommandFlags eFlag)
		{
			if (!SendCommand(strCommand, (TextLoggerCommandFlags)eFlag))
			{
				throw new LoggerNotRespondingException(((ILogger)this).SiteDesc);
			}
			return GetTextResponse((TextLoggerCommandFlags)eFlag).LastResponseEventArgs;
		}

		//----------------------------------------------------------------
		/// <summary>The model and software version of the probe, from its logger information.</summary>
		public ModelAndSoftwareVersion GetModelAndSoftwareVersion()
		{
			LoggerInformationResponseEventArgs objInformation;
			GetLoggerInformation(out objInformation);
			if (objInformation == null)
			{
				throw new LoggerNotRespondingException(((ILogger)this).SiteDesc);
			}
			return new ModelAndSoftwareVersion(objInformation.LoggerDescription, objInformation.SoftwareVersion);
		}

		//----------------------------------------------------------------
		/// <summary>True when the probe saves energy (measures at long intervals between commands).</summary>
		public bool GetEnergySaving()
		{
			return ((BooleanResponseEventArgs)Query(PrimeProbe2LoggerCommandBuilder.TC_ENERGY_SAVING, PrimeProbe2CommandFlags.EnergySaving)).Value;
		}

		//----------------------------------------------------------------
		public void SetEnergySaving(bool bOn)
		{
			if (((BooleanResponseEventArgs)Query(ProbeCmd.SetEnergySavingCommand(bOn), PrimeProbe2CommandFlags.EnergySaving)).Value != bOn)
			{
				throw new LoggerException(((ILogger)this).SiteDesc, "Energy saving not set", null);
			}
		}

		//----------------------------------------------------------------
		/// <summary>The positive volume totaliser.</summary>
		public FlowRateEventArgs GetVolumeTotaliser()
		{
			return (FlowRateEventArgs)Query(PrimeProbe2LoggerCommandBuilder.TC_VOLUME_TOTALISER, PrimeProbe2CommandFlags.VolumeTotaliser);
		}

		//----------------------------------------------------------------
		/// <summary>The positive partial (resettable) volume totaliser.</summary>
		public FlowRateEventArgs GetVolumePartialTotaliser()
		{
			return (FlowRateEventArgs)Query(PrimeProbe2LoggerCommandBuilder.TC_VOLUME_PARTIAL_TOTALISER, PrimeProbe2CommandFlags.VolumePartialTotaliser);
		}

		//----------------------------------------------------------------
		/// <summary>The negative partial (resettable) volume totaliser.</summary>
		public FlowRateEventArgs GetVolumePartialNegativeTotaliser()
		{
			return (FlowRateEventArgs)Query(PrimeProbe2LoggerCommandBuilder.TC_VOLUME_PARTIAL_NEGATIVE_TOTALISER, PrimeProbe2CommandFlags.VolumePartialNegativeTotaliser);
		}

		//----------------------------------------------------------------
		/// <summary>The negative volume totaliser.</summary>
		public FlowRateEventArgs GetVolumeNegativeTotaliser()
		{
			return (FlowRateEventArgs)Query(PrimeProbe2LoggerCommandBuilder.TC_VOLUME_NEGATIVE_TOTALISER, PrimeProbe2CommandFlags.VolumeNegativeTotaliser);
		}

		//----------------------------------------------------------------
		/// <summary>The flow rate now, in the probe's flow units (GetFlowUnits); the velocity in m/s while the pipe diameter is 0.</summary>
		public FlowRateEventArgs GetFlowRateValueTechnicalUnits()
		{
			return (FlowRateEventArgs)Query(PrimeProbe2LoggerCommandBuilder.TC_FLOW_RATE, PrimeProbe2CommandFlags.FlowRate);
		}

		//----------------------------------------------------------------
		/// <summary>The units the probe gives the flow rate in (the probe sends the FlowUnit.Units number).</summary>
		public FlowUnit GetFlowUnits()
		{
			return new FlowUnit((FlowUnit.Units)((IntegerResponseEventArgs)Query(PrimeProbe2LoggerCommandBuilder.TC_FLOW_UNITS, PrimeProbe2CommandFlags.FlowUnits)).Value);
		}

		//----------------------------------------------------------------
		/// <summary>The full scale of the flow rate (output 1), in the probe's flow units.</summary>
		public double GetFlowRateFullScale1()
		{
			return ((FlowRateEventArgs)Query(PrimeProbe2LoggerCommandBuilder.TC_FLOW_RATE_FULL_SCALE_1, PrimeProbe2CommandFlags.FlowRateFullScale1)).CurrentValue;
		}

		//----------------------------------------------------------------
		/// <summary>The inner diameter of the pipe in mm.</summary>
		public int GetPipeDiameter()
		{
			return ((IntegerResponseEventArgs)Query(PrimeProbe2LoggerCommandBuilder.TC_PIPE_DIAMETER, PrimeProbe2CommandFlags.PipeDiameter)).Value;
		}

		//----------------------------------------------------------------
		/// <summary>Sets the inner diameter of the pipe in mm; 0 makes the probe report the velocity.</summary>
		public void SetPipeDiameter(int iDiameter)
		{
			if (((IntegerResponseEventArgs)Query(ProbeCmd.SetPipeDiameterCommand(iDiameter), PrimeProbe2CommandFlags.PipeDiameter)).Value != iDiameter)
			{
				throw new LoggerException(((ILogger)this).SiteDesc, "Pipe diameter not set", null);
			}
		}

		//----------------------------------------------------------------
		/// <summary>The alarms that are active now.</summary>
		public AlarmEventArgs GetAlarmStatus()
		{
			return (AlarmEventArgs)Query(PrimeProbe2LoggerCommandBuilder.TC_ALARM_STATUS, PrimeProbe2CommandFlags.AlarmStatus);
		}
		#endregion
	}
}
