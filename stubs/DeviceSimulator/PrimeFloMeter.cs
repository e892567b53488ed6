// Stand-in: a PrimeFlo ultrasonic flow meter on a serial line, as 009 (Valmebex.Meters.PrimeFlo) reads it back.
// The meter measures the flow on its own clock and stores one reading per storage interval into its current
// recording. "FLUXV3" CR LF puts it into slave mode (answer READY, measuring stops); byte 141 dumps every stored
// recording with its settings, then "END OF TRANS"; byte 199 clears the stored recordings; byte 100 ends slave mode
// (answer READY) and measuring resumes into a new recording.
//   mono DeviceSimulator.exe PrimeFloMeter <tty path> [interval=<seconds>] [history=<readings>] [language=en|fr]
//   [device=<name>]
// interval: storage rate (default 60 s); history: readings stored before the start (default 8); language: the
// labels of the dump (French labels go out in Latin-1, so their accents reach an ASCII reader as '?').
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace DeviceSimulator
{
	/// <summary>A PrimeFlo meter: its settings, its stored recordings and its slave-mode dump.</summary>
	public class PrimeFloMeter : ISimulatedDevice
	{
		#region Types

		/// <summary>One recording: where and when it started and the readings stored since.</summary>
		private class Recording
		{
			public int m_iMeasPointNo;
			public DateTime m_dtStart;
			public List<double> m_objValues = new List<double>();
		}

		private enum Label { Date, Time, ParRecord, MeasPoint, OuterDiameter, WallThickness, Roughness, PipeMaterial, Lining, MediumTemp, Medium, TransducerType, SoundPath, TransDistance, Damping, FullScale, CurrentLoop, StorageRate, PhysicalQuantity, UnitOfMeasure, NumberOfValues, EndOfTransmission }

		#endregion

		#region Members

		private const byte RECEIVE_STORED_DATA = 141;
		private const byte CLEAR_STORED_DATA = 199;
		private const byte END_SLAVE_MODE = 100;

		private static readonly string[] M_ENGLISH = { "DATE", "TIME", "par.record", "Meas. Point No.", "Outer Diameter", "Wall Thickness", "Roughness", "Pipe Material", "Lining", "Medium Temperat.", "Medium", "Transducer Type", "Sound Path", "Transd. Distance", "Damping", "Full-Scale Val.", "Current Loop", "Storage Rate", "Physic. Quant.", "Unit Of Measure", "Numb.Of Meas.Val", "END OF TRANS" };
		private static readonly string[] M_FRENCH = { "DATE", "HEURE", "Jeu paramètres", "Point de Mesure", "Diamètre ext.", "Epaisseur paroi", "Rugosité", "Matériau tuyau", "Revêtement", "Températ. fluide", "Fluide", "Type capteur", "Trajet sonique", "Ecart capteurs", "Amortissement", "Limite sup plage", "Mode boucle cour", "Taux d'enreg.", "Grandeur mes.", "Unité de mesure", "Nomb. Val. Mes.", "FIN TRANSMISSION" };

		private readonly object m_objLock = new object();
		private readonly List<Recording> m_objRecordings = new List<Recording>();
		private readonly StringBuilder m_sbLine = new StringBuilder();
		private PtyPort m_objPort;
		private string[] m_sLabels = M_ENGLISH;
		private string m_sDevice = "F601";
		private TimeSpan m_tsInterval = TimeSpan.FromSeconds(60);
		private DateTime m_dtNextReading;
		private bool m_bSlaveMode = false;
		private int m_iNextMeasPointNo = 1;

		// The meter's settings, printed with every recording.
		private double m_dblOuterDiameter = 114.3;
		private double m_dblWallThickness = 6.02;
		private double m_dblRoughness = 0.4;
		private double m_dblTransDistance = 39.7;
		private double m_dblFullScale = 100.0;
		private int m_iDamping = 10;

		#endregion

		public void Run(string a_sPortPath, string[] a_sOptions)
		{
			int iHistory = 8;
			foreach (string sOption in a_sOptions)
			{
				string[] sParts = sOption.Split(new char[] { '=' }, 2);
				string sValue = sParts.Length > 1 ? sParts[1] : "";
				switch (sParts[0].ToLowerInvariant())
				{
					case "interval": m_tsInterval = TimeSpan.FromSeconds(int.Parse(sValue)); break;
					case "history": iHistory = int.Parse(sValue); break;
					case "language": m_sLabels = sValue.StartsWith("fr", StringComparison.OrdinalIgnoreCase) ? M_FRENCH : M_ENGLISH; break;
					case "device": m_sDevice = sValue; break;
				}
			}

			// The first recording started iHistory storage intervals ago and holds what was measured since.
			Recording objFirst = StartRecording(DateTime.Now.AddTicks(-m_tsInterval.Ticks * iHistory));
			for (int i = 1; i <= iHistory; i++)
			{
				objFirst.m_objValues.Add(Measure(m_dtNextReading));
				m_dtNextReading += m_tsInterval;
			}

			using (m_objPort = new PtyPort(a_sPortPath))
			using (Timer objClock = new Timer(Tick, null, 1000, 1000))
			{
				Console.WriteLine("PrimeFloMeter {0} on {1}: {2} reading(s) stored, storage rate {3}", m_sDevice, a_sPortPath, iHistory, m_tsInterval);
				byte[] bytBuffer = new byte[256];
				int iCount;
				try
				{
					while ((iCount = m_objPort.Input.Read(bytBuffer, 0, bytBuffer.Length)) > 0)
					{
						for (int i = 0; i < iCount; i++)
						{
							Receive(bytBuffer[i]);
						}
					}
				}
				catch (IOException)
				{
					// The other end of the line has gone.
				}
			}
		}

		#region Measuring

		private Recording StartRecording(DateTime a_dtStart)
		{
			Recording objRecording = new Recording();
			objRecording.m_iMeasPointNo = m_iNextMeasPointNo++;
			objRecording.m_dtStart = new DateTime(a_dtStart.Year, a_dtStart.Month, a_dtStart.Day, a_dtStart.Hour, a_dtStart.Minute, a_dtStart.Second);
			m_objRecordings.Add(objRecording);
			m_dtNextReading = objRecording.m_dtStart + m_tsInterval;
			return objRecording;
		}

		/// <summary>The flow through the pipe at the time (m3/h): a daily demand curve, low at night.</summary>
		private double Measure(DateTime a_dtTime)
		{
			return Math.Round(40.0 + 25.0 * Math.Sin(2 * Math.PI * (a_dtTime.TimeOfDay.TotalHours - 9.0) / 24.0), 2);
		}

		/// <summary>Stores the readings that have fallen due, while the meter is measuring.</summary>
		private void Tick(object a_objState)
		{
			lock (m_objLock)
			{
				while (!m_bSlaveMode && DateTime.Now >= m_dtNextReading)
				{
					m_objRecordings[m_objRecordings.Count - 1].m_objValues.Add(Measure(m_dtNextReading));
					m_dtNextReading += m_tsInterval;
				}
			}
		}

		#endregion

		#region Serial line

		private void Receive(byte a_bytValue)
		{
			lock (m_objLock)
			{
				if (m_bSlaveMode && a_bytValue == RECEIVE_STORED_DATA)
				{
					SendStoredData();
				}
				else if (m_bSlaveMode && a_bytValue == CLEAR_STORED_DATA)
				{
					m_objRecordings.Clear();
					StartRecording(DateTime.Now);
				}
				else if (m_bSlaveMode && a_bytValue == END_SLAVE_MODE && m_sbLine.Length == 0)
				{
					m_bSlaveMode = false;
					StartRecording(DateTime.Now);
					Send("READY");
				}
				else if (a_bytValue == '\n')
				{
					if (m_sbLine.ToString().Trim() == "FLUXV3")
					{
						m_bSlaveMode = true;
						Send("READY");
					}
					m_sbLine.Length = 0;
				}
				else if (a_bytValue != '\r' && m_sbLine.Length < 80)
				{
					m_sbLine.Append((char)a_bytValue);
				}
			}
		}

		/// <summary>Every recording that holds readings: a "\DEVICE" block of settings, "\DATA" and the readings.</summary>
		private void SendStoredData()
		{
			foreach (Recording objRecording in m_objRecordings)
			{
				if (objRecording.m_objValues.Count == 0)
				{
					continue;
				}
				Send("\\DEVICE:" + m_sDevice);
				Send("\\MODE:TRANSIT");
				Send(Line(Label.Date, objRecording.m_dtStart.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)));
				Send(Line(Label.Time, objRecording.m_dtStart.ToString("HH:mm:ss", CultureInfo.InvariantCulture)));
				Send(Line(Label.ParRecord, "1"));
				Send(Line(Label.MeasPoint, objRecording.m_iMeasPointNo.ToString(CultureInfo.InvariantCulture)));
				Send(Line(Label.OuterDiameter, Number(m_dblOuterDiameter) + " mm"));
				Send(Line(Label.WallThickness, Number(m_dblWallThickness) + " mm"));
				Send(Line(Label.Roughness, Number(m_dblRoughness) + " mm"));
				Send(Line(Label.PipeMaterial, "CARBON STEEL"));
				Send(Line(Label.Lining, "WITHOUT"));
				Send(Line(Label.MediumTemp, "10 C"));
				Send(Line(Label.Medium, "WATER"));
				Send(Line(Label.TransducerType, "CDM2NZ7"));
				Send(Line(Label.SoundPath, "2 NUM"));
				Send(Line(Label.TransDistance, Number(m_dblTransDistance) + " mm"));
				Send(Line(Label.Damping, m_iDamping.ToString(CultureInfo.InvariantCulture) + " s"));
				Send(Line(Label.FullScale, Number(m_dblFullScale) + " m3/h"));
				Send(Line(Label.CurrentLoop, "4/20 mA"));
				Send(Line(Label.StorageRate, "AVERAGE " + m_tsInterval.ToString(@"hh\:mm\:ss")));
				Send(Line(Label.PhysicalQuantity, "VOLUME FLOW"));
				Send(Line(Label.UnitOfMeasure, "[m3/h]/[m3]"));
				Send(Line(Label.NumberOfValues, objRecording.m_objValues.Count.ToString(CultureInfo.InvariantCulture)));
				Send("\\DATA");
				foreach (double dblValue in objRecording.m_objValues)
				{
					Send(Number(dblValue) + ";");
				}
			}
			Send("----------");
			Send(m_sLabels[(int)Label.EndOfTransmission]);
		}

		/// <summary>A settings line: the label padded to the value column, a colon and the value.</summary>
		private string Line(Label a_eLabel, string a_sValue)
		{
			return m_sLabels[(int)a_eLabel].PadRight(15) + ":" + a_sValue;
		}

		/// <summary>A number with a decimal point, or the decimal comma of the French meter.</summary>
		private string Number(double a_dblValue)
		{
			string sNumber = a_dblValue.ToString("0.0#", CultureInfo.InvariantCulture);
			return m_sLabels == M_FRENCH ? sNumber.Replace('.', ',') : sNumber;
		}

		private void Send(string a_sLine)
		{
			byte[] bytLine = Encoding.GetEncoding(28591).GetBytes(a_sLine + "\r\n");
			m_objPort.Output.Write(bytLine, 0, bytLine.Length);
			m_objPort.Output.Flush();
		}

		#endregion
	}
}
