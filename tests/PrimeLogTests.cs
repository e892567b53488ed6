/*
 * Tests the framed serial exchange with the logger over a pty pair whose host end becomes COM51
 * through an environment variable. Each test either starts a thread that acts as the logger, or
 * runs the simulator on the device end. The logger thread echoes each request frame and answers
 * with the next queued reply. Run puts every exchange on a task with a 20 s limit, so a missing
 * reply fails the test instead of hanging it. If the constructor fails, it disposes what it made
 * before rethrowing, because xUnit does not call Dispose when construction throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DalleRex.PrimeLogComms;
using Valmebex.SerialComms;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// 016 RxTx on COM51 (DALLEREX_COM51), one end of a socat pty pair. On the other end either the test plays
	/// the logger byte by byte, or the simulated PrimeLog logger (stubs/DeviceSimulator) runs in this process.
	/// </summary>
	public class PrimeLogTests : IDisposable
	{
		/// <summary>
		/// The same number goes into the environment variable name and into the serial settings.
		/// </summary>
		private const int PORT = 51;
		private readonly TempFolder m_objFolder = new TempFolder("primelog-", true);
		private readonly PtyPair m_objPair;
		private readonly RxTx m_objRxTx = new RxTx();

		public PrimeLogTests()
		{
			m_objPair = new PtyPair(Path.Combine(m_objFolder.Folder, "host"), Path.Combine(m_objFolder.Folder, "device"));
			// Must be set before connecting, so that port 51 resolves to the host end of the pair.
			Environment.SetEnvironmentVariable("DALLEREX_COM" + PORT, m_objPair.Host);
			try
			{
				m_objRxTx.SetUpConnection(new SerialPortSettings(PORT, BaudRate.BAUDRATE_9600, Parity.None, 8, StopBits.OneStopBit, FlowControl.NONE));
				Assert.True(m_objRxTx.Serial.Connect(null, PORT));
			}
			catch
			{
				// Frees the pair and the folder before the exception leaves the constructor.
				Dispose();
				throw;
			}
		}

		public void Dispose()
		{
			m_objRxTx.Serial.Dispose();
			m_objRxTx.Modem.Dispose();
			// closing the line ends the simulator and the test's logger threads
			m_objPair.Dispose();
			// Removed last, after the pair whose line files it holds.
			m_objFolder.Dispose();
		}

		[Fact]
		public void Set_FramesAndStuffsTheCommand_RetriesAfterABadCheckByte()
		{
			// the time 0x10838105 goes out low byte first: 05, SOH, ETX and DLE, the last three escaped
			byte[] arExpected = { 0x81, 0x00, 0x00, 0x05, 0x05, 0x10, 0xA1, 0x10, 0xA3, 0x10, 0x30, 0xE2, 0x83 };
			List<byte[]> lstRequests = new List<byte[]>();
			// Two replies are queued. The first fails its check byte, so Set must send the same
			// frame again and accept the second reply.
			StartLogger(lstRequests, new byte[] { 0x81, 0x00, 0x00, 0x05, 0xFA, 0x83 }, new byte[] { 0x81, 0x00, 0x00, 0x05, 0xFB, 0x83 });
			CmdDateTime objTime = new CmdDateTime();
			objTime.PC = 0x10838105;

			Assert.Equal(RxTx.LoggerResponse.SER_GOOD_REPLY, Run(() => m_objRxTx.Set(objTime)));
			// Both attempts must carry exactly the same bytes.
			Assert.Equal(2, lstRequests.Count);
			Assert.Equal(arExpected, lstRequests[0]);
			Assert.Equal(arExpected, lstRequests[1]);
		}

		[Fact]
		public void Set_OutputTrigger_SendsTheVolumeThresholdAsFourBytes()
		{
			// 70000 = 0x00011170 does not fit in 16 bits; the 20-byte payload ends with the 4 reserved bytes
			byte[] arExpected = { 0x81, 0x00, 0x00, 0x51, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
				0x00, 0x02, 0x70, 0x11, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00, 0x2A, 0x83 };
			List<byte[]> lstRequests = new List<byte[]>();
			StartLogger(lstRequests, new byte[] { 0x81, 0x00, 0x00, 0x51, 0xAF, 0x83 });
			CmdOutputTrigger objTrigger = new CmdOutputTrigger();
			objTrigger.Init(2, 1);
			objTrigger.VolumeThreshold = 70000;

			Assert.Equal(RxTx.LoggerResponse.SER_GOOD_REPLY, Run(() => m_objRxTx.Set(objTrigger)));
			Assert.Equal(arExpected, lstRequests[0]);
		}

		[Theory]
		// logger time 0x10838105, stuffed
		[InlineData(new byte[] { 0x81, 0x00, 0x00, 0x06, 0x05, 0x10, 0xA1, 0x10, 0xA3, 0x10, 0x30, 0xE1, 0x83 }, RxTx.LoggerResponse.SER_GOOD_REPLY)]
		[InlineData(new byte[] { 0x81, 0x00, 0x00, 0x06, 0x05, 0x10, 0xA1, 0x10, 0xA3, 0x10, 0x30, 0xE2, 0x83 }, RxTx.LoggerResponse.SER_CRC_ERR)]
		[InlineData(new byte[] { 0x81, 0x00, 0x00, 0x04, 0xFC, 0x83 }, RxTx.LoggerResponse.SER_INVALID_REPLY)]
		[InlineData(new byte[] { 0x81, 0x00, 0x00, 0xF8, 0x08, 0x83 }, RxTx.LoggerResponse.SER_INVALID_CMD)]
		[InlineData(new byte[] { 0x81, 0x00, 0x00, 0x06, 0xFA, 0x10, 0x83 }, RxTx.LoggerResponse.SER_RXFRAME_ERR)]
		[InlineData(new byte[] { 0x81, 0x06, 0xFA, 0x83 }, RxTx.LoggerResponse.SER_REPLY_LEN_ERR)]
		public void Read_DecodesTheReply(byte[] a_arReply, RxTx.LoggerResponse a_eExpected)
		{
			List<byte[]> lstRequests = new List<byte[]>();
			// The reply is queued three times so every retry gets an answer.
			StartLogger(lstRequests, a_arReply, a_arReply, a_arReply);
			CmdDateTime objTime = new CmdDateTime();

			Assert.Equal(a_eExpected, Run(() => m_objRxTx.Read(objTime)));
			Assert.Equal(new byte[] { 0x81, 0x00, 0x00, 0x06, 0xFA, 0x83 }, lstRequests[0]);
			// A failing reply is tried three times in all, while a good one ends the exchange
			// after a single request.
			Assert.Equal(a_eExpected == RxTx.LoggerResponse.SER_GOOD_REPLY ? 1 : 3, lstRequests.Count);
			// The logger time stays 0 unless the reply was decoded.
			Assert.Equal(a_eExpected == RxTx.LoggerResponse.SER_GOOD_REPLY ? 0x10838105u : 0u, objTime.Logger);
		}

		[Fact]
		public void SimulatedLogger_InformationAndClock()
		{
			StartSimulator();
			CmdLogInfo objInfo = new CmdLogInfo();
			Assert.Equal(RxTx.LoggerResponse.SER_GOOD_REPLY, Run(() => m_objRxTx.Read(objInfo)));
			Assert.Equal(40123u, objInfo.SerialNo);
			Assert.Equal(enModemType.MODEM_GSM, objInfo.ModemType);
			Assert.Equal(1, objInfo.TotalAnalogueChannels);
			Assert.Equal(2.3, objInfo.SoftwareVersion);

			// 1 June 2021 12:00:00: day 7822 since 2000, 43200 s
			CmdDateTime objTime = new CmdDateTime();
			// The day count goes above bit 17 and the seconds of the day into the low 17 bits. The
			// mask 0x1FFFF holds up to 131071, which is more than the 86400 seconds in a day.
			objTime.PC = (7822u << 17) | 43200u;
			Assert.Equal(RxTx.LoggerResponse.SER_GOOD_REPLY, Run(() => m_objRxTx.Set(objTime)));
			Assert.Equal(RxTx.LoggerResponse.SER_GOOD_REPLY, Run(() => m_objRxTx.Read(objTime)));
			Assert.Equal(7822u, objTime.Logger >> 17);
			// Allows up to three seconds to pass between setting the clock and reading it back.
			Assert.InRange(objTime.Logger & 0x1FFFF, 43200u, 43203u);
		}

		[Fact]
		public void SimulatedLogger_LogsReadsAndStops()
		{
			StartSimulator();
			DataLogging objLogging = new DataLogging();
			objLogging.Init(2);
			objLogging.MeasureInt = 1;
			Assert.Equal(RxTx.LoggerResponse.SER_GOOD_REPLY, Run(() => m_objRxTx.Set(objLogging)));
			Thread.Sleep(2500);
			// Zeroed before the read, so the 1 checked next can only have come from the logger.
			objLogging.MeasureInt = 0;
			Assert.Equal(RxTx.LoggerResponse.SER_GOOD_REPLY, Run(() => m_objRxTx.Read(objLogging)));
			Assert.Equal(1, objLogging.MeasureInt);
			// The range absorbs timing jitter around the 2.5 s sleep.
			Assert.InRange(objLogging.NextPos, 2u, 4u);

			CmdLogData objData = objLogging.LoggedData;
			objData.CVR = 2;
			// Asks for ten one-byte-sized values from the oldest position. The reply trims the
			// count to what was logged: the next position, or one more if a record landed in the
			// meantime.
			objData.Position = objLogging.OldestPos;
			objData.NumValues = 10;
			objData.ValueSize = 1;
			Assert.Equal(RxTx.LoggerResponse.SER_GOOD_REPLY, Run(() => m_objRxTx.Read(objData)));
			Assert.InRange(objData.NumValues, objLogging.NextPos, objLogging.NextPos + 1);
			Assert.InRange(BitConverter.ToUInt16(objData.Data, 0), 1024, 3072);

			// the stop frame carries its channel
			Assert.Equal(RxTx.LoggerResponse.SER_GOOD_REPLY, Run(() => m_objRxTx.Set(objLogging, objLogging.Stop(2, m_objRxTx.CommandAdd))));
			Assert.Equal(RxTx.LoggerResponse.SER_GOOD_REPLY, Run(() => m_objRxTx.Read(objLogging)));
			// Bit 0x10 of LogParam is expected to be set once logging has stopped.
			Assert.Equal(0x10, objLogging.LogParam & 0x10);

			// The logger answers a channel number it does not have with invalid parameters.
			objLogging.CVR = 9;
			Assert.Equal(RxTx.LoggerResponse.SER_INVALID_PARAMS, Run(() => m_objRxTx.Read(objLogging)));
		}

		//----------------------------------------------------------------
		private void StartSimulator()
		{
			// A background thread, so a simulator still blocked on the line cannot keep the
			// process alive. Disposing the pair ends it.
			Thread objThread = new Thread(() => new DeviceSimulator.PrimeLog().Run(m_objPair.Device, new string[0]));
			objThread.IsBackground = true;
			objThread.Start();
		}

		/// <summary>The test as the logger: echoes each request it gets and answers it with the next reply.</summary>
		private void StartLogger(List<byte[]> a_lstRequests, params byte[][] a_arReplies)
		{
			// Opened before the thread starts, so the device end is open before any request is
			// sent.
			DeviceSimulator.PtyPort objPort = new DeviceSimulator.PtyPort(m_objPair.Device);
			Thread objThread = new Thread(() =>
			{
				try
				{
					// Disposes the port when the replies run out or the thread returns early.
					using (objPort)
					foreach (byte[] arReply in a_arReplies)
					{
						List<byte> lstFrame = null;
						int nByte;
						// Bytes before a 0x81 are dropped. A 0x81 starts a new frame, even in the
						// middle of one, and a 0x83 ends it.
						while ((nByte = objPort.Input.ReadByte()) >= 0)
						{
							if (nByte == 0x81) lstFrame = new List<byte>();
							if (lstFrame == null) continue;
							lstFrame.Add((byte)nByte);
							if (nByte == 0x83) break;
						}
						// The stream ended before any start byte, meaning the line was closed, so
						// the logger thread stops.
						if (lstFrame == null) return;
						lock (a_lstRequests) a_lstRequests.Add(lstFrame.ToArray());
						// The echo goes out before the reply, and both are flushed together.
						objPort.Output.Write(lstFrame.ToArray(), 0, lstFrame.Count);
						objPort.Output.Write(arReply, 0, arReply.Length);
						objPort.Output.Flush();
					}
				}
				catch (IOException)
				{
				}
			});
			// Background, so a thread still waiting for a request does not keep the test process
			// running.
			objThread.IsBackground = true;
			objThread.Start();
		}

		private static RxTx.LoggerResponse Run(Func<RxTx.LoggerResponse> a_fnExchange)
		{
			Task<RxTx.LoggerResponse> objTask = Task.Run(a_fnExchange);
			// A wait that times out fails the test, but the task itself is left running.
			Assert.True(objTask.Wait(20000), "no answer within 20 s");
			return objTask.Result;
		}
	}
}
