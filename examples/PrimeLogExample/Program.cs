// Talks to a PrimeLog logger on serial port COMn (under Mono on Linux, the tty named by DALLEREX_COMn): reads its
// information, sets its clock to the PC's, reads (and with --sensor sets) its sensor configuration, starts
// 1-second logging on a channel that is not logging, and reads the first values logged there.
//   PrimeLogExample.exe <port number> [--cvr <channel, default 2>] [--sensor <sensor type 0-4>]
using System;
using System.Threading;
using DalleRex.PrimeLogComms;
using Valmebex.SerialComms;

namespace PrimeLogExample
{
	public static class Program
	{
		/// <summary>
		/// Day zero of the logger's packed date-time word, used by Pack and Unpack.
		/// </summary>
		private static readonly DateTime s_dtEpoch = new DateTime(2000, 1, 1);

		public static int Main(string[] a_sArgs)
		{
			// A sensor type of -1 means the sensor configuration is only read, not set.
			int nPort, nSensorType = -1;
			byte byCVR = 2;
			if (a_sArgs.Length < 1 || !int.TryParse(a_sArgs[0], out nPort))
			{
				Console.Error.WriteLine("usage: PrimeLogExample <port number> [--cvr <channel>] [--sensor <sensor type 0-4>]");
				return 2;
			}
			// Options come in name and value pairs after the port; an unknown name, or a last
			// option with no value, is skipped.
			for (int i = 1; i + 1 < a_sArgs.Length; i += 2)
			{
				if (a_sArgs[i] == "--cvr") byCVR = byte.Parse(a_sArgs[i + 1]);
				if (a_sArgs[i] == "--sensor") nSensorType = int.Parse(a_sArgs[i + 1]);
			}

			RxTx objRxTx = new RxTx();
			try
			{
				objRxTx.SetUpConnection(new SerialPortSettings((byte)nPort, BaudRate.BAUDRATE_9600, Parity.None, 8, StopBits.OneStopBit, FlowControl.NONE));
				objRxTx.Serial.Connect(null, nPort);

				CmdLogInfo objInfo = new CmdLogInfo();
				Check("logger information", objRxTx.Read(objInfo));
				Console.WriteLine("serial {0}, software {1}, hardware {2}, modem {3}, {4} digital and {5} analogue channels",
					objInfo.SerialNo, objInfo.SoftwareVersion, objInfo.HardwareVersion, objInfo.ModemType, objInfo.TotalDigitalChannels, objInfo.TotalAnalogueChannels);
				// The address bytes from the information reply go into the command address, and
				// UpdateWordByte is called, before any other command is sent.
				objRxTx.CommandAdd.Zero = objInfo.AddressZero;
				objRxTx.CommandAdd.One = objInfo.AddressOne;
				objRxTx.CommandAdd.UpdateWordByte();

				CmdDateTime objTime = new CmdDateTime();
				Check("read time", objRxTx.Read(objTime));
				Console.WriteLine("logger clock {0:yyyy-MM-dd HH:mm:ss}", Unpack(objTime.Logger));
				// Only the PC field is filled before the set; the time is then read again, so the
				// printed clock is the logger's own.
				objTime.PC = Pack(DateTime.Now);
				Check("set time", objRxTx.Set(objTime));
				Check("read time", objRxTx.Read(objTime));
				Console.WriteLine("logger clock set to {0:yyyy-MM-dd HH:mm:ss}", Unpack(objTime.Logger));

				CmdSensor objSensor = new CmdSensor();
				Check("read sensor", objRxTx.Read(objSensor));
				if (nSensorType >= 0)
				{
					// Bits 1 to 4 (mask 0x1E) hold the sensor type; they are cleared and the type
					// is shifted in, and other bits are kept. For example, Ana 0x21 with type 3
					// gives 0x21 | 0x06 = 0x27.
					objSensor.Ana = (byte)((objSensor.Ana & ~0x1E) | (nSensorType << 1));
					Check("set sensor", objRxTx.Set(objSensor));
					Check("read sensor", objRxTx.Read(objSensor));
				}
				Console.WriteLine("sensor {0}, input A {1} M {2} C {3}, input B {4} M {5} C {6}",
					objSensor.SensorType, objSensor.DigA, objSensor.M1a, objSensor.C1a, objSensor.DigB, objSensor.M1b, objSensor.C1b);

				DataLogging objLogging = new DataLogging();
				objLogging.CVR = byCVR;
				Check("read logging", objRxTx.Read(objLogging));
				// With bit 0x10 of LogParam set, the channel is re-initialised with interval code
				// 1 and sent; the 3.5 s wait lets a few readings be logged before the positions
				// are read again.
				if ((objLogging.LogParam & 0x10) != 0)
				{
					objLogging.Init(byCVR);
					objLogging.MeasureInt = 1;
					Check("set logging", objRxTx.Set(objLogging));
					Console.WriteLine("channel {0}: logging started every second", byCVR);
					Thread.Sleep(3500);
					Check("read logging", objRxTx.Read(objLogging));
				}
				Console.WriteLine("channel {0}: interval code {1}, oldest {2}, newest {3}, next {4}",
					byCVR, objLogging.MeasureInt, objLogging.OldestPos, objLogging.CurPos, objLogging.NextPos);

				CmdLogData objData = objLogging.LoggedData;
				objData.CVR = byCVR;
				// Ten one-unit values are read from the oldest position; each is printed from two
				// bytes of Data at offset 2 * i.
				objData.Position = objLogging.OldestPos;
				objData.NumValues = 10;
				objData.ValueSize = 1;
				Check("read logged data", objRxTx.Read(objData));
				for (int i = 0; i < objData.NumValues; i++)
				{
					Console.WriteLine("  value {0}: {1}", objData.Position + i, BitConverter.ToUInt16(objData.Data, 2 * i));
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
			finally
			{
				// The serial link and the modem are both disposed, whether the run succeeded or
				// threw.
				objRxTx.Serial.Dispose();
				objRxTx.Modem.Dispose();
			}
		}

		/// <summary>
		/// Any reply other than SER_GOOD_REPLY throws, which ends Main through the catch with exit
		/// code 1.
		/// </summary>
		private static void Check(string a_sWhat, RxTx.LoggerResponse a_eResponse)
		{
			if (a_eResponse != RxTx.LoggerResponse.SER_GOOD_REPLY)
			{
				throw new ApplicationException(a_sWhat + ": " + a_eResponse);
			}
		}

		/// <summary>Logger date-time word: days since 2000 in bits 17 and up, seconds of the day below.</summary>
		private static uint Pack(DateTime a_dtTime)
		{
			// Seconds of the day are at most 86399, below 2^17, so they fit under the day count.
			// For example, 2000-01-02 00:01:00 packs to (1 << 17) | 60 = 131132.
			TimeSpan objSince = a_dtTime - s_dtEpoch;
			return ((uint)objSince.Days << 17) | (uint)(objSince.Ticks % TimeSpan.TicksPerDay / TimeSpan.TicksPerSecond);
		}

		private static DateTime Unpack(uint a_nTime)
		{
			// This reverses Pack: 131132 >> 17 gives 1 day, and 131132 & 0x1FFFF gives 60 seconds.
			return s_dtEpoch.AddDays(a_nTime >> 17).AddSeconds(a_nTime & 0x1FFFF);
		}
	}
}
