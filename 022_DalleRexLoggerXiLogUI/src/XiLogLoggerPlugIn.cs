/*
 * Connects the XiLog logger family to the host application. The host calls the plug-in through
 * IPlugBI: it sets Host, calls Init, reads menus, context menus and property pages, and sends
 * named commands to Exec. A remote database server can also call back through
 * IRemoteDatabaseClient. Menu and context handlers gather a site, phone number or logger type,
 * then build a program, status or modem-power form. Each form gets its own XiLogLogger from
 * CreateLogger, and the host is asked to show it before any upload or page load. The host,
 * settings, database, SMS listener and remote server are held in static fields, so the static
 * helpers (CreateLogger, SendSMS, the logging calls) work only after the host and Init have run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.Logger.XiLog.DB;
using DalleRex.Logger.XiLog.UI.Interfaces;
using DalleRex.Logger.XiLog.UI.Program;
using DalleRex.PlugIn;
using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;
using Valmebex.Utilities;

namespace DalleRex.Logger.XiLog.UI
{
	/// <summary>
	/// Plug-in entry point for the XiLog family; also registers itself as a remote database client
	/// when the host passes a server through the "remotedatabase" command.
	/// </summary>
	public class XiLogLoggerPlugIn : DalleRex.PlugIn.IPlugBI, IRemoteDatabaseClient
	{
		/// <summary>
		/// Shared SMS listener, created once by CreateSMSListener; only its Logger is replaced when
		/// SMS settings change; Term sets it back to null.
		/// </summary>
		private static SMSListener m_SMSListener = null;

		/// <summary>
		/// Settings object shared by CreateLogger, the property page and ApplyProperties;
		/// CreateLogger reloads it each time so a new logger uses the latest saved port.
		/// </summary>
		private static XiLogSettings m_objSettings = new XiLogSettings();

		/// <summary>
		/// Set only by the "remotedatabase" command; SendSMS forwards through it.
		/// </summary>
		private static IRemoteDatabaseServer m_RemoteDatabase = null;

		/// <summary>
		/// Defaults to true.
		/// </summary>
		bool m_blnProcessRemoteSMS = true;
		public bool ProcessRemoteSMS
		{
			get{return m_blnProcessRemoteSMS;}
			set {m_blnProcessRemoteSMS = value;}
		}

		/// <summary>
		/// Created lazily by PropertyPages; ApplyProperties saves it only if the settings dialog
		/// has built it.
		/// </summary>
		private XiLogFileProperties m_FileProperties;
		/// <summary>
		/// Most recent program form; ApplyProperties updates its logger port when settings change.
		/// </summary>
		private XiLogLoggerSiteProgram m_SiteProgramFrm;
		private ConnectionMode m_currentConnectionMode;

		/// <summary>
		/// The server registered through Exec("remotedatabase"), or null before that.
		/// </summary>
		public static IRemoteDatabaseServer RemoteDatabase
		{
			get {return m_RemoteDatabase;}
		}

		/// <summary>
		/// Menu items kept statically so that opening a program form can disable the status menu,
		/// and opening a status form can disable the programming menu; both are reassigned each
		/// time MenuItems is read.
		/// </summary>
		public  static PWMenuItem	m_mnuStatus = null;
		public  static PWMenuItem   m_mnuSiteProgram = null;

		/// <summary>
		/// Sets the thread's UI culture to the current culture so resource strings follow the
		/// regional setting.
		/// </summary>
		public XiLogLoggerPlugIn()
		{
			Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;
		}

		/// <summary>
		/// Database shared by all static helpers; Init takes it from the host, and the Database
		/// property builds one on demand if Init has not run.
		/// </summary>
		public static DataBase				m_Database = null;
		/// <summary>
		/// Creates and populates a database with an empty argument on first access when none has
		/// been set.
		/// </summary>
		public static DataBase				Database
		{
			get
			{
				// create database object if necessary
				if (m_Database == null)
				{
					m_Database = new DataBase ("");
					m_Database.PopulateData (true);
				}

				return m_Database;
			}
		}

		#region IRemoteDatabaseClient members

		/// <summary>
		/// Reports the same family constant as PlugID, so the server can route XiLog documents to
		/// this client.
		/// </summary>
		string IRemoteDatabaseClient.LoggerFamily
		{
			get {return DalleRex.Logger.XiLog.DB.XiLogConfig.XILOG_LOGGER_FAMILY;}
		}

		/// <summary>
		/// Called by the remote database server with a site configuration in XML; opens the program
		/// form in the chosen mode and always uploads. Returns true even if showing the form
		/// failed, because errors are only logged.
		/// </summary>
		bool IRemoteDatabaseClient.Program (XmlDocument doc, bool programLocal)
		{
			if (programLocal)
			{
				DisplayProgramForm(doc, ConnectionMode.Local, true, true);
			}
			else
			{
				DisplayProgramForm(doc, ConnectionMode.Remote, true, true);
			}

			return true;
		}

		/// <summary>
		/// Shows a status form for the configuration in the XML document; bNew is false because the
		/// properties come from an existing site. Always returns true.
		/// </summary>
		bool IRemoteDatabaseClient.Readback (XmlDocument doc, bool programLocal)
		{
			if (programLocal)
			{
				DisplayStatusForm(ConnectionMode.Local,	XiLogConfig.Load (doc), false);
			}
			else
			{
				DisplayStatusForm(ConnectionMode.Remote, XiLogConfig.Load (doc), false);
			}

			return true;
		}

		#endregion /* IRemoteDatabaseClient members */

		/// <summary>
		/// True only when the application runs as the XiLog server and a remote database server has
		/// been registered.
		/// </summary>
		public static bool UsingRemoteDatabase()
		{
			return ( (CommonLib.SystemSettings.Instance.Application == CommonLib.SystemSettings.AppType.XiLogServer) && (RemoteDatabase != null) );
		}

		#region	IPlugBI members

		/// <summary>
		/// The plug-in ID is the logger family constant, so the host can match commands and sites
		/// to this plug-in.
		/// </summary>
		string DalleRex.PlugIn.IPlugBI.PlugID
		{
			get	{ return DalleRex.Logger.XiLog.DB.XiLogConfig.XILOG_LOGGER_FAMILY; }
		}

		string DalleRex.PlugIn.IPlugBI.Name
		{
			get	{ return "DalleRex (DalleRex XiLog Logger Plug-in)"; }
		}

		string DalleRex.PlugIn.IPlugBI.Version
		{
			get	{ return "1.0.0.0"; }
		}

		/// <summary>
		/// Static so the static logging and form helpers can reach the host; it must be set before
		/// Init, menus or any logging call.
		/// </summary>
		static DalleRex.PlugIn.IHostBI	m_objHost = null;
		DalleRex.PlugIn.IHostBI DalleRex.PlugIn.IPlugBI.Host
		{
			get { return m_objHost; }
			set { m_objHost = value; }
		}

		public DalleRex.PlugIn.IHostBI Host
		{
			get { return m_objHost; }
		}

		/// <summary>
		/// Dispatches host commands by name; ArgIn carries input and ArgOut the result. Returns
		/// true only when this plug-in handled the command. Any unmatched name, or a command aimed
		/// at another logger family, falls through to return false.
		/// </summary>
		bool DalleRex.PlugIn.IPlugBI.Exec (DalleRex.PlugIn.PlugCmd a_objPlugCommand)
		{
			switch (a_objPlugCommand.Cmd)
			{
				// Hands the SMS listener's logger to the caller, if one exists.
				case "atsmsserviceplugin":
					if (m_SMSListener.Logger != null)
					{
						a_objPlugCommand.ArgOut = m_SMSListener.Logger;
						return true;
					}
					break;
					
				// ArgIn is a PWObject; the standby start and end times of its associated site are
				// returned as a two-item list [start, end], but only for XiLog sites.
				case "getstandbytimes":
					ArrayList timesArray;
					timesArray = new ArrayList();

					BasePWObject bpwobject;
					XiLogConfig props;

					bpwobject = (a_objPlugCommand.ArgIn as PWObject).GetAssociatedSite();

					if (bpwobject.LoggerFamily == XiLogConfig.XILOG_LOGGER_FAMILY)
					{
						props = (XiLogConfig)m_Database.GetConfigData((PWObject)bpwobject, typeof(XiLogConfig));
						
						timesArray.Add (props.LoggerProps.Standby.Start);
						timesArray.Add (props.LoggerProps.Standby.End);

						a_objPlugCommand.ArgOut = timesArray;

						return true;
					}
					break;

				// The listener starts only after the host's database is ready, since incoming
				// messages may need site lookups.
				case "initialisedatabasefinished":
					if (m_SMSListener != null)
						m_SMSListener.StartListening();

					return true;

				// Returns an empty configuration object when ArgIn names this family.
				case "getloggerconfig":
					string strLoggerType;
					strLoggerType = a_objPlugCommand.ArgIn as string;
					
					if ((strLoggerType != null) && (strLoggerType == XiLogConfig.XILOG_LOGGER_FAMILY))
					{
						a_objPlugCommand.ArgOut = new XiLogConfig();
						return true;
					}
					break;

				// Keeps the server and registers this instance, so the server can later call
				// Program and Readback.
				case "remotedatabase":
					IRemoteDatabaseServer remoteDatabase = a_objPlugCommand.ArgIn as IRemoteDatabaseServer;

					if (remoteDatabase != null)
					{
						m_RemoteDatabase = remoteDatabase;
						m_RemoteDatabase.Register(this);
						return true;
					}
					break;

				// Both "gapfillallowed" and "newsiteavailable" answer with the family name and
				// always succeed.
				case "gapfillallowed":
					a_objPlugCommand.ArgOut = XiLogConfig.XILOG_LOGGER_FAMILY;
					return true;

				// ArgIn is a list whose first item is a GapsEventArgs; the results are written
				// into that object, and the same list is returned in ArgOut. Only sites of this
				// family are handled.
				case "fillgaps":
					ArrayList fillGapsInArgs = a_objPlugCommand.ArgIn as ArrayList;
					if (fillGapsInArgs != null)
					{
						GapsEventArgs evtArgs = fillGapsInArgs[0] as GapsEventArgs;
						if (evtArgs.sitePWObject != null)
						{
							if (evtArgs.sitePWObject.LoggerFamily.Equals(DalleRex.Logger.XiLog.DB.XiLogConfig.XILOG_LOGGER_FAMILY))
							{	
								evtArgs.allMessagesSent = SendFillGapsMessages (evtArgs.sitePWObject, 
																				evtArgs.gapList,
																				out evtArgs.messagesSent);
								a_objPlugCommand.ArgOut = fillGapsInArgs;
								return true;
							}
						}
					}
					break;

				case "newsiteavailable":
					a_objPlugCommand.ArgOut = XiLogConfig.XILOG_LOGGER_FAMILY;
					return true;

				// Opens a program form through the host when the first argument names this family;
				// this case still returns false.
				case "createnewsite":
					ArrayList args = a_objPlugCommand.ArgIn as ArrayList;
					if ( (args != null) && (args[0].ToString().Equals(XiLogConfig.XILOG_LOGGER_FAMILY)) )
					{
						m_objHost.CreatePlugInForm(this, (int)FormID.XiLogLoggerSiteProgram, null, (PlugInFormFlags)0);
					}
					break;

			}

			return false;
		}

		/// <summary>
		/// No action is reported as supported.
		/// </summary>
		bool DalleRex.PlugIn.IPlugBI.Support (string strAction)
		{
			return false;
		}

		/// <summary>
		/// Uses the host's database unless one already exists, then builds the SMS listener from
		/// the current SMS settings.
		/// </summary>
		void DalleRex.PlugIn.IPlugBI.Init ()
		{
			if (m_Database == null)
				m_Database = m_objHost.GetAppInfo().Database as DataBase;
			CreateSMSListener();
		}

		/// <summary>
		/// Detaches SendSMS from the listener's logger before stopping it, then drops the listener
		/// so a later Init builds a fresh one.
		/// </summary>
		void DalleRex.PlugIn.IPlugBI.Term ()
		{
			if (m_SMSListener != null)
			{
				if (m_SMSListener.Logger != null)
					m_SMSListener.Logger.OnSendSMS -= new Valmebex.Logger.SMS.SMSLogger.SendSMSMessage(SendSMS);

				m_SMSListener.StopListening();
				m_SMSListener = null;
			}
		}

		/// <summary>
		/// When the host supplies no form object, a local program form is built and uploads
		/// straight away; otherwise the supplied object is returned as the form.
		/// </summary>
		DalleRex.PlugIn.IPlugInForm DalleRex.PlugIn.IPlugBI.CreateForm (int iPlugInFormID, object objData)
		{
			if (objData == null) {
				objData = DisplayProgramForm(ConnectionMode.Local, null, "", "", true);
			}
			return objData as DalleRex.PlugIn.IPlugInForm;
		}

		/// <summary>
		/// Reads the logger into the form. In local mode with a prompt, the user chooses: Yes
		/// uploads and, if that succeeds, checks commissioning mode; No only loads the pages from
		/// the current properties. Local mode without a prompt uploads and then always loads the
		/// pages. Remote mode only uploads. Exceptions are logged, not rethrown.
		/// </summary>
		private void Upload(IXiLogForm a_objXilogForm, bool a_blnShowMessage)
		{
			if (a_objXilogForm == null) return;
			try
			{
				if (a_objXilogForm.ConnectionMode == ConnectionMode.Local) 
				{
					if (a_blnShowMessage)
					{
						if (MessageBox.Show(Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srDoYouWantToRead"), Valmebex.Logger.XiLog.HW.XiLogRes.GetTitle(), MessageBoxButtons.YesNo) == DialogResult.Yes) 
						{
							if (a_objXilogForm.Upload())
								CheckCMMode(a_objXilogForm.Properties, a_objXilogForm.Logger, a_objXilogForm.ConnectionMode);
						}
						else 
						{
							a_objXilogForm.LoadPages();
						}
					}
					else 
					{
						a_objXilogForm.Upload();
						a_objXilogForm.LoadPages();
					}
				}
				else
				{
					a_objXilogForm.Upload();
				}
			}
			catch(Exception ex)
			{
				LogError(this, ex);
			}
		}

		DalleRex.PlugIn.PWStatusBarPanel[] DalleRex.PlugIn.IPlugBI.StatusBarPanels
		{
			get { return null; }
		}

		DalleRex.PlugIn.PWToolBar[] DalleRex.PlugIn.IPlugBI.ToolBars
		{
			get { return null; }
		}

		/// <summary>
		/// Builds new menu objects on every read and reassigns the static fields. The two remote
		/// entries are named so that CheckSMSMenus can find them by the text "Remote".
		/// </summary>
		DalleRex.PlugIn.PWMenuItem[] DalleRex.PlugIn.IPlugBI.MenuItems
		{
			get
			{
				// create status menu
				m_mnuStatus = new DalleRex.PlugIn.PWMenuItem(Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srStatusReadback"), Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srXiLogLogger"), this);
				// On each popup, the remote entries are enabled or disabled to match the current
				// SMS setting.
				m_mnuStatus.Popup += new System.EventHandler(this.CheckMenus_OnPopup);
				DalleRex.PlugIn.PWMenuItem mnu = new DalleRex.PlugIn.PWMenuItem(Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srStatusLocal"), Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srSiteStatus"), this);
				DalleRex.PlugIn.PWMenuItem remote = new DalleRex.PlugIn.PWMenuItem(Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srStatusRemote"), Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srSiteStatus"), this);
				remote.Name = "Status Remote";
				m_mnuStatus.MenuItems.Add(mnu);
				m_mnuStatus.MenuItems.Add(remote);
				mnu.Click += new System.EventHandler(this.mnuLocalStatus_Click);
				remote.Click += new System.EventHandler(this.mnuStatusRemote_Click);

				// create site programming menu
				m_mnuSiteProgram = new DalleRex.PlugIn.PWMenuItem(Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srProgam"), Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srXiLogLogger"), this);
				m_mnuSiteProgram.Popup +=new EventHandler(CheckMenus_OnPopup);

				DalleRex.PlugIn.PWMenuItem mnuNew = new DalleRex.PlugIn.PWMenuItem(Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srNew"), Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srProgam"), this);
				DalleRex.PlugIn.PWMenuItem local_program = new DalleRex.PlugIn.PWMenuItem(Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srProgramLocal"), Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srProgam"), this);
				DalleRex.PlugIn.PWMenuItem remote_program = new DalleRex.PlugIn.PWMenuItem(Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srProgramRemote"), Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srProgam"), this);
				remote_program.Name = "Program Remote";

				m_mnuSiteProgram.MenuItems.Add(mnuNew);
				m_mnuSiteProgram.MenuItems.Add(local_program);
				m_mnuSiteProgram.MenuItems.Add(remote_program);

				local_program.Click += new System.EventHandler(this.mnuLocalProgram_Click);				
				mnuNew.Click += new System.EventHandler(this.mnuLocalNew_Click);				
				remote_program.Click += new System.EventHandler(this.mnuRemoteProgram_Click);

				DalleRex.PlugIn.PWMenuItem mnuSub = new DalleRex.PlugIn.PWMenuItem (Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srImportPSS"), Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srXiLogLogger"), this);
				mnuSub.Click += new EventHandler(this.mnuImport_Click);

				DalleRex.PlugIn.PWMenuItem mnuPowerModem = new DalleRex.PlugIn.PWMenuItem (Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srModemPower"), Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srXiLogLogger"), this);
				mnuPowerModem.Click +=new EventHandler(this.mnuPowerModem_Click);

				// Four top-level entries: programming, status, PSS import and modem power.
				return new DalleRex.PlugIn.PWMenuItem[] {m_mnuSiteProgram, m_mnuStatus, mnuSub, mnuPowerModem};
			}
		}

		private void CheckMenus_OnPopup(object sender, EventArgs e)
		{
			CheckSMSMenus(sender as DalleRex.PlugIn.PWMenuItem);
		}

		/// <summary>
		/// Reads the SMS setting fresh each time, so a settings change takes effect at the next
		/// popup without rebuilding the menus. Only children whose Name contains "Remote" are
		/// affected.
		/// </summary>
		private void CheckSMSMenus(DalleRex.PlugIn.PWMenuItem a_Menu)
		{
			bool enableSMS = new DalleRex.CommonLib.SMSProperties().EnableSMS;
			foreach (DalleRex.PlugIn.PWMenuItem item in a_Menu.MenuItems)
			{
				if (item.Name.Contains("Remote"))
					item.Enabled = enableSMS;
			}
		}

		DalleRex.PlugIn.PWContextMenuItem[] DalleRex.PlugIn.IPlugBI.ContextMenuItems (string a_strLoggerName, DalleRex.CommonData.PWObject objPWObject)
		{
			return CreateContextMenu (a_strLoggerName);
		}

		/// <summary>
		/// Returns null for other logger families. Unlike the main menu, the remote entries are
		/// included or left out once, based on the SMS setting at build time.
		/// </summary>
		private DalleRex.PlugIn.PWContextMenuItem[] CreateContextMenu (string a_strLoggerFamily)
		{
			if(a_strLoggerFamily == DalleRex.Logger.XiLog.DB.XiLogConfig.XILOG_LOGGER_FAMILY)
			{
				DalleRex.CommonLib.SMSProperties smsProperties = new DalleRex.CommonLib.SMSProperties();

				DalleRex.PlugIn.PWContextMenuItem context_program = new PWContextMenuItem (Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srProgam"), 
					CommonData.ObjectType.Site, 
					this);
				DalleRex.PlugIn.PWContextMenuItem context_program_local = new PWContextMenuItem (Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srProgramLocal"), 
					CommonData.ObjectType.Site, 
					this, 
					new PWContextMenuClickedEventHandler(this.ProgramContextLocal_Click));
				context_program_local.Name = "Program Local";
				context_program.MenuItems.Add(context_program_local);

				if(smsProperties.EnableSMS)
				{
					context_program_local = new PWContextMenuItem (Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srProgramRemote"), 
						CommonData.ObjectType.Site, 
						this, 
						new PWContextMenuClickedEventHandler(this.ProgramContextRemoteI_Click));
					context_program_local.Name = "Program Remote";
					context_program.MenuItems.Add(context_program_local);
				}

				DalleRex.PlugIn.PWContextMenuItem context_status = new PWContextMenuItem (Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srStatus"), 
					CommonData.ObjectType.Site, 
					this);
				DalleRex.PlugIn.PWContextMenuItem context_local_status = new PWContextMenuItem (Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srStatusLocal"), 
					CommonData.ObjectType.Site, 
					this, 
					new PWContextMenuClickedEventHandler(this.StatusContextLocal_Click));
				context_local_status.Name = "Status Local";
				context_status.MenuItems.Add(context_local_status);
				if(smsProperties.EnableSMS)
				{
					context_local_status = new PWContextMenuItem (Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srStatusRemote"), 
						CommonData.ObjectType.Site, 
						this, 
						new PWContextMenuClickedEventHandler(this.StatusContextRemoteI_Click));
					context_local_status.Name = "Status Remote";
					context_status.MenuItems.Add(context_local_status);
				}

				return new PWContextMenuItem[] {context_program, context_status};
			}
			else
				return null;
		}

		/// <summary>
		/// The page is created once and reuses it afterwards; it is bound to the shared settings
		/// object.
		/// </summary>
		DalleRex.PlugIn.PWTabPage[] DalleRex.PlugIn.IPlugBI.PropertyPages
		{
			get
			{
				if (m_FileProperties == null)
				{
					m_FileProperties = new XiLogFileProperties ();
					m_FileProperties.Settings = m_objSettings;
				}
				return new DalleRex.PlugIn.PWTabPage[] { new DalleRex.PlugIn.PWTabPage ("XiLog", this, m_FileProperties) };
			}
		}

		void DalleRex.PlugIn.IPlugBI.ApplyProperties (object sender, DalleRex.PlugIn.PlugInPropertiesEventArgs e)
		{
			// The settings are saved first, so the listener rebuilt below sees the new SMS
			// options. The port of an open program form is updated to match.
			// The page exists only once the settings dialog has asked for it.
			if (m_FileProperties != null)
				m_FileProperties.SaveCfg();
			CreateSMSListener();
			if (m_SiteProgramFrm != null) {
				m_SiteProgramFrm.Logger.Port = (int)m_objSettings.Port;
			}
		}

		#endregion /* IPlugBI members */

		/// <summary>
		/// Builds a program form from an XML configuration. The form is uploaded or its pages
		/// loaded only if the host accepted the form. Errors are logged.
		/// </summary>
		private void DisplayProgramForm(XmlDocument doc, ConnectionMode a_enConnectionMode, bool a_blnUpload, bool remoteDB)
		{
			try
			{
				Valmebex.Logger.XiLog.HW.Properties.XiLogProperties props = DalleRex.Logger.XiLog.DB.XiLogConfig.Load(doc);

				Valmebex.Logger.XiLog.HW.XiLogLogger logger = CreateLogger(a_enConnectionMode);
				m_SiteProgramFrm = new XiLogLoggerSiteProgram (this, a_enConnectionMode, logger, props);
				if (m_objHost.CreatePlugInForm(this, (int)FormID.XiLogLoggerSiteProgram, m_SiteProgramFrm, (PlugInFormFlags)0) != null)
				{
					if (a_blnUpload)
						Upload(m_SiteProgramFrm, true);
					else
						m_SiteProgramFrm.LoadPages();
				}

			}
			catch(Exception ex)
			{
				LogError(this, ex);
			}		
		}

		/// <summary>
		/// Builds the program form for the menu and context paths. The logger type, if given, sets
		/// the default properties before the form exists. Database values and the phone number are
		/// applied only after the host accepts the form, and before the upload or page load, so
		/// those steps see them. DatabaseLoaded is called whether or not the host accepted the
		/// form. Returns the form, or null after a logged exception.
		/// </summary>
		private Form DisplayProgramForm(ConnectionMode a_enConnectionMode, DalleRex.CommonData.PWObject a_objPWObject, string a_strLoggerType, string a_strPhoneNumber, bool a_blnUpload)
		{
			try	
			{
				// Opening a program form disables the status menu.
				m_currentConnectionMode = a_enConnectionMode;
				m_mnuStatus.Enabled = false;
				Valmebex.Logger.XiLog.HW.Properties.XiLogProperties props = new Valmebex.Logger.XiLog.HW.Properties.XiLogProperties();

				Valmebex.Logger.XiLog.HW.XiLogLogger logger = CreateLogger(a_enConnectionMode);
				if (a_strLoggerType.Length > 0) 
				{
					//Set the default setting of the logger being connected to the type supplied in the argument.
					props.LoadType(a_strLoggerType, false);
				}
				m_SiteProgramFrm = new XiLogLoggerSiteProgram (this, a_enConnectionMode, logger, props);
				if (m_objHost.CreatePlugInForm(this, (int)FormID.XiLogLoggerSiteProgram, m_SiteProgramFrm, (PlugInFormFlags)0) != null)
				{
					if (a_objPWObject != null)
						DalleRex.Logger.XiLog.DB.XiLogConfig.Load(props, Database, a_objPWObject);
					
					if (a_strPhoneNumber.Length > 0)
						props.PhoneNumber = a_strPhoneNumber;

					if (a_blnUpload)
						Upload(m_SiteProgramFrm, true);
					else
						m_SiteProgramFrm.LoadPages();
				}
				m_SiteProgramFrm.DatabaseLoaded();
				return m_SiteProgramFrm;
			}
			catch(Exception ex)
			{
				LogError(this, ex);
			}		

			return null;
		}

		/// <summary>
		/// Chooses where the status form's properties come from. With a site, they are loaded from
		/// the database and the form is not treated as new. Without a site, a non-empty type sets
		/// defaults and the form is treated as new. If the database load fails, no form is shown.
		/// The phone number must not be null, since its Length is read.
		/// </summary>
		private void DisplayStatusForm(ConnectionMode a_enMode, DalleRex.CommonData.PWObject a_objPWObject, string a_strLoggerType, string a_strPhoneNumber)
		{
			bool blnLocal = true;
			Valmebex.Logger.XiLog.HW.Properties.XiLogProperties objProperties = new Valmebex.Logger.XiLog.HW.Properties.XiLogProperties();

			bool retVal = true;

			if (a_objPWObject != null)
			{
				blnLocal = false;
				retVal = DalleRex.Logger.XiLog.DB.XiLogConfig.Load(objProperties, Database, a_objPWObject);
			}
			else if (a_strLoggerType != null && a_strLoggerType.Length > 0)
				objProperties.LoadType(a_strLoggerType, true);

			if (retVal)
			{
				if (a_strPhoneNumber.Length > 0)
					objProperties.PhoneNumber = a_strPhoneNumber;
				DisplayStatusForm(a_enMode, objProperties, blnLocal);
			}
		}

		/// <summary>
		/// Opening a status form disables the programming menu. The logger takes the properties'
		/// phone number before the upload runs without a prompt.
		/// </summary>
		private void DisplayStatusForm(ConnectionMode a_enMode, Valmebex.Logger.XiLog.HW.Properties.XiLogProperties objXiLogProperties, bool bNew)
		{
			try	
			{
				m_mnuSiteProgram.Enabled = false;

				Valmebex.Logger.XiLog.HW.XiLogLogger logger = CreateLogger(a_enMode);
				XiLogLoggerSiteStatus objSiteStatusFrm = new XiLogLoggerSiteStatus(this, a_enMode, logger, objXiLogProperties, bNew);
				if (m_objHost.CreatePlugInForm(this, (int)FormID.XiLogLoggerSiteProgram, objSiteStatusFrm, (PlugInFormFlags)0) != null)
				{
					logger.LoggerPhoneNumber = objXiLogProperties.PhoneNumber;
					Upload(objSiteStatusFrm, false);
				}
				
			}
			catch(Exception ex)
			{
				LogError(this, ex);
			}
			
		}

		/// <summary>
		/// Always uses the local serial link for the modem-power form.
		/// </summary>
		private void DisplayModemPowerForm()
		{
			Valmebex.Logger.XiLog.HW.XiLogLogger logger = CreateLogger(ConnectionMode.Local);
			ModemPower frm = new ModemPower(this, logger);
			m_objHost.CreatePlugInForm(this, (int)FormID.XiLogModemPower, frm, (PlugInFormFlags)0);	
		}

		private enum FormID
		{
			XiLogLoggerSiteProgram,
			XiLogLoggerSiteStatusm,
			XiLogModemPower
		}

		/// <summary>
		/// Only for local mode: connects over serial, reads commissioning mode into the properties,
		/// and clears the commissioning and HN1 dirty flags so the values just read count as
		/// unchanged. A warning is logged when commissioning is on. The finally block disconnects
		/// even if the read throws.
		/// </summary>
		private static void CheckCMMode(Valmebex.Logger.XiLog.HW.Properties.XiLogProperties props, Valmebex.Logger.XiLog.HW.XiLogLogger logger, ConnectionMode mode)
		{
			try
			{
				if (mode == ConnectionMode.Local)
				{
					if (Connect(logger, null))
					{
						props.Commissioning = logger.GetCommissioningMode();
						props.ClearDirtyFlag(Valmebex.Logger.XiLog.HW.Properties.XiLogProperties.Flags.COMMISSIONING);
						props.ClearDirtyFlag(Valmebex.Logger.XiLog.HW.Properties.XiLogProperties.Flags.HN1);
						if (props.Commissioning)
						{
							LogWarning(Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srCommissioningModeOn"));
						}
					}
				}
			}
			finally
			{
				Disconnect(logger);
			}
		}

		/// <summary>
		/// Serial has the same value as Local, so a switch on Local also matches Serial.
		/// </summary>
		public enum ConnectionMode
		{
			Local,
			Remote,
			/// <summary>The status pages call the local (serial) link Serial.</summary>
			Serial = Local
		};

		/// <summary>
		/// Local creates a serial logger on the configured port. Remote reuses the SMS listener's
		/// logger when a listener exists, and otherwise creates a GSM or internet logger from the
		/// settings. The result is null for any value other than these two cases.
		/// </summary>
		public static Valmebex.Logger.XiLog.HW.XiLogLogger CreateLogger(ConnectionMode mode)
		{
			m_objSettings.Load();

			Valmebex.Logger.XiLog.HW.XiLogLogger logger = null;
			switch (mode) 
			{
				case ConnectionMode.Local:
					logger = new Valmebex.Logger.XiLog.HW.XiLogLogger(Valmebex.Logger.CommsType.Serial,
						(int)m_objSettings.Port);
					break;

				case ConnectionMode.Remote:
				{
					if (m_SMSListener != null)
					{
						logger = m_SMSListener.Logger;
					}
					else
					{
						logger = new Valmebex.Logger.XiLog.HW.XiLogLogger(m_objSettings.GetGSMOrInternetCommunications());
					}
					break;
				}
			};

			return logger;
		}

		/// <summary>
		/// Matches the logger's SendSMSMessage delegate. A message is forwarded only when running
		/// as server with a registered remote database, and failures are logged instead of thrown.
		/// </summary>
		public static void SendSMS(string msg, string phoneNumber)
		{
			try
			{
				if (UsingRemoteDatabase() && (RemoteDatabase != null))
					RemoteDatabase.SendSMS(msg, phoneNumber);
			}
			catch (Exception ex)
			{
				LogError(null, ex);
			}
		}

		/// <summary>
		/// Finds the site by the phone's local number. With no match, a new site is saved whose
		/// name and phone are both that number; for example, 0123 gives a site named "0123". With
		/// several matches, the first is used.
		/// </summary>
		public static Valmebex.Logger.XiLog.HW.Properties.XiLogProperties GetXiLogProperties (DalleRex.CommonLib.PhoneNumber phone)
		{
			ArrayList arr = Database.Manager.LookUpPhoneNumberSites(phone.LocalNumber);
			if (arr.Count == 0)
			{
				//No site found.  Create a new xilog site with this phone number and return it.
				Valmebex.Logger.XiLog.HW.Properties.XiLogProperties props = new Valmebex.Logger.XiLog.HW.Properties.XiLogProperties();
				props.PhoneNumber = phone.LocalNumber;
				props.Name = phone.LocalNumber;
				XiLogConfig.Save(props, Database);
				return props;
			}
			else
			{
				//Load up and return the first xilog site from the array list.
				//The chances of multiple sites with the same phone number of more slim.
				Valmebex.Logger.XiLog.HW.Properties.XiLogProperties props = new Valmebex.Logger.XiLog.HW.Properties.XiLogProperties();
				XiLogConfig.Load (props, Database, arr[0] as DalleRex.CommonData.PWObject);
				return props;
			}
		}

		public static void LogMessage(string message)
		{
			m_objHost.Message(message);
		}

		public static void LogWarning(string message)
		{
			m_objHost.WarningMessage(message);
		}

		/// <summary>
		/// Reports the message the same way as the one-argument overload.
		/// </summary>
		public static void LogWarning(string message, bool bShowMessages)
		{
			m_objHost.WarningMessage(message);
		}

		/// <summary>
		/// Only the exception's Message text reaches the host.
		/// </summary>
		public static void LogError(object parent, Exception ex)
		{
			string strEx = ex.Message;
			
			if(parent == null)
				LogError(null, strEx);
			else
				LogError(parent, strEx);
		}

		public static void LogError(object parent, string ex)
		{			
			string strEx = ex;
			
			m_objHost.ErrorMessage(true, strEx);
		}

		/// <summary>
		/// Only serial loggers need an explicit connection; for GSM or internet loggers it returns
		/// true without contacting anything.
		/// </summary>
		public static bool Connect(Valmebex.Logger.XiLog.HW.XiLogLogger logger, System.Windows.Forms.Control owner)
		{
			bool retVal = true;

			if (logger.IsSerial)
			{
				retVal = logger.Connect(owner);
			}

			return retVal;
		}

		/// <summary>
		/// Disconnects only a serial logger whose port is connected, so calling it on any logger is
		/// harmless.
		/// </summary>
		public static void Disconnect(Valmebex.Logger.XiLog.HW.XiLogLogger logger)
		{
			if (logger.IsSerial)
			{
				if (logger.SerialPort.IsConnected)
					logger.Disconnect();
			}
		}

		/// <summary>
		/// Runs from Init and ApplyProperties. Internet takes priority over GSM when both are set.
		/// With SMS disabled, or neither transport chosen, the listener's logger is set to null.
		/// </summary>
		private void CreateSMSListener()
		{
			Valmebex.Logger.XiLog.HW.XiLogLogger logger = null;
			DalleRex.CommonLib.SMSProperties smsProps = new DalleRex.CommonLib.SMSProperties();

			if (smsProps.EnableSMS)
			{
				if (smsProps.Internet)
					logger = new Valmebex.Logger.XiLog.HW.XiLogLogger(Valmebex.Logger.CommsType.Internet);
				else if (smsProps.GSM)
					logger = new Valmebex.Logger.XiLog.HW.XiLogLogger(Valmebex.Logger.CommsType.GSM);
			}

			if (m_SMSListener == null)
				m_SMSListener = new SMSListener();

			m_SMSListener.Logger = logger;
		}

		/// <summary>
		/// Asks for the phone number and site or type first; cancelling at any step opens nothing.
		/// The remote program form does not upload on opening.
		/// </summary>
		private void mnuRemoteProgram_Click(object sender, System.EventArgs e)
		{
			string strLoggerType = "";
			string strPhoneNumber = "";
			PWObject selected = null;
			if (this.GetLoggerInformation(ref strLoggerType, ref strPhoneNumber, ref selected))
			{
				 // Create the form to program a logger using the
				 // correct type configuration and phone number
				DisplayProgramForm(ConnectionMode.Remote, selected, strLoggerType, strPhoneNumber, false);
			}
		}

		private void mnuLocalProgram_Click(object sender, System.EventArgs e)
		{
			// Create the form to program a logger.
			DisplayProgramForm(ConnectionMode.Local, null, "", "", true);
		}

		/// <summary>
		/// Closes every open status window first, so only one local status form is shown. The empty
		/// phone number leaves the properties' number unchanged.
		/// </summary>
		private void mnuLocalStatus_Click(object sender, System.EventArgs e)
		{
			// close any open status windows:
			if (m_objHost.MainForm.MdiChildren.Length > 0)
			{
				foreach (Form form in m_objHost.MainForm.MdiChildren)
				{
					if (form is XiLogLoggerSiteStatus)
						form.Close();
				}
			}
			// Create the form to read the status of a logger
			DisplayStatusForm(ConnectionMode.Local, null, null, "");
		}

		/// <summary>
		/// Programs locally, but uses the phone number and site or type chosen in the dialog, and
		/// skips the initial upload.
		/// </summary>
		private void mnuLocalNew_Click(object sender, System.EventArgs e)
		{
			string strLoggerType = "";
			string strPhoneNumber = "";
			PWObject selected = null;
			if (this.GetLoggerInformation(ref strLoggerType, ref strPhoneNumber, ref selected))
			{
				 // Create the form to program a logger using the
				 // correct type configuration and phone number
				DisplayProgramForm(ConnectionMode.Local, selected, strLoggerType, strPhoneNumber, false);
			}
		}

		private void mnuStatusRemote_Click(object sender, System.EventArgs e)
		{
			string strLoggerType = "";
			string strPhoneNumber = "";
			PWObject selected = null;
			if (this.GetLoggerInformation(ref strLoggerType, ref strPhoneNumber, ref selected))
			{
				 // Create the form to read the status of a logger using the
				 // correct type configuration and phone number
				DisplayStatusForm(ConnectionMode.Remote, selected, strLoggerType, strPhoneNumber);
			}
		}

		private void ProgramContextLocal_Click(object sender, DalleRex.PlugIn.PWContextMenuClickedEventArgs e)
		{
			DisplayProgramForm(ConnectionMode.Local, e.PWObject, "", "", true);
		}

		private void ProgramContextRemoteI_Click(object sender, DalleRex.PlugIn.PWContextMenuClickedEventArgs e)
		{
			DisplayProgramForm(ConnectionMode.Remote, e.PWObject, "", "", false);
		}

		private void LocalContextRemote_Click(object sender, DalleRex.PlugIn.PWContextMenuClickedEventArgs e)
		{
			DisplayStatusForm(ConnectionMode.Local, e.PWObject, null, "");
		}

		private void StatusContextLocal_Click(object sender, DalleRex.PlugIn.PWContextMenuClickedEventArgs e)
		{
			DisplayStatusForm(ConnectionMode.Local, e.PWObject, null, "");
		}

		private void StatusContextRemoteI_Click(object sender, DalleRex.PlugIn.PWContextMenuClickedEventArgs e)
		{
			DisplayStatusForm(ConnectionMode.Remote, e.PWObject, null, "");
		}

		private void mnuPowerModem_Click(object sender, System.EventArgs e)
		{
			DisplayModemPowerForm();
		}

		
		/// <summary>
		/// Imports one or more PSS files as sites. The folder of the first chosen file is
		/// remembered for next time. Each file is imported separately, so one failure does not stop
		/// the rest.
		/// </summary>
		private void mnuImport_Click(object sender, System.EventArgs e)
		{
			XiLogSettings settings = new XiLogSettings();

			ArrayList successfulImports = new ArrayList();
			ArrayList failedImports = new ArrayList();
			ArrayList notImported = new ArrayList();

			OpenFileDialog fileDialog = new OpenFileDialog();
			fileDialog.InitialDirectory = settings.ImportPSSDir;
			fileDialog.Filter = Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srPSSImport");
			fileDialog.FilterIndex = 1;
			fileDialog.Multiselect = true;
			if (fileDialog.ShowDialog() == DialogResult.OK)
			{
				if (fileDialog.FileNames.Length > 0)
				{
					settings.ImportPSSDir = Path.GetDirectoryName(fileDialog.FileNames[0]);
					settings.Save();
				}

				foreach (string filename in fileDialog.FileNames)
				{
					try
					{
						XiLogHostImporter importer = new XiLogHostImporter();
						if (!importer.Import(filename))
						{
							failedImports.Add(filename);
						}
						else
						{
							if (importer.Properties != null)
							{
								// Entries look like "Name Type (Phone)". The entry is added before
								// the overwrite question, so a declined site shows both here and
								// under not saved.
								string str = string.Format("{0} {1} ({2})", importer.Properties.Name, importer.Properties.LoggerTypeName, importer.Properties.PhoneNumber);
								successfulImports.Add(str);
								bool importIt = true;
								// An existing site of the same name is overwritten only if the
								// user answers Yes.
								if (Database.Manager.ObjectExists(importer.Properties.Name, CommonData.ObjectType.Site, null))
								{
									string msg = string.Format(Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srSiteExists"), importer.Properties.Name);

									if(System.Windows.Forms.MessageBox.Show(msg, Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srImportPSS"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
									{
										importIt = false;
										notImported.Add(importer.Properties.Name);
									}
								}
								if (importIt)
									XiLogConfig.Save(importer.Properties, Database);
							}
							else
							{
								failedImports.Add(filename);
							}
						}
					}
					catch (Exception ex)
					{
						LogError(this, ex);
						failedImports.Add(filename);
					}
				}

				// Builds one text block with a header per non-empty group and tab-indented
				// entries, then splits it on newlines so the list box shows one line each.
				string args = "";
				if (successfulImports.Count > 0)
				{
					args += Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srImportSucceeded");
					args += "\n\n";
					foreach (string str in successfulImports)
					{
						args += "\t";
						args += str;
						args += "\n";
					}
					args += "\n";
				}
				if (failedImports.Count > 0)
				{
					args += Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srImportFailed");
					args += "\n\n";
					foreach (string str in failedImports)
					{
						args += "\t";
						args += str;
						args += "\n";
					}
					args += "\n";
				}
				if (notImported.Count > 0)
				{
					args += Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srNotSaved");
					args += "\n\n";
					foreach (string str in notImported)
					{
						args += "\t";
						args += str;
						args += "\n";
					}
				}

				ListMsgBox box = new ListMsgBox(args.Split(new char[] {'\n'}), Valmebex.Logger.XiLog.HW.XiLogRes.GetResourceString("srImportPSS"));
				box.ShowDialog();

			}
		}

		/// <summary>
		/// Returns false if the user cancels either dialog, or picks an existing logger with no
		/// database object. For an existing site, the type name comes from its stored configuration
		/// and selected is set. For a new logger, the type is chosen from a list and selected stays
		/// null. The phone number is set whenever the first dialog is confirmed.
		/// </summary>
		private bool GetLoggerInformation(ref string a_strLoggerType, ref string a_strPhoneNumber, ref PWObject selected)
		{
			bool ret = true;
			Valmebex.Logger.SMS.EnterPhoneNumberForm frmEnterPhoneNumber = new Valmebex.Logger.SMS.EnterPhoneNumberForm(this, Database.Manager.LookUpFamilySites(DalleRex.Logger.XiLog.DB.XiLogConfig.XILOG_LOGGER_FAMILY), 0);
			if (frmEnterPhoneNumber.ShowDialog() == DialogResult.OK)
			{
				a_strPhoneNumber = frmEnterPhoneNumber.PhoneNumber;
				if (frmEnterPhoneNumber.ExistingLogger)
				{
					if (frmEnterPhoneNumber.Selected.PWobject != null)
					{
						Valmebex.Logger.XiLog.HW.Properties.XiLogProperties props = new Valmebex.Logger.XiLog.HW.Properties.XiLogProperties();
						DalleRex.Logger.XiLog.DB.XiLogConfig.Load(props, m_Database, frmEnterPhoneNumber.Selected.PWobject);
						a_strLoggerType = props.LoggerType.Name;
						selected = frmEnterPhoneNumber.Selected.PWobject;
					}
					else
						ret = false;
				}
				else
				{
					LoggerTypesFrm loggers = new LoggerTypesFrm();
					if (loggers.ShowDialog() == DialogResult.OK)
						a_strLoggerType = loggers.LoggerType;
					else
						ret = false;
				}
			}
			else
			{
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Sends data-request messages only through a GSM listener logger; otherwise nothing is
		/// sent and the result is false. The logger's phone number points at the site for the
		/// duration and is restored afterwards. Each gap date sends one request: GetRDRF for
		/// rainfall, GetRDRP for pressure, and nothing for other functions. The count includes only
		/// calls that returned. For example, two rainfall gaps with 3 and 2 dates give 5 messages
		/// and true.
		/// </summary>
		private bool SendFillGapsMessages (DalleRex.CommonData.PWObject selectedSite, List<Gaps> selectedGaps, out int iMessagesSent)
		{
			bool blnAllMessagesSent = false;
			iMessagesSent = 0;

			if ((m_SMSListener.Logger != null) && (m_SMSListener.Logger.CommsType == Valmebex.Logger.CommsType.GSM))
			{
					string strLoggerPhoneNumber = m_SMSListener.Logger.LoggerPhoneNumber;
					m_SMSListener.Logger.LoggerPhoneNumber = selectedSite.PhoneNumber;
					blnAllMessagesSent = true;

					foreach (Gaps gap in selectedGaps)
					{
						try
						{
							// The gap's channel text is parsed as a board type number; if parsing
							// fails, that gap sends nothing.
							Valmebex.Logger.XiLog.HW.Properties.BoardProperties.BoardType boardType = (Valmebex.Logger.XiLog.HW.Properties.BoardProperties.BoardType)Int16.Parse(gap.Channel);

							if (gap.Type.LoggingFunctionEnum == DalleRex.CommonData.LoggingFunctionEnum.Rainfall)
							{
								foreach (DateTime dt in gap.GapDates)
								{
									m_SMSListener.Logger.GetRDRF(boardType, dt);
									iMessagesSent ++;
								}
							}
							else if (gap.Type.LoggingFunctionEnum == DalleRex.CommonData.LoggingFunctionEnum.Pressure)
							{
								foreach (DateTime dt in gap.GapDates)
								{
									m_SMSListener.Logger.GetRDRP(boardType, dt);		
									iMessagesSent ++;
								}
							}
						}
						catch 
						{
							blnAllMessagesSent = false;
						}
					}

					m_SMSListener.Logger.LoggerPhoneNumber = strLoggerPhoneNumber;
			}
			else
			{
				blnAllMessagesSent = false;
			}

			return blnAllMessagesSent;		
		}
	}
}
