using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using Valmebex.Utilities;

namespace DalleRex.GapFill
{
	/// <summary>
	///  The plug-in that fills gaps automatically: it keeps the AutoGap settings in the settings file, runs the
	///  GapFillCore on their schedule and hands its fill requests to the logger plug-ins ("fillgaps").
	/// </summary>
	public class GapFillExe : IPlugBI
	{
		#region Fields

		private const string SETTINGS_SECTION = "AutoGap";

		private const string SETTING_ELEMENT_NAME = "Setting";

		// How long a request waits for the SMS service plug-in's link (it connects on its own thread at start-up).
		private static readonly TimeSpan SMS_LINK_WAIT = TimeSpan.FromSeconds(30);

		private IHostBI m_objHost;

		private GapFillCore m_GapFillCore;

		// One timer per scheduled setting; its run sets it again for the next run when the sending has completed.
		private List<Timer> m_Timers = new List<Timer>();

		// The fill requests of the timers are handed on one at a time: the XiLog plug-in points its one SMS logger at
		// the site's phone number while it sends.
		private object m_FillGapsLock = new object();

		#endregion

		#region Properties

		public GapFillCore Core
		{
			get { return m_GapFillCore; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		///  Asks the logger plug-ins which families allow gap filling, reads the AutoGap settings and starts a timer for
		///  each setting with a schedule (its own or its parent's). The timer runs the fill request when it is due and
		///  is set again when the sending has completed: a daily setting for its next time of day, a setting under a
		///  day for one Frequency later (its StartingTime records the last run, not the runs still due).
		/// </summary>
		public void StartFillGaps()
		{
			ArrayList objReplies;
			List<string> objFamilies = new List<string>();

			StopTimers();
			m_objHost.ExecuteReturn(new PlugCmd(this, "", "gapfillallowed", null), out objReplies);
			foreach (PlugCmd objReply in objReplies)
			{
				if (objReply.ArgOut is string)
					objFamilies.Add((string)objReply.ArgOut);
			}
			m_GapFillCore.AllowedLoggerFamilies.Clear();
			m_GapFillCore.UpdateLoggerList(objFamilies);

			m_GapFillCore.SettingsList = LoadSettings();
			foreach (AutoGapSettings aGapSetting in m_GapFillCore.SettingsList)
			{
				if (!m_GapFillCore.GetParentSettings(aGapSetting) || aGapSetting.Frequency <= TimeSpan.Zero)
					continue;

				GapFillCallback objCallback = new GapFillCallback(aGapSetting, new ManualResetEvent(false));
				Timer objTimer = null;
				objTimer = new Timer(delegate(object a_objState)
				{
					m_GapFillCore.FillGapsRequest(a_objState);
					lock (m_Timers)
					{
						if (m_Timers.Contains(objTimer))
							objTimer.Change(aGapSetting.IsHoursFrequency ? aGapSetting.Frequency : GetDueTime(aGapSetting), Timeout.InfiniteTimeSpan);
					}
				}, objCallback, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
				lock (m_Timers)
				{
					m_Timers.Add(objTimer);
					objTimer.Change(GetDueTime(aGapSetting), Timeout.InfiniteTimeSpan);
				}
			}
		}

		/// <summary>
		///  Stops the timers and saves the settings (with the times of their last runs).
		/// </summary>
		public void StopFillGaps()
		{
			StopTimers();
			SaveSettings();
		}

		/// <summary>
		///  The time the setting is next due: one Frequency after its StartingTime (the last run); MaxValue when it has
		///  no schedule.
		/// </summary>
		public static DateTime GetNextRun(AutoGapSettings a_AutoGapSetting)
		{
			if (a_AutoGapSetting.Frequency <= TimeSpan.Zero)
				return DateTime.MaxValue;
			return a_AutoGapSetting.StartingTime + a_AutoGapSetting.Frequency;
		}

		#endregion

		#region Private Methods

		private static TimeSpan GetDueTime(AutoGapSettings a_AutoGapSetting)
		{
			TimeSpan tsDue = GetNextRun(a_AutoGapSetting) - DateTime.Now;
			return tsDue < TimeSpan.Zero ? TimeSpan.Zero : tsDue;
		}

		private void StopTimers()
		{
			lock (m_Timers)
			{
				m_Timers.ForEach(p => p.Dispose());
				m_Timers.Clear();
			}
		}

		/// <summary>
		///  Hands the request to the logger plug-ins when the site's family allows gap filling; the plug-in that sends
		///  the messages fills in messagesSent. With SMS over GSM on, it first waits (a while at most) for the SMS
		///  service plug-in to be connected, so that a request due at start-up is not sent before the link is up.
		/// </summary>
		private void SendGapRequest(object sender, GapsEventArgs e)
		{
			if (e.sitePWObject != null && m_GapFillCore.AllowedLoggerFamilies.Contains(e.sitePWObject.LoggerFamily))
			{
				SMSProperties objSMS = new SMSProperties();
				PlugCmd objIsConnected = new PlugCmd(this, "SMSMessagingService", "isconnected", null);
				DateTime dtGiveUp = DateTime.Now + SMS_LINK_WAIT;
				while (objSMS.EnableSMS && objSMS.GSM && DateTime.Now < dtGiveUp && m_objHost.Execute(objIsConnected) && !true.Equals(objIsConnected.ArgOut))
					Thread.Sleep(100);
				ArrayList objArgs = new ArrayList();
				objArgs.Add(e);
				lock (m_FillGapsLock)
				{
					m_objHost.Execute(new PlugCmd(this, "", "fillgaps", objArgs));
				}
			}
		}

		/// <summary>
		///  The settings of the settings file whose Site or Logging Function is still in the database.
		/// </summary>
		private List<AutoGapSettings> LoadSettings()
		{
			List<AutoGapSettings> objSettingsList = new List<AutoGapSettings>();
			XmlElement objSection = new ConfigFile().GetXMLElement(SETTINGS_SECTION);
			if (objSection == null)
				return objSettingsList;

			foreach (XmlElement xeSetting in objSection.GetElementsByTagName(SETTING_ELEMENT_NAME))
			{
				string strObject = xeSetting.GetAttribute("Object");
				ObjectType eType = (ObjectType)Enum.Parse(typeof(ObjectType), xeSetting.GetAttribute("ObjectType"));
				PWObject pwObject = m_GapFillCore.LocalDatabase.RootPWObject.RecurseObjects(delegate(PWObject a_pwNode, object a_objData)
				{
					return a_pwNode.DataObjectType == eType && string.Equals(a_pwNode.FullName, strObject, StringComparison.OrdinalIgnoreCase) ? a_pwNode : null;
				}, null);
				if (pwObject == null)
					continue;

				AutoGapSettings aGapSetting = new AutoGapSettings(TimeSpan.Parse(xeSetting.GetAttribute("Frequency"), CultureInfo.InvariantCulture),
																  DateTime.Parse(xeSetting.GetAttribute("StartingTime"), CultureInfo.InvariantCulture),
																  TimeSpan.Parse(xeSetting.GetAttribute("Scope"), CultureInfo.InvariantCulture),
																  pwObject,
																  bool.Parse(xeSetting.GetAttribute("ParentSettings")));
				if (xeSetting.GetAttribute("Selected").Length > 0)
					aGapSetting.Selected = bool.Parse(xeSetting.GetAttribute("Selected"));
				objSettingsList.Add(aGapSetting);
			}
			return objSettingsList;
		}

		private void SaveSettings()
		{
			ConfigFile objConfigFile = new ConfigFile();
			XmlElement objSection = objConfigFile.GetXMLElement(SETTINGS_SECTION) ?? objConfigFile.CreateElement(SETTINGS_SECTION);
			objSection.RemoveAll();
			foreach (AutoGapSettings aGapSetting in m_GapFillCore.SettingsList)
			{
				XmlElement xeSetting = (XmlElement)objSection.AppendChild(objSection.OwnerDocument.CreateElement(SETTING_ELEMENT_NAME));
				xeSetting.SetAttribute("Object", aGapSetting.PwSettingsObject.FullName);
				xeSetting.SetAttribute("ObjectType", aGapSetting.PwSettingsObject.DataObjectType.ToString());
				xeSetting.SetAttribute("Frequency", aGapSetting.Frequency.ToString("c", CultureInfo.InvariantCulture));
				xeSetting.SetAttribute("StartingTime", aGapSetting.StartingTime.ToString("s", CultureInfo.InvariantCulture));
				xeSetting.SetAttribute("Scope", aGapSetting.Scope.ToString("c", CultureInfo.InvariantCulture));
				xeSetting.SetAttribute("ParentSettings", aGapSetting.ParentSettings.ToString());
				xeSetting.SetAttribute("Selected", aGapSetting.Selected.HasValue ? aGapSetting.Selected.Value.ToString() : "");
			}
			objConfigFile.Save();
		}

		#endregion

		#region IPlugBI

		public string PlugID
		{
			get { return "GapFill"; }
		}

		public string Name
		{
			get { return "Gap Fill"; }
		}

		public string Version
		{
			get { return "1.0"; }
		}

		public IHostBI Host
		{
			get { return m_objHost; }
			set { m_objHost = value; }
		}

		/// <summary>
		///  Starts the schedule once every plug-in is running ("postinitall"), so that the logger plug-ins can answer.
		/// </summary>
		public bool Exec(PlugCmd a_objPlugCommand)
		{
			if (a_objPlugCommand.Cmd == "postinitall")
			{
				StartFillGaps();
				return true;
			}
			return false;
		}

		public bool Support(string a_sAction)
		{
			return false;
		}

		public void Init()
		{
			m_GapFillCore = new GapFillCore(m_objHost.GetAppInfo().Database as DataBase);
			m_GapFillCore.SendGapRequest += new GapsEventHandler(SendGapRequest);
		}

		public void Term()
		{
			StopFillGaps();
		}

		public IPlugInForm CreateForm(int a_iPlugInFormID, object a_objData)
		{
			return null;
		}

		/// <summary>
		///  Gap filling has no settings pages of its own.
		/// </summary>
		public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{
		}

		public PWStatusBarPanel[] StatusBarPanels
		{
			get { return null; }
		}

		public PWToolBar[] ToolBars
		{
			get { return null; }
		}

		public PWMenuItem[] MenuItems
		{
			get { return null; }
		}

		public PWContextMenuItem[] ContextMenuItems(string a_sLoggerFamily, PWObject a_objPWObject)
		{
			return null;
		}

		public PWTabPage[] PropertyPages
		{
			get { return null; }
		}

		#endregion
	}
}
