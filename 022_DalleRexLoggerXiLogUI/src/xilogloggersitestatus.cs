/*
 * Shows the status of one logger site and runs status tests on it. The constructor stores the
 * logger, connection mode and properties, and turns off remote SMS processing. It then builds the
 * controls and uses reflection to create one page for each IStatus UserControl. Upload connects on
 * a background thread behind a modal progress dialog, reads the logger into the shared properties,
 * saves the site if needed, and lets each page upload. A one-second timer or the thread closes the
 * dialog, after which the pages are put into the category tree. Closing the form restores SMS
 * processing and the menu item and remembers the selected page.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using Valmebex.Logger.XiLog.HW.Properties;
using DalleRex.Logger.XiLog.UI.Interfaces;
using DalleRex.CommonLib;
using XiLogLoggerUIResources = Valmebex.Logger.XiLog.HW.XiLogRes;
#pragma warning disable 612,618
namespace DalleRex.Logger.XiLog.UI
{
	/// <summary>
	/// Shows the status of a logger site.
	/// </summary>
	public class XiLogLoggerSiteStatus : System.Windows.Forms.Form, DalleRex.PlugIn.IPlugInForm, IXiLogForm
	{
        /// <summary>
        /// Explicit IPlugInForm member with an empty body, so property changes from the plug-in
        /// host have no effect on this form.
        /// </summary>
        void DalleRex.PlugIn.IPlugInForm.ApplyProperties(object sender, DalleRex.PlugIn.PlugInPropertiesEventArgs e)
        {
        }

		#region Member Variables
        private Valmebex.Logger.XiLog.HW.XiLogLogger m_Logger = null;
        private XiLogProperties m_LoggerProp = null;
        /// <summary>
        /// Replaced by the constructor's mode argument; decides connecting, which pages load and
        /// the Local/Remote title suffix.
        /// </summary>
        private XiLogLoggerPlugIn.ConnectionMode m_ConnectionMode = XiLogLoggerPlugIn.ConnectionMode.Local;
        private System.Windows.Forms.Button m_btnRun;
        private DalleRex.Logger.XiLog.UI.Status.SignalStrengthCtrl m_signalStrength;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox m_tbPhoneNumber;
        private System.Windows.Forms.TextBox m_tbNotes;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button m_btnResult;
        /// <summary>
        /// Created in LoadMyControls rather than InitializeComponent, as is m_signalStrength.
        /// </summary>
        private DalleRex.Logger.XiLog.UI.Status.Commissioning m_Commissioning;
        private System.Windows.Forms.GroupBox m_gbLogger;
        private System.Windows.Forms.GroupBox m_gbCommissioning;
        private System.Windows.Forms.GroupBox m_gbLoggerDetails;
        private DalleRex.CommonLib.DalleRexHeader dalleRexHeader1;
        private DalleRex.CommonLib.PropertiesControl m_propControl;
        #endregion

        #region  Windows Form Designer generated code 

		/// <summary>
		/// Fields and Properties are set before InitializeComponent, LoadMyControls and LoadObjects
		/// because those calls hand m_LoggerProp, Logger and the mode to the child controls.
		/// </summary>
		public XiLogLoggerSiteStatus(XiLogLoggerPlugIn srcPI,XiLogLoggerPlugIn.ConnectionMode mode,Valmebex.Logger.XiLog.HW.XiLogLogger logger,XiLogProperties props, bool bNew)
		{
            // Read by NeedsSaving: for a new site the logger's own name is taken without comparing
            // it to a stored name.
            m_New = bNew;
            m_SourcePlugIn = srcPI;
            m_ConnectionMode = mode;
			m_Logger = logger;

            // *** Stop the plug-ins from processing the ""MESSG:" strings ***
            m_SourcePlugIn.ProcessRemoteSMS = false;

			// A null props argument becomes an empty XiLogProperties, so later code always has an
			// object to fill and bind to.
			if (props == null)
			{
                Properties = new XiLogProperties();
			}
			else
			{
				Properties = props;
			}

			//
			// Required for Windows Form Designer support
			//
            this.InitializeComponent();
            //'Load our controls
            LoadMyControls();
			// Pages are only created and collected here; they reach the tree in LoadPages after
			// Upload.
			LoadObjects();

            // Title reads "<logger> - <site status>" plus "(Local)" for Local and "(Remote)" for
            // every other mode.
            this.Text = XiLogLoggerUIResources.GetResourceString("srXiLogLogger") + " - " + XiLogLoggerUIResources.GetResourceString("srSiteStatus");
			if (m_ConnectionMode == DalleRex.Logger.XiLog.UI.XiLogLoggerPlugIn.ConnectionMode.Local)
			{
                this.Text += " (" + XiLogLoggerUIResources.GetResourceString("srLocal") + ")";
			}
			else
			{
                this.Text += " (" + XiLogLoggerUIResources.GetResourceString("srRemote") + ")";
			}

			// The handler is attached once here, so each call to Upload reuses the same timer.
			m_UploadTimer.Interval = 1000;
			m_UploadTimer.Tick += new System.EventHandler(m_UploadTimer_Tick);
		}

        /// <summary>
        /// Layout comes from the form's resources through ApplyResources; the commissioning and
        /// signal strength controls are added later by LoadMyControls.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XiLogLoggerSiteStatus));
            this.m_btnRun = new System.Windows.Forms.Button();
            this.m_gbLogger = new System.Windows.Forms.GroupBox();
            this.m_btnResult = new System.Windows.Forms.Button();
            this.m_gbLoggerDetails = new System.Windows.Forms.GroupBox();
            this.m_tbPhoneNumber = new System.Windows.Forms.TextBox();
            this.m_tbNotes = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.m_gbCommissioning = new System.Windows.Forms.GroupBox();
            this.dalleRexHeader1 = new DalleRex.CommonLib.DalleRexHeader();
            this.m_propControl = new DalleRex.CommonLib.PropertiesControl();
            this.m_gbLogger.SuspendLayout();
            this.m_gbLoggerDetails.SuspendLayout();
            this.SuspendLayout();
            //
            //m_btnRun
            //
            this.m_btnRun.AccessibleDescription = null;
            this.m_btnRun.AccessibleName = null;
            resources.ApplyResources(this.m_btnRun, "m_btnRun");
            this.m_btnRun.BackgroundImage = null;
            this.m_btnRun.Font = null;
            this.m_btnRun.Name = "m_btnRun";
            this.m_btnRun.Click += new System.EventHandler(this.m_btnRun_Click);
            //
            //m_gbLogger
            //
            this.m_gbLogger.AccessibleDescription = null;
            this.m_gbLogger.AccessibleName = null;
            resources.ApplyResources(this.m_gbLogger, "m_gbLogger");
            this.m_gbLogger.BackgroundImage = null;
            this.m_gbLogger.Controls.Add(this.m_btnResult);
            this.m_gbLogger.Controls.Add(this.m_btnRun);
            this.m_gbLogger.Font = null;
            this.m_gbLogger.Name = "m_gbLogger";
            this.m_gbLogger.TabStop = false;
            //
            //m_btnResult
            //
            this.m_btnResult.AccessibleDescription = null;
            this.m_btnResult.AccessibleName = null;
            resources.ApplyResources(this.m_btnResult, "m_btnResult");
            this.m_btnResult.BackgroundImage = null;
            this.m_btnResult.Font = null;
            this.m_btnResult.Name = "m_btnResult";
            this.m_btnResult.Click += new System.EventHandler(this.m_btnResult_Click);
            //
            //m_gbLoggerDetails
            //
            this.m_gbLoggerDetails.AccessibleDescription = null;
            this.m_gbLoggerDetails.AccessibleName = null;
            resources.ApplyResources(this.m_gbLoggerDetails, "m_gbLoggerDetails");
            this.m_gbLoggerDetails.BackgroundImage = null;
            this.m_gbLoggerDetails.Controls.Add(this.m_tbPhoneNumber);
            this.m_gbLoggerDetails.Controls.Add(this.m_tbNotes);
            this.m_gbLoggerDetails.Controls.Add(this.label2);
            this.m_gbLoggerDetails.Controls.Add(this.label1);
            this.m_gbLoggerDetails.Controls.Add(this.m_gbCommissioning);
            this.m_gbLoggerDetails.Font = null;
            this.m_gbLoggerDetails.Name = "m_gbLoggerDetails";
            this.m_gbLoggerDetails.TabStop = false;
            //
            //m_tbPhoneNumber
            //
            this.m_tbPhoneNumber.AccessibleDescription = null;
            this.m_tbPhoneNumber.AccessibleName = null;
            resources.ApplyResources(this.m_tbPhoneNumber, "m_tbPhoneNumber");
            this.m_tbPhoneNumber.BackgroundImage = null;
            this.m_tbPhoneNumber.Font = null;
            this.m_tbPhoneNumber.Name = "m_tbPhoneNumber";
            this.m_tbPhoneNumber.ReadOnly = true;
            this.m_tbPhoneNumber.TabStop = false;
            //
            //m_tbNotes
            //
            this.m_tbNotes.AccessibleDescription = null;
            this.m_tbNotes.AccessibleName = null;
            resources.ApplyResources(this.m_tbNotes, "m_tbNotes");
            this.m_tbNotes.BackgroundImage = null;
            this.m_tbNotes.Font = null;
            this.m_tbNotes.Name = "m_tbNotes";
            this.m_tbNotes.ReadOnly = true;
            this.m_tbNotes.TabStop = false;
            //
            //label2
            //
            this.label2.AccessibleDescription = null;
            this.label2.AccessibleName = null;
            resources.ApplyResources(this.label2, "label2");
            this.label2.Font = null;
            this.label2.Name = "label2";
            //
            //label1
            //
            this.label1.AccessibleDescription = null;
            this.label1.AccessibleName = null;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Font = null;
            this.label1.Name = "label1";
            //
            //m_gbCommissioning
            //
            this.m_gbCommissioning.AccessibleDescription = null;
            this.m_gbCommissioning.AccessibleName = null;
            resources.ApplyResources(this.m_gbCommissioning, "m_gbCommissioning");
            this.m_gbCommissioning.BackgroundImage = null;
            this.m_gbCommissioning.Font = null;
            this.m_gbCommissioning.Name = "m_gbCommissioning";
            this.m_gbCommissioning.TabStop = false;
            //
            //dalleRexHeader1
            //
            this.dalleRexHeader1.AccessibleDescription = null;
            this.dalleRexHeader1.AccessibleName = null;
            resources.ApplyResources(this.dalleRexHeader1, "dalleRexHeader1");
            this.dalleRexHeader1.BackgroundImage = null;
            this.dalleRexHeader1.Font = null;
            this.dalleRexHeader1.LabelText = "";
            this.dalleRexHeader1.Name = "dalleRexHeader1";
            this.dalleRexHeader1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            //
            //m_propControl
            //
            this.m_propControl.AccessibleDescription = null;
            this.m_propControl.AccessibleName = null;
            resources.ApplyResources(this.m_propControl, "m_propControl");
            this.m_propControl.BackgroundImage = null;
            this.m_propControl.DockFillPages = false;
            this.m_propControl.Font = null;
            this.m_propControl.Name = "m_propControl";
            this.m_propControl.SelectedPage = null;
            this.m_propControl.TreeWidth = 150;
            //
            //XiLogLoggerSiteStatus
            //
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.m_propControl);
            this.Controls.Add(this.dalleRexHeader1);
            this.Controls.Add(this.m_gbLoggerDetails);
            this.Controls.Add(this.m_gbLogger);
            this.Font = null;
            this.Name = "XiLogLoggerSiteStatus";
            this.Load += new System.EventHandler(this.XiLogLoggerSiteStatus_Load);
            this.Closed += new System.EventHandler(this.XiLogLoggerSiteStatus_Closed);
            this.m_gbLogger.ResumeLayout(false);
            this.m_gbLoggerDetails.ResumeLayout(false);
            this.m_gbLoggerDetails.PerformLayout();
            this.ResumeLayout(false);
        }

		#endregion

		#region Loading

		/// <summary>
		/// Scans the assembly that defines IStatus and creates an instance of every type whose
		/// interfaces include IStatus. Activator.CreateInstance needs a public parameterless
		/// constructor. In a non-Local mode a page reporting IsSerialOnly is dropped, while in
		/// Local mode it is kept. Kept pages appear in the tree in the order the assembly lists
		/// them.
		/// </summary>
		private void LoadObjects()
		{
			Type myType = typeof(IStatus);
			System.Reflection.TypeFilter myFilter = new TypeFilter(MyInterfaceFilter);
			
			Assembly asm = Assembly.GetAssembly(myType);
			Type[] types = asm.GetTypes();
			foreach (Type t in types)
			{
				// The filter compares each interface's string form with IStatus's full name, so
				// only IStatus itself matches.
				Type[] i=t.FindInterfaces(myFilter,myType.FullName);
				Boolean bComms = true;
				foreach (Type it in i)
				{
					// Reset for each interface so one skipped match doesn't carry over.
					bComms = true;
					if (it == myType)
					{
						Object o = Activator.CreateInstance(t);

						IStatus s = o as IStatus;
						if (s != null)
						{
							// *** Remote mode we don't want the local only pages ***
							if (m_ConnectionMode !=XiLogLoggerPlugIn.ConnectionMode.Local)
							{
								// *** Skip local only tabs ***
								if (s.IsSerialOnly)
								{
									bComms=false;
								}
							}
							if (bComms)
							{
								// Only UserControls are kept because LoadPages adds each page to
								// the tree as a Control.
								if (o is System.Windows.Forms.UserControl)
								{
									// Every page shares this form's logger and properties object,
									// so what UploadThread fills in is what the pages read.
									s.Logger		= this.Logger;
									s.Properties	= m_LoggerProp;
									s.ParentObject = this;
									s.ConnectionMode = m_ConnectionMode;
									m_IStatusList.Add(s);
								}
							}
						}
					}
				}
			}
		}
		// delegate used for interface filter
		public bool MyInterfaceFilter(Type typeObj, Object criteriaObj)
		{
			// Type.ToString gives the full name for a non-generic type, matching the FullName
			// passed as criteria.
			if(typeObj.ToString() == criteriaObj.ToString())
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// SaveRemote stays false unless a remote database is in use and the config says to save
        /// remotely. The value is pushed to every page here and decides where SaveToDatabase and
        /// NeedsSaving look.
        /// </summary>
        private void XiLogLoggerSiteStatus_Load(object sender, EventArgs e)
        {
            if (DalleRex.Logger.XiLog.UI.XiLogLoggerPlugIn.UsingRemoteDatabase())
            {
                m_SaveRemote = DalleRex.CommonData.LoggerConfig.SaveRemote();
            }

            if (ConnectionMode != XiLogLoggerPlugIn.ConnectionMode.Local)
            {
                DisableRemoteOperations();
            }

            // *** Sook the remote/local setting to the ststus controls 
            foreach (IStatus s in m_IStatusList)
            {
                s.SaveRemote = m_SaveRemote;
            }
        }

        #region Disable local only controls

        private void DisableRemoteOperations()
        {
            // Only the signal strength control is hidden; it is the control that needs a local
            // connection.
            m_signalStrength.Visible = false;            
        }
        #endregion
        /// <summary>
        /// Undoes the constructor's change by re-enabling remote SMS processing, and re-enables the
        /// static menu item. The selected page's text is stored under "Status"/"SelectedPage",
        /// which LoadPages reads to reselect it next time.
        /// </summary>
        private void XiLogLoggerSiteStatus_Closed(object sender, System.EventArgs e)
        {
            XiLogLoggerPlugIn.m_mnuSiteProgram.Enabled = true;
            m_SourcePlugIn.ProcessRemoteSMS = true;
            if (m_propControl.SelectedPage!=null)
            {
                DalleRex.Logger.XiLog.DB.XiLogConfig.SaveRegistyItem("Status", "SelectedPage", m_propControl.SelectedPage.Text);
            }
		}
		#endregion		
	
		#region Properties

        /// <summary>
        /// Created on first read if still null, so callers never get null.
        /// </summary>
        public Valmebex.Logger.XiLog.HW.Properties.XiLogProperties Properties
        {
            get
            {
                if (m_LoggerProp == null)
                {
                    m_LoggerProp =new Valmebex.Logger.XiLog.HW.Properties.XiLogProperties();
                }
                return m_LoggerProp;
            }
            set
            {
                m_LoggerProp = value;
            }
        }
		public Valmebex.Logger.XiLog.HW.XiLogLogger Logger
		{
			get
			{
				return m_Logger;
			}
		}
        public XiLogLoggerPlugIn.ConnectionMode ConnectionMode
        {
            get
            {
                return m_ConnectionMode;
            }
            set
            {
                m_ConnectionMode = value;
            }
        }
		#endregion

		#region Downloader	

        private Valmebex.Utilities.ProgressForm m_ProgressDialog = null;
		/// <summary>
		/// Does nothing while no progress dialog exists.
		/// </summary>
		private void Increment(string msg)
		{
			if (m_ProgressDialog != null)
			{
				m_ProgressDialog.Increment(msg);
			}
		}

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so the dialog is closed from that thread
        /// once the background thread sets the flag.
        /// </summary>
        private System.Windows.Forms.Timer m_UploadTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Written by UploadThread in its finally block and polled by m_UploadTimer_Tick.
        /// </summary>
        private bool m_UploadComplete = false;
        private bool m_SaveRemote = false;
        public bool SaveRemote
        {
            get
            {
                return m_SaveRemote;
            }
        }
		/// <summary>
		/// Runs on the thread started by Upload. In Local mode it first connects; otherwise the
		/// logger is taken as already connected. In Local mode it makes eight Increment calls
		/// (connecting, connected, name, host number, notes, commissioning, channels, finishing),
		/// matching MaxItems of 8. Any exception is logged, not rethrown, and the finally block
		/// still disconnects and closes the dialog.
		/// </summary>
		public void UploadThread()
		{
			try
			{
				Boolean bNeedSave		= false;
				// *** Either
				// 1: Connect locally 
				if (m_ConnectionMode == XiLogLoggerPlugIn.ConnectionMode.Local)
				{
					// *** Connect ***
					Increment(XiLogLoggerUIResources.GetResourceString("srConnecting"));

					// A failed connect throws at once, so nothing below runs.
					if (Logger.Connect() == true)
					{
						m_signalStrength.Logger = Logger;
					}
					else
					{
						throw new Exception(XiLogLoggerUIResources.GetResourceString("srFailedToConnect"));
					}
				}
				// 2: The logger is in the connected state so we can just retrun the values

				// *** Connected ***
				Increment(XiLogLoggerUIResources.GetResourceString("srConnected"));

				// Properties are filled from the logger before the name check so NeedsSaving
				// compares current data.
				Properties.UploadLoggerInfo(Logger);

				// *** Check for duplication of data ***	
				string loggerName = Logger.GetLoggerName();
				Increment(XiLogLoggerUIResources.GetResourceString("srName") + " : " + loggerName);	
			
				// May rename the logger or the properties, and returns true when the site isn't
				// yet stored.
				bNeedSave = NeedsSaving(bNeedSave, loggerName);

				// *** Log Host Number ***
				Increment(XiLogLoggerUIResources.GetResourceString("srHostNumber") + " : " + Properties.HostNumber1);
								
				// *** Notes ***
				Properties.GetLoggerNotes(Logger);
				Increment(Properties.Notes);

				// *** Commissioning ***
                if (m_Commissioning.GetMode() == true)
				{
					Increment(XiLogLoggerUIResources.GetResourceString("srCommissioningModeOn"));
				}
				else
				{
					Increment(XiLogLoggerUIResources.GetResourceString("srCommissioningModeOff"));
				}

				// *** Channels ***
				Properties.UploadChannels(Logger);
				Increment(XiLogLoggerUIResources.GetResourceString("srChannels"));

				// Read after the channel upload and shown in the signal strength control.
				m_signalStrength.SignalStrength = Logger.GetSignalStrength(); //'Set the signal strength display

				// *** Save to Database ***
				if (bNeedSave)
				{
					// The site is saved before the pages upload, so pages run against a stored
					// site.
					SaveToDatabase();
				}

                // Each page's Upload runs on this background thread, after the shared properties
                // are filled.
                foreach (IStatus s in m_IStatusList)
                {
                    s.Upload();
                }

				Increment(XiLogLoggerUIResources.GetResourceString("srFinishing"));
			}
			catch (Exception ex1)
			{
				XiLogLoggerPlugIn.LogError(this, ex1);
			}
			finally
			{
				// *** Disconnect ***
				XiLogLoggerPlugIn.Disconnect(Logger);
				// Set after disconnecting; the next timer tick stops the timer and closes the
				// dialog.
				m_UploadComplete = true;

				// The cancel handler is removed before closing, as the timer tick also does.
				m_ProgressDialog.evtCancel -= new Valmebex.Utilities.ProgressForm.Cancel(m_ProgressDialog_evtCancel);
				m_ProgressDialog.CloseEx();
			}
		}
		/// <summary>
		/// Remote saves send an XML document built from Properties; local saves go to the plug-in's
		/// database.
		/// </summary>
		private void SaveToDatabase()
		{
            if (this.SaveRemote == true)
            {
                DalleRex.Logger.XiLog.DB.XiLogConfig oConfig = new DalleRex.Logger.XiLog.DB.XiLogConfig();
                XiLogLoggerPlugIn.RemoteDatabase.SaveSite(oConfig.CreateXmlDoc(Properties));
            }
            else
            {
                DalleRex.Logger.XiLog.DB.XiLogConfig.Save(Properties, XiLogLoggerPlugIn.Database);
            }
		}

		/// <summary>
		/// For an existing site with a stored name, a logger name that differs apart from case
		/// leads to a question. Yes writes the stored name to the logger; No takes the logger's
		/// name. For a new site or an empty stored name, the logger's name is used. If the site
		/// then isn't found, the result is true. In the local case the name is replaced first by
		/// HostNumber1, or by the logger name when HostNumber1 is empty. Example: stored "SiteA",
		/// logger "SITEA" gives no question.
		/// </summary>
		private bool NeedsSaving(Boolean needsSaving, string loggerName)
		{
			// *** Changed name ***
			if (Properties.Name.Length > 0 && (m_New==false))
			{
				// *** Has name changed ***
				if (string.Compare(Properties.Name, loggerName, true) != 0) 
				{
                    // Invoke runs the message box on the UI thread and blocks this background
                    // thread until the user answers.
                    if ((DialogResult)Invoke(new Func<DialogResult>(delegate { return MessageBox.Show(this, string.Format(XiLogLoggerUIResources.GetResourceString("srErrDatabaseNameLoggerName"), Properties.Name, loggerName), XiLogLoggerUIResources.GetErrorTitle(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1); })) == DialogResult.Yes)
					{	//'change logger
                        Logger.SetLoggerName(Properties.Name);
                    }
                    else
                    {
						Properties.Name = loggerName; // Use logger name
					}
				}
			}
			else
			{
				Properties.Name = loggerName; // Use logger name
			}

            if (this.SaveRemote == true)
            {
                if (!XiLogLoggerPlugIn.RemoteDatabase.SiteExists(Properties.Name))
                {
                    needsSaving = true;
                }
            }
            else if (!DalleRex.Logger.XiLog.DB.XiLogConfig.Exists(Properties.Name, XiLogLoggerPlugIn.Database))
            {
                if (Properties.HostNumber1.Length > 0)
                {
                    Properties.Name = Properties.HostNumber1;
                }
                else
                {
                    Properties.Name = loggerName;
                }

                needsSaving = true;
            }


			return needsSaving;
		}

        private Boolean m_New = false;
        /// <summary>
        /// Unless the mode is Remote, it uploads behind a modal progress dialog; in Remote mode it
        /// only hides the signal strength control. In both cases the pages then get PostInit and
        /// LoadPages builds the tree. It always returns true.
        /// </summary>
        public bool Upload()
        {
            // *** Don;t upload if a remote connection ***
            if (m_ConnectionMode ==
                DalleRex.Logger.XiLog.UI.XiLogLoggerPlugIn.ConnectionMode.Remote)
            {
                // *** Nothing to upload ***
                DisableRemoteOperations();   // Disable local only commands                
            }
            else
            {
                // *** Get all the unit properties ***
                m_ProgressDialog = new Valmebex.Utilities.ProgressForm();

                // Cleared before the thread starts so a flag left over from an earlier upload
                // doesn't close the new dialog at once.
                m_UploadComplete = false;

                m_ProgressDialog.SubTitleOnOff = false;
                m_ProgressDialog.Title = XiLogLoggerUIResources.GetResourceString("srUploading");
                m_ProgressDialog.evtCancel += new Valmebex.Utilities.ProgressForm.Cancel(m_ProgressDialog_evtCancel);

                // Cleared before each upload.
                Properties.Cancel = false;

                // Fire off the background thread
                Thread t = new Thread(new ThreadStart(this.UploadThread));
                // The page tree stays hidden while the background thread fills the shared
                // properties.
                this.m_propControl.Visible = false;
                t.Start();

                // number of updates
                m_ProgressDialog.MaxItems = 8;
                m_UploadTimer.Start();
                // Blocks here, while the modal message loop still runs timer ticks and the Invoke
                // calls from NeedsSaving, until the thread, the timer or a cancel closes the
                // dialog.
                m_ProgressDialog.ShowDialog();

                this.m_propControl.Visible = true;
            }
            
            // After upload.
            foreach (IStatus s in m_IStatusList)
            {
                s.PostInit();
            }
            // Runs after PostInit so pages are set up before being added and selected.
            LoadPages();
            return true;
        }
        /// <summary>
        /// On cancel the dialog is closed if still visible, which lets ShowDialog in Upload return.
        /// </summary>
        private void m_ProgressDialog_evtCancel()
        {
            if (m_ProgressDialog != null)
            {
                if (m_ProgressDialog.Visible == true)
                {
                    m_ProgressDialog.evtCancel -= new Valmebex.Utilities.ProgressForm.Cancel(m_ProgressDialog_evtCancel);
                    m_ProgressDialog.CloseEx();
                }
            }
        }

		public void DatabaseLoaded()
		{
			// *** The XML file or database is loaded in ***

		}
		#endregion

		#region Events
        /// <summary>
        /// The thread culture is set to en-GB while the selected page runs and shows its result,
        /// and is restored in finally even after an error. If the selected page is not an IStatus,
        /// nothing happens.
        /// </summary>
        private void m_btnRun_Click(object sender, System.EventArgs e)
        {
            System.Globalization.CultureInfo oldCurrent = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // *** Force the language to English to prevent mixed format strings when formatting double ***
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");

                IStatus oStatus = this.m_propControl.SelectedPage as IStatus;
                if (oStatus != null)
                {
                    oStatus.Run();
                    oStatus.ShowResult();
                }
            }
            catch (Exception ex1)
            {
                XiLogLoggerPlugIn.LogError(this, ex1);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = oldCurrent;
            }
        }

        /// <summary>
        /// Shows the selected page's last result without running it again.
        /// </summary>
        private void m_btnResult_Click(object sender, System.EventArgs e)
        {
            try
            {
                IStatus oStatus = this.m_propControl.SelectedPage as IStatus;
                if (oStatus != null)
                {
                    oStatus.ShowResult();
                }
            }
            catch (Exception ex1)
            {
                XiLogLoggerPlugIn.LogError(this, ex1);
            }
        }
		#endregion

		#region Thread

		/// <summary>
		/// Polls the completion flag once a second; the first tick that sees it stops the timer and
		/// closes the dialog.
		/// </summary>
		private void m_UploadTimer_Tick(object sender, System.EventArgs e)
		{ 
			if (m_UploadComplete == true)
			{
				m_UploadTimer.Stop();             
				
				m_ProgressDialog.evtCancel -= new Valmebex.Utilities.ProgressForm.Cancel(m_ProgressDialog_evtCancel);
				m_ProgressDialog.CloseEx();
			}
		}

		#endregion

        /// <summary>
        /// Must run after InitializeComponent because sizes and positions come from designer
        /// controls. The commissioning control fills its group box less 30 wide and 20 high. The
        /// signal strength control sits 10 pixels left of the result button and 2 pixels below its
        /// bottom edge.
        /// </summary>
        private void LoadMyControls()
        {
            m_Commissioning = new Status.Commissioning();
            m_signalStrength = new Status.SignalStrengthCtrl();

            //
            //dalleRexHeader1
            //
            this.dalleRexHeader1.LabelText = XiLogLoggerUIResources.GetResourceString("srStatus");

            //
            //m_Commissioning
            //
            this.m_Commissioning.Enabled = true;
            this.m_Commissioning.Location = new System.Drawing.Point(5, 15);
            this.m_Commissioning.Name = "m_Commissioning";
            this.m_Commissioning.Size = new System.Drawing.Size(this.m_gbCommissioning.Size.Width - 30, this.m_gbCommissioning.Size.Height - 20);
            this.m_Commissioning.Visible = true;
            this.m_Commissioning.ConnectionMode = this.m_ConnectionMode;

            // Shares the same logger and properties object as the status pages; m_LoggerProp is
            // already set by the constructor.
            this.m_Commissioning.Logger = this.Logger;
            this.m_Commissioning.Properties = this.m_LoggerProp;
            this.m_Commissioning.ParentObject = this;

            //
            //m_signalStrength
            //
            this.m_signalStrength.Font = this.Font;
            this.m_signalStrength.Location = new System.Drawing.Point(this.m_btnResult.Location.X - 10, this.m_btnResult.Location.Y + this.m_btnResult.Size.Height + 2);
            this.m_signalStrength.Name = "m_signalStrength";
            this.m_signalStrength.Size = new System.Drawing.Size(100, 200);
            this.m_signalStrength.Visible = true;

            this.m_gbCommissioning.Controls.Add(this.m_Commissioning);
            this.m_gbLogger.Controls.Add(this.m_signalStrength);

            this.Controls.Add(this.m_propControl); // **** must add last or won't fit form ****
        }
        public int SignalStrength
        {
            get
            {
                return m_signalStrength.SignalStrength;
            }
            set
            {
                m_signalStrength.SignalStrength = value;
            }
        }
		#region PlugIn

		private XiLogLoggerPlugIn m_SourcePlugIn = null;
        /// <summary>
        /// Filled by LoadObjects; its order is the order pages are added to the tree.
        /// </summary>
        private ArrayList m_IStatusList = new ArrayList();

        public DalleRex.PlugIn.IPlugBI SrcPlugIn
        {
            get
            {
                return m_SourcePlugIn;
            }
        }

		#region Pages
		/// <summary>
		/// Bindings are cleared before adding, since a second binding to the same Text property
		/// would throw. Pages are added only when no category with the site's name exists, so a
		/// repeated call doesn't add them twice. Errors are logged.
		/// </summary>
		public void LoadPages()
		{
            //
            //m_gbLoggerDetails
            //	
            m_tbPhoneNumber.DataBindings.Clear();
            m_tbPhoneNumber.DataBindings.Add("Text", Properties, "PhoneNumber");
            m_tbNotes.DataBindings.Clear();
            m_tbNotes.DataBindings.Add("Text", Properties, "Notes");

            try
            {
                TreeNode loggerNode = this.m_propControl.GetCategoryNode(Properties.Name);
                if (loggerNode == null)
                {
                    //
                    //Logger Category
                    //
                    loggerNode = this.m_propControl.AddCategory(Properties.Name);

                    foreach (Interfaces.IStatus status in this.m_IStatusList)
                    {
                        if (status is Control)
                        {
                            bool enableStatusPage = true;
                            // The pressure auto-calibration page is shown only if at least one
                            // analogue channel has a TRANSDUCER sensor.
                            if (status is DalleRex.Logger.XiLog.UI.Status.PressureAutoCal)
                            {
                                enableStatusPage = false;
                                foreach (Valmebex.Logger.XiLog.HW.Properties.AnalogueChannelProperties prop in Properties.AnalogueChannels)
                                {
                                    if (((Valmebex.Logger.XiLog.HW.Sensors.AnalogueSensorType)prop.Sensor.SensorType).SensorType == Valmebex.Logger.XiLog.HW.Sensors.AnalogueSensorType.AnalogueType.TRANSDUCER)
                                    {
                                        enableStatusPage = true;
                                    }
                                }
                            }
                            switch (m_ConnectionMode)
                            {
                                // Any mode other than Remote is handled as Local and gets every
                                // enabled page.
                                default:
                                case DalleRex.Logger.XiLog.UI.XiLogLoggerPlugIn.ConnectionMode.Local:
                                    if (enableStatusPage)
                                    {
                                        this.m_propControl.AddPage(loggerNode, (Control)status);
                                    }
                                    break;
                                case DalleRex.Logger.XiLog.UI.XiLogLoggerPlugIn.ConnectionMode.Remote:
                                    // Remote mode also leaves out serial-only pages.
                                    if (!status.IsSerialOnly && enableStatusPage)
                                    {
                                        this.m_propControl.AddPage(loggerNode, (Control)status);
                                    }
                                    break;
                            }
                        }
                    }
                }
                // The current values page is the default selection, replaced by the saved page
                // when that name resolves to a UserControl.
                Control selectedStatusPage = this.m_propControl.GetPageNode(XiLogLoggerUIResources.GetResourceString("srCurrentValues"));

                //Get default page from registry
                string selectedPageName = DalleRex.Logger.XiLog.DB.XiLogConfig.GetRegistyItem("Status", "SelectedPage");
                if (selectedPageName != null)
                {
                    UserControl selectedPage = this.m_propControl.GetPageNode(selectedPageName) as UserControl;
                    if (selectedPage != null)
                    {
                        selectedStatusPage = selectedPage;
                    }
                }

                if (selectedStatusPage != null)
                {
                    this.m_propControl.SelectedPage = selectedStatusPage as UserControl;
                }
            }
            catch (Exception err)
            {
                XiLogLoggerPlugIn.LogError(this, err);
            }
		}
		#endregion

		#region IPlugInForm Members
        DalleRex.PlugIn.IPlugBI DalleRex.PlugIn.IPlugInForm.SourcePlugIn
		{
			get
			{
				return m_SourcePlugIn;
			}
		}
        /// <summary>
        /// This form stays open after the host creates it.
        /// </summary>
        bool DalleRex.PlugIn.IPlugInForm.CloseAfterCreate
		{
			get
			{
				return false;
			}
		}
        /// <summary>
        /// The form adds no status bar panels, toolbars or property pages to the host.
        /// </summary>
        DalleRex.PlugIn.PWStatusBarPanel[] DalleRex.PlugIn.IPlugInForm.StatusBarPanels
		{
			get
			{
				return null;
			}
		}
        DalleRex.PlugIn.PWToolBar[] DalleRex.PlugIn.IPlugInForm.ToolBars
		{
			get
			{
				return null;
			}
		}
        DalleRex.PlugIn.PWTabPage[] DalleRex.PlugIn.IPlugInForm.PropertyPages
		{
			get
			{
				return null;
			}
		}
		#endregion
		#endregion
	}
}
