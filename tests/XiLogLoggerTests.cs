/*
 * Tests the XiLog serial and SMS driver against the simulated XiLog, which runs on a background
 * thread at the device end of a pty pair while the logger opens COM51 at the host end. The
 * constructor builds the fixture in a fixed order: a temp folder, DALLEREX_CONFIG pointed at a
 * settings path inside it, an initialised simulator, the device line, then the logger with a short
 * timeout and no byte delays. Each test connects, either directly or through Upload, and checks
 * the results against the simulator's state or against values from its static helpers. Dispose
 * takes the fixture down in reverse order. The reply-parser tests need no device.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalleRex.CommonLib;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;
using DalleRex.CommonData;
using DalleRex.Logger.XiLog.DB;
using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog;
using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Args;
using Valmebex.Logger.XiLog.HW.Properties;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>
	/// The XiLog driver chain (032 Logger, 006 TextLogger, 033 SMSLogger, 034 XiLogBaseLogger, 021 XiLogLogger; 005 SerialLoggingData for days read over serial)
	/// against the simulated XiLog (stubs/DeviceSimulator/XiLog.cs) on a socat pty pair; the PC end is COM51
	/// (DALLEREX_COM51, read by the kernel32 stand-in).
	/// </summary>
	public class XiLogLoggerTests : IDisposable
	{
		/// <summary>
		/// Used both for DeviceLine, which maps DALLEREX_COM51 to the host pty, and for every
		/// Connect call, so the two always name the same line.
		/// </summary>
		private const int cfPort = 51;
		/// <summary>
		/// Created at once (true), because the pty links, the settings path and the line all live
		/// inside this folder.
		/// </summary>
		private readonly TempFolder m_objFolder = new TempFolder("xilog-", true);
		/// <summary>
		/// Built without text, so DALLEREX_CONFIG points at settings.xml in the folder but no file
		/// is written.
		/// </summary>
		private readonly TempSettings m_objSettings;
		private readonly DeviceLine m_objLine;
		/// <summary>
		/// Tests change its Settings, Boards, ClockOffset and Silent to set up a case, and read
		/// them back to check what the logger wrote.
		/// </summary>
		private readonly DeviceSimulator.XiLog m_objSim = new DeviceSimulator.XiLog();
		private readonly XiLogLogger m_objLogger;

		public XiLogLoggerTests()
		{
			m_objSettings = new TempSettings(Path.Combine(m_objFolder.Folder, "settings.xml"));
			// Init runs before the line exists, because DeviceLine starts Serve on its thread
			// straight away.
			m_objSim.Init();
			m_objLine = new DeviceLine(m_objFolder.Folder, cfPort, m_objSim.Serve);
			m_objLogger = new XiLogLogger(CommsType.Serial, cfPort);
			// The NoAnswer test's 1.5 to 6 s window for an unanswered command depends on this
			// value.
			m_objLogger.SerialPort.TimeoutPeriod = 2;
			// the settings' 50 ms between bytes are for a real line; the pty needs none
			m_objLogger.SerialPort.SendDelay = 0;
			m_objLogger.SerialPort.ReceiveDelay = 0;
		}

		/// <summary>
		/// The logger goes first and the folder last, since the pty links and the settings path are
		/// inside the folder.
		/// </summary>
		public void Dispose()
		{
			m_objLogger.Dispose();
			m_objLine.Dispose();
			m_objSettings.Dispose();
			m_objFolder.Dispose();
		}

		/// <summary>
		/// An upload failure comes through evtFailed rather than as an exception, so it is captured
		/// here and must stay null.
		/// </summary>
		private XiLogProperties Upload()
		{
			// as the program form does: connect, then upload
			Assert.True(m_objLogger.Connect(null, cfPort));
			XiLogProperties objProps = new XiLogProperties();
			Exception objFailure = null;
			objProps.evtFailed += ex => objFailure = ex;
			objProps.Upload(m_objLogger, true);
			Assert.Null(objFailure);
			return objProps;
		}

		[Fact]
		public void ConnectAndUpload_ReadsLoggerInformationAndConfiguration()
		{
			m_objSim.Settings["NAME"] = "RESERVOIR 2";
			// Board 2's analogue config field 6 comes back as AnalogueChannels[1].Span, so "16"
			// here is expected as 16f below. Boards 1 and 2 map to channel indexes 0 and 1.
			m_objSim.Boards[2].Analogue.Config[6] = "16";
			m_objSim.ClockOffset = TimeSpan.FromHours(-1);

			XiLogProperties objProps = Upload();

			Assert.Equal("XiLog 4", m_objLogger.CurrentLoggerType.Name);
			Assert.Equal(3.9, m_objLogger.GetSoftwareVersion());
			Assert.Equal(4, m_objLogger.AvailableChannelCount);
			Assert.Equal("RESERVOIR 2", objProps.Name);
			Assert.Equal("07700900001", objProps.HostNumber1);
			Assert.Equal("01:00,05:00,_____SS", objProps.Standby.ToString());
			Assert.True(objProps.FlagMTT);
			// The simulator clock runs an hour behind, so the read clock is compared with now
			// minus one hour, with -5 to 15 s allowed for the exchange.
			Assert.InRange((DateTime.Now.AddHours(-1) - objProps.Clock.Time).TotalSeconds, -5, 15);
			Assert.Equal(4, objProps.Channels.Count);
			Assert.Equal(16f, objProps.AnalogueChannels[1].Span);
			// The flow total rises over time, so it only has to lie between 1000 and the
			// simulator's total at the moment of checking.
			Assert.InRange(objProps.DigitalChannels[0].FlowTotal, 1000, m_objSim.FlowTotal(m_objSim.Boards[1]));
			Assert.Equal(18, objProps.SignalStrengthEx);
		}

		[Fact]
		public void DownloadChanges_SendsOnlyTheChangedSettings()
		{
			XiLogProperties objProps = Upload();
			// NOTES is changed on the simulator after the upload and is not edited here. It must
			// survive, which shows that unchanged settings are not written back.
			m_objSim.Settings["NOTES"] = "changed on the logger";
			objProps.Name = "RESERVOIR 3";
			objProps.AlarmStandby = 120;
			objProps.AnalogueChannels[0].Span = 20f;
			objProps.DigitalChannels[1].Events.DailyEvents.HighEnabled = true;
			objProps.DigitalChannels[1].Events.DailyEvents.HighThreshold = 12.5f;
			objProps.DigitalChannels[1].Events.DailyEvents.IsDirty = true;
			objProps.Standby.Days.Monday = true;

			Assert.True(objProps.DownloadChanges(m_objLogger));

			Assert.True(objProps.DownloadPassed);
			Assert.Equal("RESERVOIR 3", m_objSim.Settings["NAME"]);
			Assert.Equal("120", m_objSim.Settings["SDAA"]);
			// The uploaded standby days are "_____SS", so adding Monday gives "M____SS" as the
			// third comma-separated field of SS.
			Assert.Equal("M____SS", m_objSim.Settings["SS"].Split(',')[2]);
			Assert.Equal("20", m_objSim.Boards[1].Analogue.Config[6]);
			Assert.Equal("25", m_objSim.Boards[1].Analogue.Config[7]);
			Assert.StartsWith("1,12.5,0,", m_objSim.Boards[2].Digital.DailyTriggers);
			Assert.Equal("changed on the logger", m_objSim.Settings["NOTES"]);
			Assert.False(objProps.IsDirty);
		}

		/// <summary>
		/// Three properties and one trigger are edited, yet exactly two SMS are expected, the
		/// second being the trigger's #ETA1. TotalDirty, read before the download, must match the
		/// count actually sent.
		/// </summary>
		[Fact]
		public void RemoteProgramming_CountsEverySMSThatGoesOut()
		{
			XiLogProperties objProps = Upload();
			objProps.PhoneNumber = "07700900123";
			objProps.HostNumber1 = "07700900999";
			objProps.AnalogueChannels[0].Events.DailyEvents.HighThreshold = 5.5f;
			objProps.AnalogueChannels[0].Events.DailyEvents.IsDirty = true;		// as the channel page marks an edited trigger
			// the count that the remote program form asks the user to confirm
			int nCount = objProps.TotalDirty;

			// A GSM logger with no port: every command goes out through OnSendSMS, which collects
			// the trimmed messages.
			XiLogLogger objRemote = new XiLogLogger(CommsType.GSM);
			System.Collections.Generic.List<string> sSent = new System.Collections.Generic.List<string>();
			objRemote.OnSendSMS += (msg, phone) => sSent.Add(msg.Trim());
			Assert.True(objProps.DownloadChanges(objRemote));

			Assert.Equal(2, sSent.Count);
			Assert.StartsWith("#ETA1=", sSent[1]);
			Assert.Equal(sSent.Count, nCount);
		}

		[Fact]
		public void Readings_CurrentValuesAndFlowTotal()
		{
			Assert.True(m_objLogger.Connect(null, cfPort));

			// Slave is board 2, so the pressure is compared with the simulator's PressureAt(2,
			// Now) to one decimal place.
			LoggerCurrentValuesArgs objValues = m_objLogger.ReadAllValues(BoardProperties.BoardType.Slave);
			Assert.Equal(BoardProperties.BoardType.Slave, objValues.Board);
			Assert.Equal(DeviceSimulator.XiLog.PressureAt(2, m_objSim.Now), objValues.Pressure, 1);
			Assert.Equal("bar", objValues.PressureDataUnit);
			Assert.Equal(3.6, objValues.MainBattery);

			Assert.True(m_objLogger.SetFlowTotal(BoardProperties.BoardType.Master, 7000));
			// The total keeps rising after it is set, so the read-back may be anywhere from 7000
			// to 7100.
			Assert.InRange(m_objLogger.GetFlowTotal(BoardProperties.BoardType.Master), 7000, 7100);
		}

		[Fact]
		public void SerialUpload_TwoLoggedDaysBecomeLoggingFunctions()
		{
			XiLogProperties objProps = Upload();
			DateTime[] arRange = m_objLogger.GetLogDateRange();
			// The logged range runs from seven days back to yesterday.
			Assert.Equal(new[] { m_objSim.Now.Date.AddDays(-7), m_objSim.Now.Date.AddDays(-1) }, arRange);
			SerialLogDataProperties objDays = new SerialLogDataProperties(objProps);
			objDays.Upload(m_objLogger, arRange[1].AddDays(-1), arRange[1]);
			// Two days for each of two boards give four day blocks.
			Assert.Equal(4, objDays.Count);

			ArrayList arFunctions = new SerialLoggingData(objDays).GetLoggingFunctions();

			// per board: the 15-minute flow and pressure, and apart from them the flow's daily total
			Assert.Equal(new[] { "PRESSURE 1 00:15:00", "PRESSURE 2 00:15:00", "WaterFlow 1 00:15:00", "WaterFlow 1 1.00:00:00", "WaterFlow 2 00:15:00", "WaterFlow 2 1.00:00:00" },
				arFunctions.Cast<LoggingFunction>().Select(f => f.Name + " " + f.DataInterval).OrderBy(s => s, StringComparer.Ordinal));
			foreach (LoggingFunction objFunction in arFunctions)
			{
				// "WaterFlow 1" and "PRESSURE 1" belong to board 1; any other name ending belongs
				// to board 2.
				int nBoard = objFunction.Name.EndsWith("1") ? 1 : 2;
				List<string> objExpected = new List<string>();
				for (DateTime dtDay = arRange[1].AddDays(-1); dtDay <= arRange[1]; dtDay = dtDay.AddDays(1))
				{
					byte[] arDay = DeviceSimulator.XiLog.DayBlock(nBoard, dtDay);
					// The daily total is the Int32 at byte 768 of the day block, just after 192
					// four-byte floats.
					if (objFunction.DataInterval == TimeSpan.FromDays(1))
					{
						// the day's total, at the end of the day
						objExpected.Add(Reading(dtDay.AddDays(1), BitConverter.ToInt32(arDay, 768)));
						continue;
					}
					// the day's i-th reading, at the end of its quarter hour
					for (int i = 0; i < 96; i++)
					{
						// Flow reading i is the float at byte 4*i, and pressure reading i is at
						// 4*(96+i). For example, pressure i=3 is at byte 396 and is stamped 01:00.
						// Reading 95 is stamped at the next midnight.
						objExpected.Add(Reading(dtDay.AddMinutes(15 * (i + 1)), BitConverter.ToSingle(arDay, 4 * (objFunction.Name.StartsWith("PRESSURE") ? 96 + i : i))));
					}
				}
				List<string> objActual = new List<string>();
				foreach (LoggedDataBlock objBlock in objFunction.GetDataBlocks())
				{
					for (int i = 0; i < objBlock.DataReadings.Count; i++)
					{
						objActual.Add(Reading(objBlock.GetTime(i), objBlock.GetReading(i)));
					}
				}
				// The lists are compared in order, so the count, the timestamps and the values
				// must all agree.
				Assert.Equal(objExpected, objActual);
			}
		}

		/// <summary>
		/// The simulator answers each of these commands with the given error code, which must come
		/// back as the exception's LoggerError. The following command shows the line still works
		/// afterwards.
		/// </summary>
		[Theory]
		[InlineData("SDAA=2000", 2)]
		[InlineData("FT3", 2)]
		[InlineData("XYZ", 1)]
		public void ErrorReply_ThrowsWithTheLoggersCode(string a_sCommand, int a_nCode)
		{
			Assert.True(m_objLogger.Connect(null, cfPort));
			TextLoggerResponseException ex = Assert.Throws<TextLoggerResponseException>(() => m_objLogger.SendCommand(a_sCommand, TextLoggerCommandFlags.LoggerInformation));
			Assert.Equal((LoggerResponseError)a_nCode, ex.LoggerError);
			// the logger answers the next command as before
			Assert.Equal("XiLog 4", m_objLogger.GetLoggerInformation().LoggerDescription);
		}

		/// <summary>
		/// After Silent is set, a command fails with a plain Exception naming the command. After
		/// Disconnect, Connect returns false rather than throwing, within the given time window.
		/// </summary>
		[Fact]
		public void NoAnswer_ConnectFailsAndCommandsTimeOut()
		{
			Assert.True(m_objLogger.Connect(null, cfPort));
			m_objSim.Silent = true;
			Stopwatch objWatch = Stopwatch.StartNew();
			Exception ex = Assert.Throws<Exception>(() => m_objLogger.GetLoggerDateTime());
			Assert.Equal("Failed to send: DT", ex.Message);
			Assert.InRange(objWatch.ElapsedMilliseconds, 1500, 6000);

			m_objLogger.Disconnect();
			objWatch.Restart();
			Assert.False(m_objLogger.Connect(null, cfPort));
			Assert.InRange(objWatch.ElapsedMilliseconds, 500, 8000);
		}

		/// <summary>
		/// SendMessage's handler has to set Success itself. GetFlowTotal returns -1 because over
		/// SMS the value only arrives later, in the FlowTotalResponseReceived event fed by
		/// ProcessSMSMessage.
		/// </summary>
		[Fact]
		public void SMS_CommandsGoOutAsSMSAndRepliesRaiseEvents()
		{
			XiLogLogger objLogger = new XiLogLogger(CommsType.GSM);
			objLogger.LoggerPhoneNumber = "07700900123";
			string sSent = null;
			objLogger.OnSendSMS += (msg, phone) => sSent = phone + ":" + msg;
			IATSMSClient objClient = objLogger;
			SendMessageEventArgs objSendArgs = null;
			objClient.SendMessage += (s, e) => { objSendArgs = e; e.Success = true; };
			FlowTotalResponseEventArgs objReceived = null;
			ManualResetEvent objDone = new ManualResetEvent(false);
			objLogger.FlowTotalResponseReceived += (s, e) => { objReceived = e; objDone.Set(); };

			Assert.Equal(-1, objLogger.GetFlowTotal(BoardProperties.BoardType.Slave));
			Assert.Equal("07700900123:#FT2", sSent);
			Assert.Equal("XiLog", objSendArgs.LoggerType);
			Assert.Equal("#FT2", objSendArgs.Messages.Single().Message.Trim());
			Assert.True(objClient.CanProcessSMSMessage("!FT2=4321\r\n"));
			Assert.True(objClient.ProcessSMSMessage("1", "+447700900123", Encoding.ASCII.GetBytes("!FT2=4321\r\n"), DateTime.Now));
			Assert.True(objDone.WaitOne(5000));
			Assert.Equal(4321, objReceived.FlowTotal);
			Assert.Equal(BoardProperties.BoardType.Slave, objReceived.Board);
			// The sender's international number +447700900123 has to come back as the local number
			// 07700900123.
			Assert.Equal("07700900123", objReceived.PhoneNumber.LocalNumber);
			// Plain text that is not a logger reply is turned down with false.
			Assert.False(objLogger.ProcessSMSMessage("+447700900123", "hello", DateTime.Now));
		}

		[Theory]
		[InlineData("!LI=\"XiLog 2i\",3.1,1.5,20,\"0412\"", typeof(LoggerInformationResponseEventArgs), "XiLog 2i|3.1|0412")]
		[InlineData("!EER1=0021,8103", typeof(MemReadResponseEventArgs), "8103")]
		[InlineData("!MRT=20:30,1", typeof(MessageReceiveTimeResponseEventArgs), "20:30:00|True")]
		[InlineData("!HN1=\"07700, 900\"", typeof(StringResponseEventArgs), "07700, 900")]
		[InlineData("!R112=05/03/24 14:00,PRESSURE,Bar,12.5,M3,2.5,,Bar,3.1,3.2", typeof(_11BitReportMessageResponseEventArgs), "channel2|2024-03-05 14:00|2.5|none|2")]
		public void ReplyParsers_ReadTheFields(string a_sReply, Type a_objArgsType, string a_sExpected)
		{
			Assert.Equal(a_sExpected, Parse(a_sReply, a_objArgsType));
		}

		[Theory]
		[InlineData("!LI=\"XiLog 2i\",3.1", typeof(LoggerInformationResponseEventArgs))]
		[InlineData("!DT=31/02/24 10:00:00", typeof(LoggerDateTimeResponseEventArgs))]
		[InlineData("!EER=0021,810", typeof(MemReadResponseEventArgs))]
		[InlineData("!CM=2", typeof(BooleanResponseEventArgs))]
		[InlineData("!R105=05/03/24 14:00,NotAFunction,Bar,1,M3", typeof(_10BitReportMessageResponseEventArgs))]
		public void ReplyParsers_RejectMalformedReplies(string a_sReply, Type a_objArgsType)
		{
			Assert.Throws<TextLoggerException>(() => Parse(a_sReply, a_objArgsType));
		}

		/// <summary>
		/// Setting entry 2 to 15 is expected to show up as the third of the eight fields read back.
		/// </summary>
		[Fact]
		public void FlashFiringTable_ReadsBackWhatWasSet()
		{
			Assert.True(m_objLogger.Connect(null, cfPort));
			m_objLogger.SetFlashFiringTable(2, 15);
			Assert.Equal("0,0,15,0,0,0,0,0", m_objLogger.GetFlashFiringTable());
		}

		/// <summary>
		/// Times are written to the minute and values with "R" in the invariant culture, so
		/// single-precision readings compare exactly as text.
		/// </summary>
		private static string Reading(DateTime a_dtTime, double a_dValue)
		{
			return a_dtTime.ToString("yyyy-MM-dd HH:mm ") + a_dValue.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Each response type is built by reflection from a TextLoggerResponseEventArgs holding the
		/// reply. It is cleared, then parsed, and its fields are joined with "|". A malformed reply
		/// is expected to make ParseResponse throw TextLoggerException.
		/// </summary>
		private static string Parse(string a_sReply, Type a_objArgsType)
		{
			TextLoggerResponseEventArgs objText = new TextLoggerResponseEventArgs("site", null, a_sReply, "!", DateTime.Now);
			ILoggerResponseEventArgs objArgs = (ILoggerResponseEventArgs)Activator.CreateInstance(a_objArgsType, objText);
			objArgs.Clear();
			objArgs.ParseResponse(objText, null);
			switch (objArgs)
			{
				case LoggerInformationResponseEventArgs li: return li.LoggerDescription + "|" + li.SoftwareVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + li.SerialNumber;
				case MemReadResponseEventArgs mem: return TextLoggerCommandBuilder.ArrayToHexString(mem.Buffer);
				case MessageReceiveTimeResponseEventArgs mrt: return mrt.ReceiveTime + "|" + mrt.Enabled;
				case StringResponseEventArgs str: return str.Value;
				// A PressureMax still at float.MaxValue prints as "none". The R112 case expects
				// this because its maximum field is empty.
				case _11BitReportMessageResponseEventArgs r: return string.Join("|", r.LoggerChannel, r.StartDateTime.ToString("yyyy-MM-dd HH:mm"), r.PressureMin.ToString(System.Globalization.CultureInfo.InvariantCulture), (r.PressureMax == float.MaxValue ? "none" : "max"), r.DataValues.Length);
				default: return objArgs.ToString();
			}
		}
	}
}
