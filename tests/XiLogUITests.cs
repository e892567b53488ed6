using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using DalleRex.Logger.XiLog.DB;
using DalleRex.Logger.XiLog.UI;
using DalleRex.Logger.XiLog.UI.Status;
using DalleRex.PlugIn;
using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;
using Valmebex.Utilities;
using Xunit;
using static DalleRex.Tests.TestSupport;
using ConnectionMode = DalleRex.Logger.XiLog.UI.XiLogLoggerPlugIn.ConnectionMode;

namespace DalleRex.Tests
{
	/// <summary>
	/// The XiLog plug-in (022) in the program: its program and status forms against the simulated XiLog
	/// (stubs/DeviceSimulator/XiLog.cs, in this process, on a socat pty pair; the PC end is COM52), and its SMS
	/// listener fed the SMS that the SMS service would hand to the listener's logger.
	/// </summary>
	public class XiLogUITests : IDisposable
	{
		private const int cfPort = 52;
		private readonly TempFolder m_objFolder = new TempFolder("xilogui-", true);
		private readonly TempSettings m_objSettings;
		private readonly DeviceLine m_objLine;
		private readonly DeviceSimulator.XiLog m_objSim = new DeviceSimulator.XiLog();
		private readonly AppMainForm m_objHost;
		private readonly XiLogLoggerPlugIn m_objPlugIn;

		public XiLogUITests()
		{
			m_objSettings = new TempSettings(Path.Combine(m_objFolder.Folder, "settings.xml"), "<Configuration><XiLog><Port>" + cfPort + "</Port><SendDelay>0</SendDelay><ReceiveDelay>0</ReceiveDelay><Timeout>2</Timeout></XiLog>"
				+ "<InternetSMS><EnableSMS>True</EnableSMS><Connection>Internet</Connection></InternetSMS></Configuration>");
			m_objSim.Init();
			m_objLine = new DeviceLine(m_objFolder.Folder, cfPort, m_objSim.Serve);

			// the plug-in keeps the database it was first given: each test's program starts it afresh
			XiLogLoggerPlugIn.m_Database = null;
			m_objHost = new AppMainForm(Path.Combine(m_objFolder.Folder, "data"));
			m_objPlugIn = m_objHost.PlugIns.OfType<XiLogLoggerPlugIn>().Single();
			m_objHost.Show();
		}

		public void Dispose()
		{
			m_objHost.Close();
			m_objHost.Dispose();
			m_objLine.Dispose();
			m_objSettings.Dispose();
			m_objFolder.Dispose();
		}

		/// <summary>
		/// Runs an upload of a form; its progress window closes itself when the upload ends, and is closed after
		/// 30 s should it not.
		/// </summary>
		private static void UploadClosingProgress(Func<bool> a_objUpload)
		{
			using (System.Windows.Forms.Timer objWatchdog = new System.Windows.Forms.Timer { Interval = 30000 })
			{
				objWatchdog.Tick += delegate
				{
					foreach (ProgressForm objProgress in Application.OpenForms.OfType<ProgressForm>().ToArray()) objProgress.Close();
				};
				objWatchdog.Start();
				Assert.True(a_objUpload());
			}
		}

		private static T Find<T>(Control a_objParent, string a_sName = null) where T : Control
		{
			foreach (Control objChild in a_objParent.Controls)
			{
				if (objChild is T && (a_sName == null || objChild.Name == a_sName)) return (T)objChild;
				T objFound = Find<T>(objChild, a_sName);
				if (objFound != null) return objFound;
			}
			return null;
		}

