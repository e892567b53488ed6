/*
 * Tests the SMS side of the program in two classes. SMSTests checks ATSMSMessage on its own: PDU
 * encoding and decoding against fixed hex strings, 7-bit packing round trips, and XML save and
 * load. SMSServiceTests starts SMSService.exe under mono on a free loopback port for each test. It
 * drives the service through its standard input with commands such as list, pdu and sms, and reads
 * its standard output. Meanwhile the SMSClient, the SMS plug-in in an AppMainForm host, and the
 * gap fill plug-in talk to the service. The constructor waits for the service's port line before
 * any client connects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using DalleRex.GapFill;
using DalleRex.Logger.XiLog.DB;
using DalleRex.Logger.XiLog.UI;
using DalleRex.PlugIn;
using Valmebex.ATSMS.Remote;
using Valmebex.ATSMS.Remote.Client;
using Valmebex.ATSMS.Remote.ServerProperties;
using Valmebex.ATSMS.Remote.SMS;
using Valmebex.ATSMSServicePlugIn;
using Valmebex.Logger.XiLog.HW.Properties;
using Xunit;
using static DalleRex.Tests.TestSupport;

namespace DalleRex.Tests
{
	/// <summary>The GSM PDU codec and the message XML of the SMS remoting contract (001).</summary>
	public class SMSTests
	{
		[Theory]
		[InlineData("+1234567", "hi", "0011000791214365F70000B402E834")]
		[InlineData("+447700900123", "hellohello", "0011000C914477000910320000B40AE8329BFD4697D9EC37")]
		[InlineData("+1234567", "[", "0011000791214365F70000B4021B1E")]
		public void SubmitPDUCarriesNumberValidityAndPackedText(string a_sPhone, string a_sText, string a_sPDU)
		{
			// The whole hex PDU string is compared, so every field the encoder writes must match
			// exactly.
			Assert.Equal(a_sPDU, new ATSMSMessage(a_sPhone, a_sText, ATSMSMessage.MessageStatus.Send).ConvertToPDU());
		}

		[Theory]
		[InlineData("07917283010010F5040BC87238880900F10000993092516195800AE8329BFD4697D9EC37", "+27838890001", false, "hellohello", "2099-03-29 15:16:59")]
		[InlineData("07917283010010F5040B914477000910F200044210114100000003010203", "+44770090012", true, "010203", "2024-01-11 14:00:00")]
		public void DeliverPDUGivesSenderTimeAndText(string a_sPDU, string a_sPhone, bool a_bBinary, string a_sText, string a_sTime)
		{
			// The length passed is in bytes: two hex characters make one byte.
			ATSMSMessage objMessage = new ATSMSMessage(a_sPDU, a_sPDU.Length / 2, ATSMSMessage.MessageStatus.Received);

			Assert.Equal(a_sPhone, objMessage.PhoneNumber);
			Assert.Equal(a_bBinary, objMessage.IsBinary);
			Assert.Equal(a_sText, objMessage.Message);
			// The service centre time stamp is expected as a local DateTime parsed from the same
			// text.
			Assert.Equal(DateTime.Parse(a_sTime), objMessage.DateTime);
			if (a_bBinary)
			{
				// For a binary message, the raw user data bytes are checked as well as the hex
				// text in Message.
				Assert.Equal(new byte[] { 1, 2, 3 }, objMessage.GetBinaryMessage());
			}
		}

		[Theory]
		[InlineData("Flow {12} ~ [a|b] ^ \\ 5€")]
		[InlineData("seven7!")]
		[InlineData("a»b »")]
		public void TextWithExtensionCharactersRoundTripsThroughThe7BitPacking(string a_sText)
		{
			// Encodes a submit PDU for a fixed number, so the layout before the user data is the
			// same for every text case.
			string sPDU = new ATSMSMessage("+1234567", a_sText, ATSMSMessage.MessageStatus.Send).ConvertToPDU();
			// The two hex characters at offset 24 are read as the length given to Decode7BitData,
			// and the packed data starts at offset 26.
			int nLength = Convert.ToInt32(sPDU.Substring(24, 2), 16);

			string sDecoded = new ATSMSMessage().Decode7BitData(sPDU.Substring(26), nLength);

			// Only the first a_sText.Length characters are compared, so any characters the decoder
			// returns after the text are ignored.
			Assert.Equal(a_sText, sDecoded.Substring(0, a_sText.Length));
		}

		[Fact]
		public void SubmitPDURejectsCharactersOutsideTheGSMAlphabet()
		{
			// Characters the 7-bit set cannot carry make ConvertToPDU throw a plain Exception, not
			// a derived type.
			Exception ex = Assert.Throws<Exception>(() => new ATSMSMessage("+1234567", "日本", ATSMSMessage.MessageStatus.Send).ConvertToPDU());
			Assert.Equal("Isn't supported by 7 bit character set!", ex.Message);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void MessageXmlSavesAndLoadsEveryField(bool a_bIndented)
		{
			// The number is given without a plus; the expected values below show it comes back
			// with one.
			ATSMSMessage objMessage = new ATSMSMessage("447700900123", "XL01,12.5", new DateTime(2026, 3, 4, 5, 6, 7), ATSMSMessage.MessageStatus.Read);
			objMessage.Note = "checked";
			objMessage.LoggerType = "XiLog";
			objMessage.IsBinary = true;
			XmlDocument objDocument = new XmlDocument();
			objDocument.AppendChild(objDocument.CreateElement("SMSMessages"));
			XmlNode objNode;
			// Save appends the message under the SMSMessages root and returns the new node through
			// objNode.
			Assert.True(objMessage.Save(objDocument.DocumentElement, out objNode));
			StringWriter objText = new StringWriter();
			// Both indented and unindented output must load, so whitespace between elements must
			// not break Load.
			using (XmlWriter objWriter = XmlWriter.Create(objText, new XmlWriterSettings { Indent = a_bIndented, OmitXmlDeclaration = true }))
			{
				objDocument.Save(objWriter);
			}

			ATSMSMessage objLoaded = new ATSMSMessage();
			// Load gets a reader over the whole document, root element included, and must find the
			// message inside it.
			Assert.True(objLoaded.Load(XmlReader.Create(new StringReader(objText.ToString()))));

			// The ID and DateTime are compared with the saved message's own values, so Load must
			// restore them rather than make new ones.
			Assert.Equal(new object[] { "+447700900123", "XL01,12.5", objMessage.DateTime, objMessage.ID, true, ATSMSMessage.MessageStatus.Read, "checked", "XiLog" },
				new object[] { objLoaded.PhoneNumber, objLoaded.Message, objLoaded.DateTime, objLoaded.ID, objLoaded.IsBinary, objLoaded.Status, objLoaded.Note, objLoaded.LoggerType });
		}
	}

	/// <summary>
	/// Every class in the "SMS service" collection runs apart from all other tests, not in parallel
	/// with them.
	/// </summary>
	[CollectionDefinition("SMS service", DisableParallelization = true)]
	public class SMSServiceCollection
	{
	}

	/// <summary>
	/// The remoting client and the plug-in against the stand-in SMS service (stubs/SMSService) over loopback. They run
	/// alone: a process has one unnamed tcp channel, and the plug-in of any other host would join the service.
	/// </summary>
	[Collection("SMS service")]
	public class SMSServiceTests : IDisposable
	{
		/// <summary>
		/// The service process for this test, started in the constructor and stopped in Dispose.
		/// </summary>
		private readonly Process m_objService;
		/// <summary>
		/// Lines from the service's standard output; the output event adds to it on another thread,
		/// so every access locks it.
		/// </summary>
		private readonly List<string> m_objOutput = new List<string>();
		/// <summary>
		/// A loopback port found free when the test started, and passed to the service on its
		/// command line.
		/// </summary>
		private readonly int m_nPort;
		private readonly TempFolder m_objFolder = new TempFolder("dalleRexSMS", true);

		public SMSServiceTests()
		{
			// Binding to port 0 makes the system pick a free port; the listener is stopped so the
			// service can bind it.
			TcpListener objListener = new TcpListener(IPAddress.Loopback, 0);
			objListener.Start();
			m_nPort = ((IPEndPoint)objListener.LocalEndpoint).Port;
			objListener.Stop();
			// The path is quoted so a base directory with spaces stays a single argument.
			ProcessStartInfo objStart = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SMSService.exe") + "\" " + m_nPort);
			objStart.UseShellExecute = false;
			// Standard input is how the tests send the service its list, pdu and sms commands.
			objStart.RedirectStandardInput = true;
			objStart.RedirectStandardOutput = true;
			m_objService = Process.Start(objStart);
			// A null line arrives when the stream ends; it is stored as an empty string so later
			// string tests do not fail on null.
			m_objService.OutputDataReceived += delegate(object sender, DataReceivedEventArgs e) { lock (m_objOutput) { m_objOutput.Add(e.Data ?? ""); } };
			m_objService.BeginOutputReadLine();
			// The service prints this line once it is listening, so nothing connects before the
			// port is open.
			WaitFor(() => Output().Any(s => s.StartsWith("SMS service on port")));
		}

		public void Dispose()
		{
			// A test may already have killed the service, so Kill is called only while it still
			// runs.
			if (!m_objService.HasExited)
			{
				m_objService.Kill();
			}
			m_objService.WaitForExit(5000);
			m_objFolder.Dispose();
		}

		private string[] Output()
		{
			lock (m_objOutput)
			{
				// Returns a copy, so callers can enumerate while new lines arrive.
				return m_objOutput.ToArray();
			}
		}

		/// <summary>The service's queues ("list"): one line per message, type, status, phone, logger type, time, text.</summary>
		private string[] ListQueues()
		{
			// Lines written before the command are counted and skipped, so an earlier "end of
			// list" cannot end this wait.
			int nStart = Output().Length;
			m_objService.StandardInput.WriteLine("list");
			WaitFor(() => Output().Skip(nStart).Contains("end of list"));
			// Keeps only the tab-separated message lines between the command and its end marker.
			return Output().Skip(nStart).TakeWhile(s => s != "end of list").Where(s => s.StartsWith("Send\t") || s.StartsWith("Received\t")).ToArray();
		}

		[Fact]
		public void ClientSendsReceivesQueriesAndSeesTheServiceGo()
		{
			List<ATSMSMessage> objPushed = new List<ATSMSMessage>();
			bool bDisconnected = false;
			using (SMSClient objClient = new SMSClient("127.0.0.1", m_nPort, "test"))
			{
				// Only pushed messages of type SMSMessage are collected; the lock guards against
				// the remoting thread that raises the event.
				objClient.SMSMessage += delegate(ATSMSMessage.MessageType eType, ATSMSMessage objMessage) { lock (objPushed) { if (eType == ATSMSMessage.MessageType.SMSMessage) objPushed.Add(objMessage); } };
				objClient.Disconnected += delegate { bDisconnected = true; };
				// CreateRemoteObjects is what connects; Connected is checked right after it.
				objClient.CreateRemoteObjects();
				Assert.True(objClient.Connected);

				objClient.SendSMS("44", "Reset logger", "+447700900123", "XiLog");
				// Page 1 of up to 10 sent messages sorted by time; Single fails if the send was
				// not stored exactly once.
				ATSMSMessage objSent = objClient.GetMessagesSync(new PageInfo(ATSMSMessage.MessageType.Send, 1, 10, PageInfo.SortBy.DateTime, false), "").Single();
				Assert.Equal(new object[] { "+447700900123", "Reset logger", ATSMSMessage.MessageStatus.Sent, "XiLog" }, new object[] { objSent.PhoneNumber, objSent.Message, objSent.Status, objSent.LoggerType });

				// The service takes this PDU as a received SMS and pushes it to connected clients,
				// which fills objPushed.
				m_objService.StandardInput.WriteLine("pdu 07917283010010F5040BC87238880900F10000993092516195800AE8329BFD4697D9EC37");
				WaitFor(() => { lock (objPushed) { return objPushed.Count == 1; } });
				Assert.Equal("hellohello", objPushed[0].Message);

				PageInfo objReceived = new PageInfo(ATSMSMessage.MessageType.SMSMessage, 1, 10, PageInfo.SortBy.ID, true);
				// A query with this filter must return no messages and must leave the client
				// connected.
				Assert.Empty(objClient.GetMessagesSync(objReceived, "( or LoggerType = \"\") and Status = \"Received\""));
				Assert.True(objClient.Connected);
				// Marks the pushed message Read on the service; the query after it finds it by
				// that status with the sender's number.
				objClient.UpdateSMSMessageStatus(objPushed, ATSMSMessage.MessageType.SMSMessage, ATSMSMessage.MessageStatus.Read);
				Assert.Equal("+27838890001", objClient.GetMessagesSync(objReceived, "Status = \"Read\"").Single().PhoneNumber);

				// Killing the service must raise Disconnected and clear Connected on the client.
				m_objService.Kill();
				WaitFor(() => bDisconnected);
				Assert.False(objClient.Connected);
			}
		}

		[Fact]
		public void ClientWithoutTheServiceSavesNoProperties()
		{
			// Nothing listens on port 1, so saving modem properties must fail with false rather
			// than throw.
			using (SMSClient objClient = new SMSClient("127.0.0.1", 1, "test"))
			{
				Assert.False(objClient.SaveProperties(new ModemProperties()));
			}
		}

		[Fact]
		public void PlugInInTheProgramSendsForALoggerAndHandsItItsSMS()
		{
			// TempSettings points the program's configuration at a file in the test folder for the
			// host's lifetime.
			using (new TempSettings(Path.Combine(m_objFolder.Folder, "DalleRex.config")))
			{
				using (AppMainForm objHost = new AppMainForm(Path.Combine(m_objFolder.Folder, "Data")))
				{
					SMSMessagesPlugIn objPlugIn = objHost.PlugIns.OfType<SMSMessagesPlugIn>().Single();
					// Asks the SMS messaging service plug-in whether it is connected; the answer
					// comes back in ArgOut.
					PlugCmd objIsConnected = new PlugCmd(this, "SMSMessagingService", "isconnected", null);
					Assert.True(objHost.Execute(objIsConnected));
					// With no SMS settings yet, the plug-in starts unconnected.
					Assert.Equal(false, objIsConnected.ArgOut);
					Thread.Sleep(1000);

					// The logger joins through the "atsmsserviceplugin" broadcast when the settings turn SMS on.
					TestSMSLogger objLogger = new TestSMSLogger();
					// The logger is added after the host starts, so it can only join through the
					// broadcast that ApplyProperties causes.
					objHost.PlugIns.Add(objLogger);
					Valmebex.Utilities.ConfigFile objConfig = new Valmebex.Utilities.ConfigFile();
					objConfig.SetString("InternetSMS", "SMSServiceServer", "127.0.0.1");
					objConfig.SetString("InternetSMS", "SMSServicePort", m_nPort.ToString());
					objConfig.SetString("InternetSMS", "Connection", "GSM");
					objConfig.SetBoolean("InternetSMS", "EnableSMS", true);
					// With EnableSMS on and the server and port set, ApplyProperties makes the
					// plug-in connect to this test's service.
					objHost.ApplyProperties();
					WaitFor(() => objHost.Execute(objIsConnected) && (bool)objIsConnected.ArgOut);
					// applied again, the logger is still one handler of the plug-in
					objHost.ApplyProperties();
					WaitFor(() => objHost.Execute(objIsConnected) && (bool)objIsConnected.ArgOut);
					Thread.Sleep(500);

					// The national number given here is expected in the queue in international
					// form with a plus.
					Assert.True(objLogger.Send("07700 900123", "Reset"));
					// Exactly one queue line must be the sent message, with the logger's SMS type
					// XiLogTest as its logger type.
					Assert.Single(ListQueues(), s => s.StartsWith("Send\tSent\t+447700900123\tXiLogTest\t") && s.EndsWith("\tReset"));

					// Two incoming SMS go out; only the one starting with "XL" passes
					// CanProcessSMSMessage.
					m_objService.StandardInput.WriteLine("sms +447700900999 XL01,123");
					m_objService.StandardInput.WriteLine("sms +447700900888 hello");
					// The accepted message turns Read and takes the logger's type, which shows the
					// logger processed it.
					WaitFor(() => ListQueues().Any(s => s.StartsWith("Received\tRead\t+447700900999\tXiLogTest\t")));
					// The "hello" message must not reach ProcessSMSMessage.
					Assert.Equal(new string[] { "+447700900999 XL01,123" }, objLogger.Processed.ToArray());

					// Form ID 0 of the plug-in is the SMS messages window.
					SMSMessagesFrm objForm = Assert.IsType<SMSMessagesFrm>(objHost.CreatePlugInForm(objPlugIn, 0, null));
					Pump(1000);
					// Term disconnects the plug-in, so isconnected must report false afterwards.
					objPlugIn.Term();
					Assert.True(objHost.Execute(objIsConnected));
					Assert.Equal(false, objIsConnected.ArgOut);
					// No call of the service may be left waiting for the window when the form goes.
					Pump(500);
					objForm.Close();
					Pump(200);
				}
			}
		}

		[Fact]
		public void DueGapFillsOfXiLogSitesSendTheirReRequestsToTheirOwnNumbersThroughTheServiceAndRecordThem()
		{
			using (TempSettings objSettings = new TempSettings(Path.Combine(m_objFolder.Folder, "DalleRex.config")))
			{
				// two XiLog sites with their own numbers and a site of a family that fills no gaps, all with gaps and due together; Tower's
				// one-minute schedule from midnight runs once at start, not once for each minute since then
				string sData = Path.Combine(m_objFolder.Folder, "Data"), sSettings = "";
				// Every site starts two days ago, except Tower, which starts three days ago.
				DateTime dtStart = DateTime.Today.AddDays(-2);
				DataBase objDataBase = new DataBase(sData);
				foreach (string sSite in new[] { "Reservoir", "Tower", "Pump" })
				{
					// Pump's PrimeLog family fills no gaps; each site logs every 15 minutes.
					GapFillTests.MakeSite(objDataBase, sSite, sSite == "Pump" ? "PrimeLog" : XiLogConfig.XILOG_LOGGER_FAMILY, TimeSpan.FromMinutes(15), sSite == "Tower" ? dtStart.AddDays(-1) : dtStart);
					// Tower is scheduled every minute from today's midnight, the others daily from
					// dtStart; all cover three days.
					sSettings += "<Setting Object=\"" + sSite + "\" ObjectType=\"Site\" Frequency=\"" + (sSite == "Tower" ? "00:01:00" : "1.00:00:00") + "\" StartingTime=\""
						+ (sSite == "Tower" ? DateTime.Today : dtStart).ToString("s") + "\" Scope=\"3.00:00:00\" ParentSettings=\"False\"/>";
				}
				// XiLog sites keep their phone numbers in XiLogConfig properties, while Pump's is
				// set on the site object itself.
				XiLogConfig.Save(new XiLogProperties("XiLog 4") { Name = "Reservoir", PhoneNumber = "07700900123" }, objDataBase);
				XiLogConfig.Save(new XiLogProperties("XiLog 4") { Name = "Tower", PhoneNumber = "07700900456" }, objDataBase);
				PWObject objPump = objDataBase.FindSite("Pump");
				objPump.PhoneNumber = "+447700900789";
				objDataBase.SavePWObject(objPump);
				// The file turns SMS on against this test's service and holds the AutoGap
				// schedules before the host reads it.
				File.WriteAllText(objSettings.File, "<Configuration><InternetSMS><EnableSMS>True</EnableSMS><Connection>GSM</Connection><SMSServiceServer>127.0.0.1</SMSServiceServer><SMSServicePort>"
					+ m_nPort + "</SMSServicePort></InternetSMS><AutoGap>" + sSettings + "</AutoGap></Configuration>");
				// The XiLog plug-in's static m_Database is cleared before the host is built.
				XiLogLoggerPlugIn.m_Database = null;

				using (AppMainForm objHost = new AppMainForm(sData))
				{
					objHost.Show();
					// the pressure re-requests of board 1 for the gap days in the scope, each site's to its own number, through the XiLog plug-in's SMS logger
					string[] sSent = null;
					// Five re-requests in all: two for Reservoir and three for Tower, whose site
					// starts a day earlier.
					WaitFor(() => (sSent = ListQueues()).Length == 5);
					// Picks the text field, the last tab-separated one, of the sent lines to one
					// number with the XiLog logger type.
					Func<string, IEnumerable<string>> objSentTo = sPhone => sSent.Where(s => s.StartsWith("Send\tSent\t" + sPhone + "\tXiLog\t")).Select(s => s.Substring(s.LastIndexOf('\t') + 1));
					// Reservoir, starting at dtStart, asks for dtStart and the next day; with
					// today as day 0, those are days -2 and -1.
					Assert.Equal(new[] { dtStart, dtStart.AddDays(1) }.Select(d => "#RDRP1=" + d.ToString("dd/MM/yy", CultureInfo.InvariantCulture)), objSentTo("+447700900123"));
					// Tower, starting a day earlier, asks for days -3, -2 and -1. Each site's
					// requests go to its own number in international form.
					Assert.Equal(new[] { dtStart.AddDays(-1), dtStart, dtStart.AddDays(1) }.Select(d => "#RDRP1=" + d.ToString("dd/MM/yy", CultureInfo.InvariantCulture)), objSentTo("+447700900456"));
					GapFillCore objCore = objHost.PlugIns.OfType<GapFillExe>().Single().Core;
					WaitFor(() => objCore.AssignConfigData(objHost.DataBase.FindSite("Tower")).GapStatistics.ContainsKey(DateTime.Today) && objCore.AssignConfigData(objHost.DataBase.FindSite("Reservoir")).GapStatistics.ContainsKey(DateTime.Today));
					// Today's gap statistics count the same gap days that were asked for: 2 for
					// Reservoir and 3 for Tower.
					Assert.Equal(2, objCore.AssignConfigData(objHost.DataBase.FindSite("Reservoir")).GapStatistics[DateTime.Today]);
					Assert.Equal(3, objCore.AssignConfigData(objHost.DataBase.FindSite("Tower")).GapStatistics[DateTime.Today]);
					// Pump, with a family that fills no gaps, gets no statistics at all.
					Assert.Empty(objCore.AssignConfigData(objHost.DataBase.FindSite("Pump")).GapStatistics);

					// the logger's report for the first day becomes readings of the site
					m_objService.StandardInput.WriteLine("sms +447700900123 !R101=" + dtStart.ToString("dd/MM/yy", CultureInfo.InvariantCulture) + " 00:00,Pressure,Metres,1.5,Metres,30.5,29.5,31.5");
					// Finds the site's pressure logging function, which exists only once the
					// report has been stored.
					Func<LoggingFunction> objReport = () => objHost.DataBase.FindSite("Reservoir").Children.ToArray().Where(c => c.IsLoggingFunction()).Select(c => objHost.DataBase.GetLoggingFunction(c, true))
						.FirstOrDefault(f => f.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Pressure);
					WaitFor(() => objReport() != null);
					double dReading;
					// The reading containing 00:15 of the first day must be 30.5.
					Assert.True(objReport().GetReadingContaining(dtStart.AddMinutes(15), out dReading));
					Assert.Equal(30.5, dReading);
					// Storing the report must not trigger more re-requests; the count of sent
					// lines stays at five.
					Assert.Equal(5, ListQueues().Count(s => s.StartsWith("Send\t")));
					objHost.Close();
				}
				// After the host closes, the first AutoGap setting (Reservoir's) is read back from
				// the saved configuration.
				XmlElement objSetting = (XmlElement)new Valmebex.Utilities.ConfigFile().GetXMLElement("AutoGap").FirstChild;
				// Reservoir's daily schedule, which started two days ago, has moved on to today's
				// midnight.
				Assert.Equal(DateTime.Today.ToString("s"), objSetting.GetAttribute("StartingTime"));
			}
		}

		/// <summary>A logger plug-in that sends and reads SMS through the SMS service plug-in, as the XiLog plug-in does.</summary>
		private class TestSMSLogger : IPlugBI, IATSMSClient
		{
			/// <summary>
			/// The texts handed to ProcessSMSMessage, each prefixed with the sender's number; the
			/// lock guards against the service plug-in's thread.
			/// </summary>
			public readonly List<string> Processed = new List<string>();
			public event EventHandler<SendMessageEventArgs> SendMessage;

			public bool Send(string a_sPhone, string a_sText)
			{
				// One message to one number, typed with GetSMSType so the service records it as
				// XiLogTest.
				SendMessageEventArgs objArgs = new SendMessageEventArgs(GetSMSType(), new SendMessageEventArgs.MessageDetail[] { new SendMessageEventArgs.MessageDetail(a_sPhone, a_sText) });
				SendMessage(this, objArgs);
				// Success is whatever the subscribed SMS service plug-in set while handling the
				// event.
				return objArgs.Success;
			}

			public string GetSMSType() { return "XiLogTest"; }
			/// <summary>
			/// Only texts starting with "XL" are claimed by this logger.
			/// </summary>
			public bool CanProcessSMSMessage(string a_sMessage) { return a_sMessage.StartsWith("XL"); }
			public bool ProcessSMSMessage(string a_sID, string a_sPhone, byte[] a_byData, DateTime a_dtReceived)
			{
				lock (Processed)
				{
					// The data bytes are read as ASCII text.
					Processed.Add(a_sPhone + " " + Encoding.ASCII.GetString(a_byData));
				}
				return true;
			}

			public bool Exec(PlugCmd a_objCmd)
			{
				// Only the "atsmsserviceplugin" broadcast is answered; every other command returns
				// false.
				if (a_objCmd.Cmd != "atsmsserviceplugin")
				{
					return false;
				}
				// Returning itself in ArgOut is how the SMS service plug-in finds this logger as a
				// client.
				a_objCmd.ArgOut = this;
				return true;
			}

			public string PlugID { get { return "TestSMSLogger"; } }
			public string Name { get { return PlugID; } }
			public string Version { get { return "1"; } }
			public IHostBI Host { get; set; }
			public bool Support(string a_sAction) { return false; }
			public void Init() { }
			public void Term() { }
			public IPlugInForm CreateForm(int a_iFormID, object a_objData) { return null; }
			public void ApplyProperties(object sender, PlugInPropertiesEventArgs e) { }
			public PWStatusBarPanel[] StatusBarPanels { get { return null; } }
			public PWToolBar[] ToolBars { get { return null; } }
			public PWMenuItem[] MenuItems { get { return null; } }
			public PWContextMenuItem[] ContextMenuItems(string a_sLoggerFamily, PWObject a_objPWObject) { return null; }
			public PWTabPage[] PropertyPages { get { return null; } }
		}
	}
}
