// Stand-in: a Renrorix flow converter reached over its RAS link, as 015 (SelreRel, LibM5.ClassM5Dut) talks to it:
// a telnet console on 127.0.0.1:23 that greets with a banner and the prompt "MCPI>", and answers each line of
// commands (separated by ';') with their replies separated by ';', CR LF and the prompt. The converter measures
// the flow on its own clock: the flow rate wanders around a set point, the totals grow with it.
//   FRVTU? total volume "m3,<value>"      VTPPV? positive partial volume "m3,<value>"
//   FRVPC? flow in % of full scale "%,<value>"   FRVPX? flow rate "l/s,<value>"
//   ALARM? "<count>,<text>"    DTIME? converter clock "yyyy/MM/dd-HH:mm:ss"
//   DIAGF=<n> diagnostic forcing (0 = normal working) "OK", DIAGF? "<n>"
//   LTERM ends the session ("BYE" and the prompt, then the connection closes); anything else: "ERR"
//   mono DeviceSimulator.exe RenrorixConverter 23 [flow=<l/s>] [fullscale=<l/s>] [clock=<seconds ahead>]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceSimulator
{
	/// <summary>A Renrorix converter: its measurement, its clock, its diagnostics and its telnet console.</summary>
	public class RenrorixConverter : ISimulatedDevice
	{
		#region Members

		public const string PROMPT = "MCPI>";

		private readonly object m_objLock = new object();
		private readonly Random m_objRandom = new Random(7);
		private readonly ManualResetEvent m_objStopped = new ManualResetEvent(false);
		private readonly List<TcpClient> m_objClients = new List<TcpClient>();
		private TcpListener m_objListener;
		private double m_dblSetPoint = 12.5;		// l/s
		private double m_dblFullScale = 50.0;		// l/s
		private double m_dblFlow;
		private double m_dblTotal = 1843.261;		// m3
		private double m_dblPartial;			// m3
		private TimeSpan m_tsClockOffset = TimeSpan.Zero;
		private DateTime m_dtLastUpdate;
		private int m_iDiagf = 0;

		#endregion

		/// <summary>TCP port the console listens on.</summary>
		public int Port { get { return ((IPEndPoint)m_objListener.LocalEndpoint).Port; } }

		public void Run(string a_sPortPath, string[] a_sOptions)
		{
			foreach (string sOption in a_sOptions)
			{
				string[] sParts = sOption.Split(new char[] { '=' }, 2);
				string sValue = sParts.Length > 1 ? sParts[1] : "";
				switch (sParts[0].ToLowerInvariant())
				{
					case "flow": m_dblSetPoint = double.Parse(sValue, CultureInfo.InvariantCulture); break;
					case "fullscale": m_dblFullScale = double.Parse(sValue, CultureInfo.InvariantCulture); break;
					case "clock": m_tsClockOffset = TimeSpan.FromSeconds(double.Parse(sValue, CultureInfo.InvariantCulture)); break;
				}
			}
			Start(int.Parse(a_sPortPath));
			Console.WriteLine("RenrorixConverter: telnet on 127.0.0.1:" + Port);
			m_objStopped.WaitOne();
		}

		/// <summary>Starts the console on 127.0.0.1 (port 0: any free port) and returns at once.</summary>
		public void Start(int a_iPort)
		{
			m_dblFlow = m_dblSetPoint;
			m_dtLastUpdate = DateTime.Now;
			m_objListener = new TcpListener(IPAddress.Loopback, a_iPort);
			m_objListener.Start();
			Thread objThread = new Thread(Accept) { IsBackground = true, Name = "RenrorixConverter.Accept" };
			objThread.Start();
		}

		/// <summary>Closes the console and every session.</summary>
		public void Stop()
		{
			m_objListener.Stop();
			lock (m_objClients)
			{
				foreach (TcpClient objClient in m_objClients) objClient.Close();
				m_objClients.Clear();
			}
			m_objStopped.Set();
		}

		private void Accept()
		{
			while (true)
			{
				TcpClient objClient;
				try
				{
					objClient = m_objListener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;		// stopped
				}
				lock (m_objClients) m_objClients.Add(objClient);
				new Thread(() => Serve(objClient)) { IsBackground = true, Name = "RenrorixConverter.Session" }.Start();
			}
		}

		/// <summary>One telnet session: banner and prompt, then a reply and the prompt for each line.</summary>
		private void Serve(TcpClient a_objClient)
		{
			try
			{
				NetworkStream objStream = a_objClient.GetStream();
				Write(objStream, "RENRORIX converter (simulated)\r\n" + PROMPT);
				StringBuilder sbLine = new StringBuilder();
				int iByte;
				while ((iByte = objStream.ReadByte()) >= 0)
				{
					if (iByte == '\n') continue;
					if (iByte != '\r')
					{
						sbLine.Append((char)iByte);
						continue;
					}
					string sLine = sbLine.ToString().Trim();
					sbLine.Length = 0;
					if (sLine.Equals("LTERM", StringComparison.OrdinalIgnoreCase))
					{
						Write(objStream, "BYE\r\n" + PROMPT);
						break;
					}
					Write(objStream, (sLine.Length == 0 ? "" : Answer(sLine) + "\r\n") + PROMPT);
				}
			}
			catch (Exception)
			{
				// the session was closed
			}
			finally
			{
				lock (m_objClients) m_objClients.Remove(a_objClient);
				a_objClient.Close();
			}
		}

		private static void Write(NetworkStream a_objStream, string a_sText)
		{
			byte[] byData = Encoding.ASCII.GetBytes(a_sText);
			a_objStream.Write(byData, 0, byData.Length);
		}

		/// <summary>The replies to a line of commands, separated by ';'.</summary>
		private string Answer(string a_sLine)
		{
			lock (m_objLock)
			{
				Measure();
				List<string> objReplies = new List<string>();
				foreach (string sCommand in a_sLine.Split(';'))
				{
					objReplies.Add(Reply(sCommand.Trim().ToUpperInvariant()));
				}
				return string.Join(";", objReplies.ToArray());
			}
		}

		private string Reply(string a_sCommand)
		{
			if (a_sCommand.StartsWith("DIAGF="))
			{
				int iValue;
				if (!int.TryParse(a_sCommand.Substring(6), NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue)) return "ERR";
				m_iDiagf = iValue;
				return "OK";
			}
			switch (a_sCommand)
			{
				case "FRVTU?": return "m3," + Format(m_dblTotal, "0.000");
				case "VTPPV?": return "m3," + Format(m_dblPartial, "0.000");
				case "FRVPC?": return "%," + Format(100.0 * m_dblFlow / m_dblFullScale, "0.0");
				case "FRVPX?": return "l/s," + Format(m_dblFlow, "0.00");
				case "ALARM?": return Alarms();
				case "DTIME?": return (DateTime.Now + m_tsClockOffset).ToString("yyyy/MM/dd-HH:mm:ss", CultureInfo.InvariantCulture);
				case "DIAGF?": return m_iDiagf.ToString(CultureInfo.InvariantCulture);
				default: return "ERR";
			}
		}

		/// <summary>Active alarms: the count, then their texts separated by '/'.</summary>
		private string Alarms()
		{
			List<string> objAlarms = new List<string>();
			if (m_dblFlow > m_dblFullScale) objAlarms.Add("Full scale exceeded");
			if (m_iDiagf != 0) objAlarms.Add("Diagnostic mode");
			return objAlarms.Count + "," + (objAlarms.Count == 0 ? "None" : string.Join("/", objAlarms.ToArray()));
		}

		/// <summary>Brings the flow and the totals up to now (forced coils off: no flow).</summary>
		private void Measure()
		{
			DateTime dtNow = DateTime.Now;
			double dblSeconds = (dtNow - m_dtLastUpdate).TotalSeconds;
			m_dtLastUpdate = dtNow;
			m_dblFlow = (m_iDiagf & 0x03) == 0x03 ? 0.0 : Math.Max(0.0, m_dblSetPoint * (1.0 + 0.02 * (m_objRandom.NextDouble() - 0.5)));
			double dblVolume = m_dblFlow * dblSeconds / 1000.0;
			m_dblTotal += dblVolume;
			m_dblPartial += dblVolume;
		}

		private static string Format(double a_dblValue, string a_sFormat)
		{
			return a_dblValue.ToString(a_sFormat, CultureInfo.InvariantCulture);
		}
	}
}
