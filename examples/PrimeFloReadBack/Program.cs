// Reads the stored recordings back from a PrimeFlo meter on serial port COM<n> (wake-up into slave mode, receive
// stored data, end slave mode) and prints each recording's settings and readings.
//   PrimeFloReadBack.exe <port number> [time-out in seconds, default 120]
// Under Mono on Linux the port COM<n> is the file of that name in the working directory (a socat link to a pty).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Valmebex.Meters.PrimeFlo;

namespace PrimeFloReadBack
{
	public static class Program
	{
		public static int Main(string[] a_sArgs)
		{
			int iPort;
			if (a_sArgs.Length < 1 || !int.TryParse(a_sArgs[0], out iPort))
			{
				Console.Error.WriteLine("usage: PrimeFloReadBack <port number> [time-out in seconds]");
				return 2;
			}
			int iTimeOut = a_sArgs.Length > 1 ? int.Parse(a_sArgs[1]) : 120;

			List<PrimeFloStorage> objRecordings = null;
			ManualResetEvent objFinished = new ManualResetEvent(false);
			PrimeFlo objMeter = new PrimeFlo(iPort);
			objMeter.ReadbackFinished += delegate(List<PrimeFloStorage> a_objStorage)
			{
				objRecordings = a_objStorage;
				objFinished.Set();
			};
			objMeter.ReadbackFailed += (ex, name) => Console.Error.WriteLine("read-back failed at {0}: {1}", name, ex.Message);
			objMeter.ReadbackProgress += delegate(PrimeFlo.UpdateType a_eType, object a_objUpdate)
			{
				if (a_eType == PrimeFlo.UpdateType.Text)
				{
					Console.WriteLine(a_objUpdate);
				}
			};

			if (!objMeter.Connect())
			{
				Console.Error.WriteLine("cannot open COM{0}", iPort);
				return 1;
			}
			if (!objMeter.SendWakeUp())
			{
				Console.Error.WriteLine("the meter does not answer on COM{0}", iPort);
				objMeter.Disconnect();
				return 1;
			}
			// The meter object ends slave mode and closes the port itself once the meter says END OF TRANS.
			objMeter.ReceiveData();
			if (!objFinished.WaitOne(iTimeOut * 1000))
			{
				Console.Error.WriteLine("no end of transmission within {0} s", iTimeOut);
				objMeter.EndSlaveMode();
				objMeter.Disconnect();
				return 1;
			}

			foreach (PrimeFloStorage objRecording in objRecordings)
			{
				ArrayList objDetails = new ArrayList();
				objRecording.Config.GetCustomLoggerInfo("getreportsitedetails", ref objDetails);
				Console.WriteLine();
				for (int i = 0; i + 1 < objDetails.Count; i += 2)
				{
					Console.WriteLine("{0,-26}{1}", objDetails[i], objDetails[i + 1]);
				}
				DateTime dtReading = objRecording.Config.StartDate + objRecording.Config.StartTime;
				foreach (double dblValue in objRecording.LoggedData)
				{
					dtReading += objRecording.Config.Interval;
					Console.WriteLine("  {0:dd/MM/yyyy HH:mm:ss}  {1}", dtReading, dblValue == -9999.99 ? "missing" : dblValue.ToString());
				}
			}
			return 0;
		}
	}
}
