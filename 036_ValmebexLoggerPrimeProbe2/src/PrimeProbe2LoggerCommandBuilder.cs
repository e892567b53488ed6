using System;
using System.Globalization;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.PrimeProbe2
{
	/// <summary>
	/// The commands of the PrimeProbe insertion flow probe, on top of those every text logger knows. Each method
	/// gives the bare command text; the transmit prefix and the terminator are added when it is sent. A query is
	/// the keyword alone ("ES"), a setting the keyword and its value ("ES=0"); the probe answers both with the
	/// setting as it now stands ("!ES=0").
	/// </summary>
	public class PrimeProbe2LoggerCommandBuilder : TextLoggerCommandBuilder
	{
		//----------------------------------------------------------------
		public const string TC_ENERGY_SAVING = "ES";
		public const string TC_VOLUME_TOTALISER = "VT";
		public const string TC_VOLUME_PARTIAL_TOTALISER = "VPT";
		public const string TC_VOLUME_PARTIAL_NEGATIVE_TOTALISER = "VPNT";
		public const string TC_VOLUME_NEGATIVE_TOTALISER = "VNT";
		public const string TC_FLOW_RATE = "FR";
		public const string TC_FLOW_UNITS = "FU";
		public const string TC_FLOW_RATE_FULL_SCALE_1 = "FS1";
		public const string TC_PIPE_DIAMETER = "PD";
		public const string TC_ALARM_STATUS = "AL";

		//----------------------------------------------------------------
		public PrimeProbe2LoggerCommandBuilder(Logger objLogger) : base(objLogger) { }

		//----------------------------------------------------------------
		/// <summary>"ES=1" on, "ES=0" off.</summary>
		public virtual string SetEnergySavingCommand(bool bOn)
		{
			return string.Format("{0}={1}", TC_ENERGY_SAVING, bOn ? 1 : 0);
		}

		//----------------------------------------------------------------
		/// <summary>"PD=150": the inner diameter of the pipe in mm; 0 makes the probe report the velocity (m/s).</summary>
		public virtual string SetPipeDiameterCommand(int iDiameter)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}={1}", TC_PIPE_DIAMETER, iDiameter);
		}
	}
}