		[Fact]
		public void ProgramLocal_ReadsTheLoggerAndWritesAndSavesAChangedSetting()
		{
			// the logger's site is known: its phone number (which the logger does not keep) comes from the database
			XiLogProperties objSite = new XiLogProperties("XiLog 4");
			objSite.Name = "XILOG SITE";
			objSite.PhoneNumber = "07700900123";
			XiLogConfig.Save(objSite, XiLogLoggerPlugIn.Database);
			XiLogLoggerSiteProgram objForm = new XiLogLoggerSiteProgram(m_objPlugIn, ConnectionMode.Local, XiLogLoggerPlugIn.CreateLogger(ConnectionMode.Local), new XiLogProperties("XiLog 4"));
			Assert.Same(objForm, m_objHost.CreatePlugInForm(m_objPlugIn, 0, objForm));

			UploadClosingProgress(objForm.Upload);
			// the pages are rebuilt from what was read once the form's timer sees the upload done
			PropertiesControl objPages = Find<PropertiesControl>(objForm);
			WaitFor(() => objPages.GetCategoryNode("XILOG SITE (XiLog 4)") != null, "the pages", 10000);
			Assert.Equal("07700900001", objForm.Properties.HostNumber1);
			Assert.Equal("07700900123", objForm.Properties.PhoneNumber);
			Assert.Equal(4, objForm.Properties.Channels.Count);

			// edits on the pages go to the properties, and the changed ones only are written to the logger
			objPages.SelectedPage = (UserControl)objPages.GetPageNode(XiLogRes.GetResourceString("srGeneral"));
			Find<TextBox>(objPages.SelectedPage, "srName").Text = "RESERVOIR 7";
			objPages.SelectedPage = (UserControl)objPages.GetPageNode(XiLogRes.GetResourceString("srAlarms"));
			Find<NumericUpDown>(objPages.SelectedPage, "srAlarmStandbyMinutes").Value = 120;
			Assert.Equal(2, objForm.Properties.TotalDirty);
			m_objSim.Settings["NOTES"] = "left alone";
			Assert.True(objForm.Properties.DownloadChanges(objForm.Logger));
			Assert.True(objForm.Properties.DownloadPassed);
			Assert.Equal(new[] { "RESERVOIR 7", "120", "left alone" }, new[] { m_objSim.Settings["NAME"], m_objSim.Settings["SDAA"], m_objSim.Settings["NOTES"] });

			XiLogConfig.Save(objForm.Properties, XiLogLoggerPlugIn.Database);
			m_objHost.RefreshTree();
			Assert.Contains("RESERVOIR 7", m_objHost.Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
		}

		[Fact]
		public void ProgramLocal_DownloadAll_WithNothingEdited_SendsTheWholeConfiguration()
		{
			XiLogProperties objSite = new XiLogProperties("XiLog 4");
			objSite.Name = "XILOG SITE";
			objSite.PhoneNumber = "07700900123";
			XiLogConfig.Save(objSite, XiLogLoggerPlugIn.Database);
			XiLogLoggerSiteProgram objForm = new XiLogLoggerSiteProgram(m_objPlugIn, ConnectionMode.Local, XiLogLoggerPlugIn.CreateLogger(ConnectionMode.Local), new XiLogProperties("XiLog 4"));
			m_objHost.CreatePlugInForm(m_objPlugIn, 0, objForm);
			UploadClosingProgress(objForm.Upload);
			PropertiesControl objPages = Find<PropertiesControl>(objForm);
			WaitFor(() => objPages.GetCategoryNode("XILOG SITE (XiLog 4)") != null, "the pages", 10000);
			Assert.False(objForm.Properties.IsDirty);
			// the logger's name changed since it was read; Download All puts the whole configuration back
			m_objSim.Settings["NAME"] = "CHANGED";

			// the message boxes on the way (saved, or no changes) are answered by closing them
			using (System.Windows.Forms.Timer objCloser = new System.Windows.Forms.Timer { Interval = 500 })
			{
				objCloser.Tick += delegate
				{
					foreach (Form objBox in Application.OpenForms.Cast<Form>().Where(f => !(f is AppMainForm || f is XiLogLoggerSiteProgram || f is ProgressForm)).ToArray()) objBox.Close();
				};
				objCloser.Start();
				Find<Button>(objForm, "m_btnDownloadAll").PerformClick();
			}
			Assert.Equal("XILOG SITE", m_objSim.Settings["NAME"]);
		}

		[Fact]
		public void StatusLocal_OfASite_ReadsTheLoggerKeepsTheSiteAndRunsItsPages()
		{
			// the logger's site as Program > New saved it, with the logger's host number; its Status > Local starts from it
			XiLogProperties objSite = new XiLogProperties("XiLog 4");
			objSite.Name = "XILOG SITE";
			objSite.HostNumber1 = "07700900001";
			XiLogConfig.Save(objSite, XiLogLoggerPlugIn.Database);
			XiLogProperties objProps = new XiLogProperties();
			Assert.True(XiLogConfig.Load(objProps, XiLogLoggerPlugIn.Database, m_objHost.DataBase.FindSite("XILOG SITE")));
			XiLogLoggerSiteStatus objForm = new XiLogLoggerSiteStatus(m_objPlugIn, ConnectionMode.Local, XiLogLoggerPlugIn.CreateLogger(ConnectionMode.Local), objProps, false);
			m_objHost.CreatePlugInForm(m_objPlugIn, 0, objForm);
			UploadClosingProgress(objForm.Upload);
			// the site is found and kept: no second site named after the host number
			m_objHost.RefreshTree();
			Assert.Equal(new[] { "XILOG SITE" }, m_objHost.Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.Equal(18, objForm.SignalStrength);

			// current values: the present flow and pressure and the flow totals of both boards, in their window
			PropertiesControl objPages = Find<PropertiesControl>(objForm);
			CurrentValues objValues = (CurrentValues)objPages.GetPageNode(XiLogRes.GetResourceString("srCurrentValues"));
			Find<CheckBox>(objValues, "m_cbCurrentValues").Checked = true;
			Find<CheckBox>(objValues, "m_cbTotalFlow").Checked = true;
			objValues.Run();
			objValues.ShowResult();
			BoardProperties objBoard = (BoardProperties)objForm.Properties.Boards[1];
			double dFlow = DeviceSimulator.XiLog.FlowAt(2, m_objSim.Now);
			Assert.InRange(objBoard.Flow, dFlow - 0.1, dFlow + 0.1);
			Assert.InRange(objBoard.FlowTotal, 2000, m_objSim.FlowTotal(m_objSim.Boards[2]));
			ChannelLoggerInfo objInfo = Application.OpenForms.OfType<CurrentValuesFrm>().Single().Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<ChannelLoggerInfo>().ElementAt(1);
			Assert.Equal(objBoard.Flow.ToString("F2"), Find<Label>(objInfo, "m_lblFlowValue").Text);
			Assert.True(Find<Label>(objInfo, "m_lblFlowTotalValue").Visible);

			// commissioning is set on the logger
			Commissioning objCommissioning = Find<Commissioning>(objForm);
			Find<RadioButton>(objCommissioning, "m_cbOn").Checked = true;
			objCommissioning.Run();
			Assert.Equal("1", m_objSim.Settings["CM"]);

			// the transducers are zeroed at the present pressure
			PressureAutoCal objAutoCal = (PressureAutoCal)objPages.GetPageNode(XiLogRes.GetResourceString("srPressureAutoCal"));
			objAutoCal.Run();
			Assert.Equal(2, Find<ListBox>(objAutoCal).Items.Count);
			Assert.Equal(float.Parse(m_objSim.Boards[1].Analogue.Config[5], System.Globalization.CultureInfo.InvariantCulture), objForm.Properties.AnalogueChannels[0].ZeroOffset, 3);
		}

		[Theory]
		[InlineData("+447700900123", "Reservoir 2")]
		[InlineData("+447700900999", "07700900999")]
		public void ReportSMS_BecomesReadingsOfTheSiteOfItsNumber_OrOfANewSiteNamedAfterIt(string a_sFrom, string a_sSite)
		{
			XiLogProperties objSite = new XiLogProperties("XiLog 4");
			objSite.Name = "Reservoir 2";
			objSite.PhoneNumber = "07700900123";
			XiLogConfig.Save(objSite, XiLogLoggerPlugIn.Database);
			PlugCmd objCmd = new PlugCmd(m_objHost, "XiLog", "atsmsserviceplugin", null);
			Assert.True(m_objHost.Execute(objCmd));
			XiLogLogger objLogger = (XiLogLogger)objCmd.ArgOut;

			Assert.True(objLogger.ProcessSMSMessage(a_sFrom, "!R101=05/03/24 14:00,Flow,LitresPerSec,123.5,M3,1.5,-9999.5,2.5", DateTime.Now));

			DataBase objDataBase = XiLogLoggerPlugIn.Database;
			Func<LoggingFunction> objFlow = () => objDataBase.FindSite(a_sSite)?.Children.Where(c => c.IsLoggingFunction()).Select(c => objDataBase.GetLoggingFunction(c, true))
				.FirstOrDefault(f => f.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Pressure);
			WaitFor(() => objFlow() != null, "the readings", 10000);
			double dReading;
			Assert.True(objFlow().GetReadingContaining(new DateTime(2024, 3, 5, 14, 15, 0), out dReading));
			Assert.Equal(1.5, dReading);
			Assert.Equal(a_sFrom == "+447700900123" ? 1 : 2, objDataBase.Manager.LookUpFamilySites("XiLog").Count);
		}

		[Fact]
		public void AlarmSMS_BecomesAnEventOfTheSite()
		{
			XiLogProperties objSite = new XiLogProperties("XiLog 4");
			objSite.Name = "Reservoir 2";
			objSite.PhoneNumber = "07700900123";
			XiLogConfig.Save(objSite, XiLogLoggerPlugIn.Database);
			PlugCmd objCmd = new PlugCmd(m_objHost, "XiLog", "atsmsserviceplugin", null);
			m_objHost.Execute(objCmd);

			// the layout of AlarmData's examples: one space after the name, the message's own year, a PM time
			Assert.True(((XiLogLogger)objCmd.ArgOut).ProcessSMSMessage("+447700900123", "!ALARM:\"Reservoir 2\" 05/03/2024 9:00:00PM High Pressure Alarm", DateTime.Now));

			DataBase objDataBase = XiLogLoggerPlugIn.Database;
			Func<PWObject> objEvents = () => objDataBase.FindObject("GSM Events", ObjectType.EventData, objDataBase.FindSite("Reservoir 2"), true);
			WaitFor(() => objEvents() != null, "the event", 10000);
			SystemEventEntry objEntry = (SystemEventEntry)objDataBase.GetEventData(objEvents()).Events.Cast<object>().Single();
			Assert.Equal(new DateTime(2024, 3, 5, 21, 0, 0), objEntry.EventTime);
			Assert.Equal("Alarm: High Pressure Alarm ", objEntry.Text);
		}
	}
}
