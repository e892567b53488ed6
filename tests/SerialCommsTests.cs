/*
 * Tests the SerialPort class on the two ends of a socat pty pair. The constructor connects both
 * ends, and Dispose frees the ports before the pair and the folder. Each test then sends on one
 * end and reads on the other. The cases cover text and binary round trips, time-outs, matching of
 * expected replies, dropping an echo, failed connects, and connection strings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Valmebex.SerialComms;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// 018 SerialPort over a socat pty pair: COM41 and COM42 are the two ends (DALLEREX_COM41/42, read by the
	/// kernel32 stand-in).
	/// </summary>
	public class SerialCommsTests : IDisposable
	{
		private readonly TempFolder m_objFolder = new TempFolder("serialcomms-", true);
		private readonly PtyPair m_objPair;
		private readonly SerialPort m_objA = new SerialPort();
		private readonly SerialPort m_objB = new SerialPort();

		public SerialCommsTests()
		{
			// The pair's two ends are created in the test's own temporary folder.
			m_objPair = new PtyPair(Path.Combine(m_objFolder.Folder, "a"), Path.Combine(m_objFolder.Folder, "b"));
			// Both variables must be set before Connect, since ports 41 and 42 are looked up
			// through them.
			Environment.SetEnvironmentVariable("DALLEREX_COM41", m_objPair.Host);
			Environment.SetEnvironmentVariable("DALLEREX_COM42", m_objPair.Device);
			// A two-second time-out for reads; the time-out test below narrows it to one.
			m_objA.TimeoutPeriod = 2;
			m_objB.TimeoutPeriod = 2;
			try
			{
				Assert.True(m_objA.Connect(null, 41));
				Assert.True(m_objB.Connect(null, 42));
			}
			catch
			{
				// xunit does not dispose a test whose constructor failed
				Dispose();
				throw;
			}
		}

		public void Dispose()
		{
			m_objA.Dispose();
			m_objB.Dispose();
			m_objPair.Dispose();
			m_objFolder.Dispose();
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void RoundTrip_LinesAndBytesBothWays(bool a_bOverlapped)
		{
			// Each case runs with overlapped I/O off and on for both ends.
			m_objA.UseOverlappedIO = a_bOverlapped;
			m_objB.UseOverlappedIO = a_bOverlapped;
			// The carriage return ends the line, and ReadString returns the text without it.
			m_objA.SendString("HELLO LOGGER\r");
			Assert.Equal("HELLO LOGGER", m_objB.ReadString());

			// binary mode keeps the control bytes a text read drops
			m_objA.BinaryData = true;
			// A single byte and a block sent separately arrive as one stream of six bytes at the
			// other end.
			m_objB.SendChar((byte)0x55);
			m_objB.Send(new byte[] { 0x81, 0x00, 0x10, 0x83, 0xFF });
			Assert.Equal(new byte[] { 0x55, 0x81, 0x00, 0x10, 0x83, 0xFF }, ReadBytes(m_objA, 6));
		}

		[Fact]
		public void ReadString_NoReply_TimesOutAfterTimeoutPeriod()
		{
			// With no data coming, the read must give up after about one second; the range allows
			// for scheduling delay.
			m_objA.TimeoutPeriod = 1;
			m_objA.BinaryData = true;
			Stopwatch objWatch = Stopwatch.StartNew();
			Assert.Throws<SCTimeoutException>(() => m_objA.ReadString());
			Assert.InRange(objWatch.ElapsedMilliseconds, 900, 3000);
			// the text read that timed out leaves binary mode as it found it
			Assert.True(m_objA.BinaryData);
		}

		[Theory]
		[InlineData("ok ready", ResponseCompareType.WholeString, "OK READY")]
		[InlineData("READY", ResponseCompareType.RightOfString, "OK READY")]
		[InlineData("Ok", ResponseCompareType.LeftOfString, "OK READY")]
		[InlineData("K RE", ResponseCompareType.AnyPartOfString, "OK READY")]
		[InlineData("ERROR", ResponseCompareType.AnyPartOfString, null)]
		public void ReadString_ExpectedReply_SkipsOtherLines(string sExpected, ResponseCompareType eCompare, string sResult)
		{
			m_objA.TimeoutPeriod = 1;
			// The first line, JUNK, never matches, so each expected-reply read must skip past it.
			m_objB.SendString("JUNK\rOK READY\r");
			if (sResult != null)
			{
				// Matching ignores case, and the line comes back as received, in upper case.
				Assert.Equal(sResult, m_objA.ReadString(sExpected, eCompare));
			}
			else
			{
				// No line contains ERROR, so the read runs out its time and throws.
				Assert.Throws<SCTimeoutException>(() => m_objA.ReadString(sExpected, eCompare));
			}
		}

		[Fact]
		public void Send_DeviceWithDuplexResponse_DropsTheEcho()
		{
			// the far end echoes the command, then answers
			m_objB.SendString("AT\r");
			// With this flag set, SendString reads back its own echo, here the "AT" B sent
			// earlier, so the next read gives "OK".
			m_objA.DeviceHasDuplexResponse = true;
			m_objA.SendString("AT\r");
			m_objB.SendString("OK\r");
			Assert.Equal("OK", m_objA.ReadString());
			// The command still reaches the far end.
			Assert.Equal("AT", m_objB.ReadString());
		}

		[Fact]
		public void Connect_PortAlreadyOpen_FailsWithResourceMessage()
		{
			SerialPort objSecond = new SerialPort();
			try
			{
				// COM41 is already held by m_objA, so a second connect throws with this message
				// and stays disconnected.
				SerialCommsException objError = Assert.Throws<SerialCommsException>(() => objSecond.Connect(null, 41));
				Assert.Equal("Connection failed.", objError.Message);
				Assert.False(objSecond.IsConnected);
			}
			finally
			{
				objSecond.Dispose();
			}
		}

		[Fact]
		public void Connect_LineSettingsThePortCannotTake_FailsAndLetsThePortGo()
		{
			// Frees COM41 so the new port can try it.
			m_objA.Disconnect();
			SerialPort objPort = new SerialPort();
			try
			{
				bool bConnectEvent = false;
				objPort.ConnectEvent += (s, e) => bConnectEvent = true;
				// the pty has no 14400 baud
				Assert.False(objPort.Connect(null, 41, new SerialPortSettings(41, BaudRate.BAUDRATE_14400, Parity.None, 8, StopBits.OneStopBit, FlowControl.None)));
				// A failed connect must not raise ConnectEvent.
				Assert.False(bConnectEvent);
				// The failed attempt must have released COM41, or this connect would fail.
				Assert.True(m_objA.Connect(null, 41));
			}
			finally
			{
				objPort.Dispose();
			}
		}

		[Fact]
		public void CtrlAltF8_OnAChildOfTheOwner_ShowsDiagnostics()
		{
			Form objOwner = new Form();
			TextBox objText = new TextBox();
			objOwner.Controls.Add(objText);
			SerialPort objPort = new SerialPort(objOwner);
			try
			{
				// Frees COM41 for the port that has the form as its owner.
				m_objA.Disconnect();
				objPort.Connect(objOwner, 41);
				// OnKeyDown is protected, so it is called through reflection on the child text
				// box.
				typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(objText, new object[] { new KeyEventArgs(Keys.Control | Keys.Alt | Keys.F8) });
				Assert.True(objPort.DiagnosticsVisible);
			}
			finally
			{
				objPort.Dispose();
				objOwner.Dispose();
			}
		}

		[Theory]
		[InlineData("COM3:19200,e,7,2,r")]
		[InlineData("COM1:9600,n,8,1")]
		[InlineData("COM12:9600,n,8,1")]
		public void ConnectionString_RoundTrips(string sConnection)
		{
			SerialPortSettings objSettings = new SerialPortSettings();
			// Parses the string into the settings, and GetConnectionString must write back the
			// same text.
			SerialPort.SetConnectionString(sConnection, ref objSettings);
			Assert.Equal(sConnection, SerialPort.GetConnectionString(objSettings));
		}

		private static byte[] ReadBytes(SerialPort a_objPort, int a_nCount)
		{
			byte[] arResult = new byte[0];
			Stopwatch objWatch = Stopwatch.StartNew();
			// Reads until a_nCount bytes have arrived or three seconds pass, whichever is first.
			while (arResult.Length < a_nCount && objWatch.ElapsedMilliseconds < 3000)
			{
				// Asks only for the bytes still missing, so the result never grows past a_nCount.
				byte[] arPart = a_objPort.Read(a_nCount - arResult.Length);
				if (arPart != null)
				{
					int nOld = arResult.Length;
					Array.Resize(ref arResult, nOld + arPart.Length);
					Array.Copy(arPart, 0, arResult, nOld, arPart.Length);
				}
				else
				{
					// A null read means nothing has arrived yet, so the loop waits briefly before
					// asking again.
					Thread.Sleep(10);
				}
			}
			// After three seconds the array may hold fewer bytes than asked; the caller's
			// comparison shows the shortfall.
			return arResult;
		}
	}
}
