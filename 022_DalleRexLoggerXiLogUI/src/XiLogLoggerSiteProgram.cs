/*
 * Provides a window for editing one logger site's configuration as a tree of property pages. It
 * can read the configuration from the logger (Upload), write it back (Download Changes or Download
 * All), and load or save it through the database. All pages share one XiLogProperties object and
 * one logger. The property object's step, complete and failed events drive a modal progress
 * dialog. During an upload, a two-second timer rebuilds the pages once a completion flag is set.
 * In Remote mode the plug-in stops processing remote SMS while the form is open, and Upload and
 * Download All are disabled.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Valmebex.Utilities;

using DalleRex.DataBaseLibrary;
using DalleRex.Logger.XiLog.DB;
using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;
using DalleRex.Logger.XiLog.UI.Interfaces;
using DalleRex.Logger.XiLog.UI.Program;
using DalleRex.Logger.XiLog.UI.Status;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.PlugIn;

namespace DalleRex.Logger.XiLog.UI
{
  public class XiLogLoggerSiteProgram : Form, IPlugInForm, IXiLogForm, IUpdate
	{
    #region Delegate Declarations

    /// <summary>
    /// Parameterless callback raised by RefreshPages after the visible pages have been redrawn.
    /// </summary>
    public delegate void RefreshData();

    #endregion Delegate Declarations

    #region Events

    /// <summary>
    /// Raised at the end of RefreshPages; RefreshPages checks for null, so having no subscriber is
    /// allowed.
    /// </summary>
    public event RefreshData evtRefreshData;

    #endregion Events

    #region Variable Declarations

    private XiLogLoggerPlugIn.ConnectionMode m_enConnectionMode;
    private XiLogLogger m_objLogger;
    private XiLogProperties m_objLoggerProperties;
    private XiLogLoggerPlugIn m_objSourcePlugIn;
    /// <summary>
    /// Page controls in tree order: six fixed pages, then digital channel pages, then analogue
    /// ones. RefreshPages casts each entry to UserControl and SetupPages casts it to IProgram, so
    /// every entry must be both.
    /// </summary>
    private ArrayList m_arlPages = new ArrayList();

    /// <summary>
    /// The root node is created once and reused; LoadPages removes and recreates the channel nodes
    /// on each rebuild.
    /// </summary>
    private TreeNode m_trnRoot;
    private TreeNode m_trnChannels;
    private TreeNode m_trnChannelD;
    private TreeNode m_trnChannelA;

    /// <summary>
    /// The ClockSerial page from the latest LoadPages; UpdateClock pushes its values into
    /// Properties before a download.
    /// </summary>
    private ClockSerial m_objClockSerial;
    /// <summary>
    /// Save returns without saving while this is false. The Save button, DatabaseLoaded and a
    /// completed local upload set it; nothing here clears it.
    /// </summary>
    private bool m_blnCanAutoSave;
    private System.Windows.Forms.Button m_btnUpload;
    private System.Windows.Forms.Button m_btnDownloadChanges;
    private System.Windows.Forms.Button m_btnDownloadAll;
    private System.Windows.Forms.Button m_btnSave;
    private System.Windows.Forms.Button m_btnLoad;
    private SignalStrengthCtrl m_objSignalStrength;
    /// <summary>
    /// Ticks every two seconds while the upload dialog is open, polling m_blnUploadComplete.
    /// </summary>
    private Timer m_objUploadTimer = new Timer();
    private bool m_blnUploadComplete = false;
    /// <summary>
    /// Goes up once per timer tick and down once per upload step, never below zero. If no step
    /// arrives for 11 ticks (about 22 seconds), it passes 10 and Cancel becomes available.
    /// </summary>
    private int m_intUploadCounts;

    #endregion Variable Declarations

		#region Constructors

    /// <summary>
    /// Builds the form but no pages; LoadPages fills the tree. A null a_objProperties is replaced
    /// by a new, empty XiLogProperties.
    /// </summary>
    public XiLogLoggerSiteProgram(XiLogLoggerPlugIn a_objSrcPI, 
      XiLogLoggerPlugIn.ConnectionMode a_enMode, XiLogLogger a_objLogger, 
      XiLogProperties a_objProperties)
		{
      m_objSourcePlugIn = a_objSrcPI;
      m_enConnectionMode = a_enMode;
      m_objLogger = a_objLogger;
      if (m_enConnectionMode == XiLogLoggerPlugIn.ConnectionMode.Remote)
      {
        // Restored to true in XiLogLoggerSiteProgram_Closed.
        m_objSourcePlugIn.ProcessRemoteSMS = false;
      }

      if (a_objProperties == null)
      {
        m_objLoggerProperties = new XiLogProperties();
      }
      else
      {
        m_objLoggerProperties = a_objProperties;
      }

      m_objUploadTimer.Interval = 2*1000;
      m_objUploadTimer.Tick += new EventHandler(m_UploadTimer_Tick);

      InitializeComponent();

      // Must follow InitializeComponent, because it positions a control relative to m_gpDownload
      // and adds it to m_gpLogger.
      LoadMyControls();

      Text = XiLogRes.GetResourceString("srXiLogLogger") + " - " + 
        XiLogRes.GetResourceString("srProgam");

      if (m_enConnectionMode == XiLogLoggerPlugIn.ConnectionMode.Local)
      {
        Text = Text + " (" + XiLogRes.GetResourceString("srLocal") + ")";
      }
      else
      {
        Text = Text + " (" + XiLogRes.GetResourceString("srRemote") + ")";
      }
    }
  
		#endregion Constructors

    #region Event Handlers

    /// <summary>
    /// Clears dirty flags so the configuration as opened counts as unchanged, meaning Download
    /// Changes sends only later edits. Then subscribes to the property object's events.
    /// </summary>
    private void XiLogLoggerSiteProgram_Load(object sender, EventArgs e)
    {
      if (m_enConnectionMode == XiLogLoggerPlugIn.ConnectionMode.Local)
      {
        m_objSignalStrength.Logger = Logger;
      }
      else
      {
        DisableRemoteOperations();
      }

      Properties.ClearDirtyFlags();

      AddXiLogEvents();
    }

    /// <summary>
    /// Subscriptions belong to the current Properties object, so this must run again whenever
    /// Properties is replaced, as m_btnLoad_Click does.
    /// </summary>
    private void AddXiLogEvents()
    {
      m_objLoggerProperties.evtFailed += 
        new FailEvent(m_LoggerProp_evtFailed);
      m_objLoggerProperties.evtUploadStep += 
        new MessageEvent(m_LoggerProp_evtUploadStep);
      m_objLoggerProperties.evtUploadComplete += 
        new UploadEvent(m_LoggerProp_evtUploadComplete);
      m_objLoggerProperties.evtPropertyChanged += 
        new PropertyChanged(m_LoggerProp_evtPropertyChanged);
    }

    /// <summary>
    /// Labels the root "Name (LoggerType)"; for example, name S and type T give "S (T)". Does
    /// nothing before LoadPages creates the root.
    /// </summary>
    private void SetRootName()
    {
      if (m_trnRoot != null)
      {
        m_trnRoot.Text = string.Format("{0} ({1})", Properties.Name, 
          Properties.LoggerType);
      }
    }

    /// <summary>
    /// If the site picker is cancelled, nothing changes. Otherwise Properties is replaced from the
    /// database, the pages are rebuilt and events are resubscribed, in that order.
    /// </summary>
    private void m_btnLoad_Click(object sender, EventArgs e)
    {
      try
      {
        string strSite = "";
        if (new LoadSiteFrm(XiLogConfig.XILOG_LOGGER_FAMILY).GetSite(
          ref strSite, XiLogLoggerPlugIn.Database.DataBaseLocation))
        {
          Properties = XiLogConfig.Load(XiLogLoggerPlugIn.Database, strSite);
          LoadPages();
          AddXiLogEvents();
        }
      }
      catch (Exception ex)
      {
        XiLogLoggerPlugIn.LogError(this, ex);
      }
    }


    /// <summary>
    /// The sanity check, which may prompt and may set Name, runs before the m_blnCanAutoSave test,
    /// so its prompts can appear even when no save follows.
    /// </summary>
    private void Save(bool checkValuesFirst)
    {
      if (checkValuesFirst && !SanityCheckValues())
      {
        return;
      }
      if (!m_blnCanAutoSave)
      {
        return;
      }

      try
      {
        bool blnSavedRemote = false;

        if (XiLogLoggerPlugIn.UsingRemoteDatabase())
        {
          // Stays false unless a remote database is in use and SaveRemote succeeds; otherwise the
          // local database path below is taken.
          blnSavedRemote = LoggerConfig.SaveRemote();
        }

        if (blnSavedRemote)
        {
          XiLogConfig objConfig = new XiLogConfig();
          XmlDocument doc = objConfig.CreateXmlDoc(Properties);

          // On the remote path, the confirmation appears only when SaveSite returns true.
          if (XiLogLoggerPlugIn.RemoteDatabase.SaveSite(doc))
          {
            MessageBox.Show(XiLogRes.GetResourceString("srSavedConfig") + 
              Properties.Name);
          }
        }
        else
        {
          XiLogConfig.Save(Properties, XiLogLoggerPlugIn.Database);
          // Relabels the root because SanityCheckValues may have changed Name.
          SetRootName();
          MessageBox.Show(XiLogRes.GetResourceString("srSavedConfig") + 
            Properties.Name);
        }
      }
      catch (Exception ex)
      {
        XiLogLoggerPlugIn.LogError(this, ex);
      }
    }

    private void m_btnSave_Click(object sender, EventArgs e)
    {
      m_blnCanAutoSave = true;
      Save(true);
    }

    /// <summary>
    /// Gives each page the mode, this form, the shared properties and the logger. An entry that is
    /// not IProgram makes the cast throw.
    /// </summary>
    private void SetupPages()
    {
      IProgram objChild;

      foreach (object frm in m_arlPages)
      {
        objChild = (IProgram)frm;

        objChild.ConnectionMode = m_enConnectionMode;
        objChild.ParentObject = this;
        objChild.Properties = m_objLoggerProperties;
        objChild.Logger = m_objLogger;
      }
    }

    /// <summary>
    /// Toggling Visible raises VisibleChanged on each shown page, so a page that reloads on that
    /// event redraws from Properties. Hidden pages are left alone.
    /// </summary>
    private void RefreshPages()
    {
      foreach (UserControl ctrl in m_arlPages)
      {
        if (ctrl.Visible)
        {
          ctrl.Visible = false;
          ctrl.Visible = true;
        }
      }

      if (evtRefreshData != null)
      {
        evtRefreshData();
      }
    }

    private void m_btnUpload_Click(object sender, EventArgs e)
    {
      Upload(true);
    }

    /// <summary>
    /// Stores the selected page name so LoadPages reselects it after the rebuild that follows the
    /// upload. Remote mode returns true without contacting the logger.
    /// </summary>
    private bool Upload(bool checkType)
    {
      bool blnResult = false;

      try
      {
        if (m_propertiesControl.SelectedPage != null)
        {
          XiLogConfig.SaveRegistyItem("Program", "SelectedPage", 
            m_propertiesControl.SelectedPage.Text);
        }

        switch (m_enConnectionMode)
        {
          case XiLogLoggerPlugIn.ConnectionMode.Local:
            {
              if (!XiLogLoggerPlugIn.Connect(Logger, this))
              {
                // A failed connect leaves blnResult false.
                break;
              }

              if (checkType)
              {
                if (!Properties.CheckLoggerType(Logger))
                {
                  // Disconnects before the prompt; this connection is already closed on the No
                  // path, which returns early and skips the Disconnect below.
                  XiLogLoggerPlugIn.Disconnect(Logger);

                  DialogResult res = ModelessMessageBox.Show(
                    XiLogRes.GetResourceString("srDoYouWantToContinue"), 
                    XiLogRes.GetErrorTitle(), 
                    MessageBoxButtons.YesNo, 
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1);
                    
                  if (res == DialogResult.Yes)
                  {
                    XiLogLoggerPlugIn.Connect(Logger, this);
                  }
                  else
                  {
                    return false;
                  }
                }
              }

              // Hidden for the upload; the timer tick shows it again once m_blnUploadComplete is
              // set.
              m_propertiesControl.Visible = false;

              m_objProgressDialog = new ProgressForm();
              m_blnUploadComplete = false;
              m_intUploadCounts = 0;

              m_objProgressDialog.SubTitleOnOff = false;
              m_objProgressDialog.Title = XiLogRes.GetResourceString(
                "srUploading");
              m_objProgressDialog.evtCancel += new 
                ProgressForm.Cancel(m_ProgressDialog_evtCancel);

              Properties.Cancel = false;

              // Started before Upload, because the tick must keep running through the modal
              // dialog's message loop.
              m_objUploadTimer.Start();

              int intTempCount = 0;
              // Fills intTempCount with the number of steps, which becomes the dialog's maximum.
              Properties.Upload(Logger, true, ref intTempCount);

              m_objProgressDialog.MaxItems = intTempCount;
              // Blocks until the cancel, complete or failed handler closes the dialog.
              m_objProgressDialog.ShowDialog();

              m_blnCanAutoSave = true;

              blnResult = true;
            }
            break;
          case XiLogLoggerPlugIn.ConnectionMode.Remote:
            blnResult = true;
            break;
          default:
            break;
        }
      }
      catch (Exception ex)
      {
        XiLogLoggerPlugIn.LogError(this, ex);
        // Lets the next timer tick, if the timer is running, rebuild and show the pages.
        m_blnUploadComplete = true;
      }

      XiLogLoggerPlugIn.Disconnect(Logger);

      return blnResult;
    }

    /// <summary>
    /// Shared by both download buttons; the sender picks Download All or Download Changes. The
    /// logger is disconnected however ProgramLogger ends.
    /// </summary>
    private void ProgramLoggerEvent(object sender, EventArgs e)
    {
      try
      {
        bool blnProgramAll = (sender == m_btnDownloadAll);
        ProgramLogger(blnProgramAll);
      }
      catch (Exception ex)
      {
        XiLogLoggerPlugIn.LogError(this, ex);
      }
      finally
      {
        XiLogLoggerPlugIn.Disconnect(Logger);
      }
    }

    private void UpdateClock()
    {
      if (m_objClockSerial != null)
      {
        m_objClockSerial.SetLoggerProperties();
      }
    }

    /// <summary>
    /// Rechecks the mode itself. Download Changes stays enabled, because its remote path sends
    /// dirty items as SMS messages.
    /// </summary>
    private void DisableRemoteOperations()
    {
      if (ConnectionMode == XiLogLoggerPlugIn.ConnectionMode.Remote)
      {
        m_btnUpload.Enabled = false;
        m_btnDownloadAll.Enabled = false;
        m_objSignalStrength.Visible = false;
      }
    }

    private void XiLogLoggerSiteProgram_Closed(object sender, EventArgs e)
    {
      // Sets the plug-in's status menu item enabled when this form closes.
      XiLogLoggerPlugIn.m_mnuStatus.Enabled = true;

      if (m_enConnectionMode == XiLogLoggerPlugIn.ConnectionMode.Remote)
      {
        m_objSourcePlugIn.ProcessRemoteSMS = true;
      }

      if (m_propertiesControl.SelectedPage != null)
      {
        XiLogConfig.SaveRegistyItem("Program", "SelectedPage", 
          m_propertiesControl.SelectedPage.Text);
      }
    }

    #endregion Event Handlers

    #region Custom Methods

    /// <summary>
    /// Places the signal-strength control 2 pixels below the download group, inside the logger
    /// group, at 105 by 180.
    /// </summary>
    private void LoadMyControls()
    {
      m_objSignalStrength = new SignalStrengthCtrl();
      m_objDalleRexHeader1.LabelText = XiLogRes.GetResourceString("srProgam");

      m_objSignalStrength.Font = Font;
      m_objSignalStrength.Location = new Point(m_gpDownload.Location.X, 
        m_gpDownload.Location.Y + m_gpDownload.Size.Height + 2);
      m_objSignalStrength.Name = "m_objSignalStrength";
      m_objSignalStrength.Size = new Size(105, 180);
      m_objSignalStrength.Visible = true;

      m_gpLogger.Controls.Add(m_objSignalStrength);
    }

    /// <summary>
    /// Public hook that allows Save to run.
    /// </summary>
    public void DatabaseLoaded()
    {
      m_blnCanAutoSave = true;
    }

    /// <summary>
    /// Rebuilds every page from the current Properties and keeps the root node. General is selected
    /// unless the registry names a page that still exists. An exception is logged and can leave the
    /// tree partly built.
    /// </summary>
    public void LoadPages()
    {
      try
      {
        UserControl ctrlSelected = null;

        foreach (UserControl ctrl in m_arlPages)
        {
          m_propertiesControl.RemovePage(ctrl);
        }
        m_arlPages.Clear();

        // All three channel nodes are nulled together so the null checks below recreate them under
        // the new count.
        if (m_trnChannels != null)
        {
          m_propertiesControl.RemoveCategory(m_trnChannels);
          m_trnChannels = null;
          m_trnChannelD = null;
          m_trnChannelA = null;
        }

        ctrlSelected = new General();
        m_arlPages.Add(ctrlSelected);
        m_objClockSerial = new ClockSerial(ConnectionMode);
        m_arlPages.Add(m_objClockSerial);
        m_arlPages.Add(new Standby());
        m_arlPages.Add(new Messages());
        m_arlPages.Add(new Events());
        m_arlPages.Add(new Alarms());

        if (m_trnRoot == null)
        {
          m_trnRoot = m_propertiesControl.AddCategory("Logger");
        }

        foreach (Control ctrl in m_arlPages)
        {
          m_propertiesControl.AddPage(m_trnRoot, ctrl);
        }

        SetRootName();

        // For example, 4 analogue and 2 digital channels give a category labelled with the
        // localized "Channels" text and " (6)".
        int intChannels = Properties.AnalogueChannels.Length + 
          Properties.DigitalChannels.Length;
        string strChannels = XiLogRes.GetResourceString("srChannels") + 
          " (" + intChannels + ")";

        if (m_trnChannels == null)
        {
          m_trnChannels = m_propertiesControl.AddCategory(strChannels, m_trnRoot);
        }

        // A sub-category exists only for a channel kind that has channels; with none at all, the
        // Channels category has no children.
        if (Properties.DigitalChannels.Length != 0)
        {
          if (m_trnChannelD == null)
          {
            m_trnChannelD = m_propertiesControl.AddCategory(
              XiLogRes.GetResourceString("srDigital"), m_trnChannels);
          }

          foreach (DigitalChannelProperties objChannel in Properties.DigitalChannels)
          {
            Channel ctrlChannel = new Channel(objChannel);
            m_propertiesControl.AddPage(m_trnChannelD, ctrlChannel);
            m_arlPages.Add(ctrlChannel);
          }
        }

        if (Properties.AnalogueChannels.Length != 0)
        {
          if (m_trnChannelA == null)
          {
            m_trnChannelA = m_propertiesControl.AddCategory(
              XiLogRes.GetResourceString("srAnalogue"), m_trnChannels);
          }

          foreach (AnalogueChannelProperties objChannel in Properties.AnalogueChannels)
          {
            Channel ctrlChannel = new Channel(objChannel);
            m_propertiesControl.AddPage(m_trnChannelA, ctrlChannel);
            m_arlPages.Add(ctrlChannel);
          }
        }

        // The saved page is looked up by its text; a missing or unmatched name keeps General
        // selected.
        string strSelectedPage = XiLogConfig.GetRegistyItem("Program", "SelectedPage");
        if (strSelectedPage != null)
        {
          UserControl ctrlPage = 
            m_propertiesControl.GetPageNode(strSelectedPage) as UserControl;
          if (ctrlPage != null)
          {
            ctrlSelected = ctrlPage;
          }
        }

        // Must run before selection, so the selected page already has its properties and logger.
        SetupPages();

        m_propertiesControl.SelectedPage = ctrlSelected;

        XiLogConfig.LoadDatabaseSpecific(Properties, XiLogLoggerPlugIn.Database);
      }
      catch (Exception ex)
      {
        XiLogLoggerPlugIn.LogError(this, ex);
      }
    }
    
    #region XiLog Events

    /// <summary>
    /// Sets Properties.Cancel, closes the dialog and nulls it so the later complete or failed
    /// handlers skip closing. m_blnUploadComplete is left as is, so the timer stops only after
    /// evtUploadComplete or evtFailed.
    /// </summary>
    private void m_ProgressDialog_evtCancel()
    {
      if (m_objProgressDialog != null)
      {
        Properties.Cancel = true;
        m_objProgressDialog.evtCancel -= new ProgressForm.Cancel(
          m_ProgressDialog_evtCancel);

        m_objProgressDialog.CloseEx();
        m_objProgressDialog = null;
      }
    }

    private void m_LoggerProp_evtPropertyChanged(bool InternalChange)
    {
      // Changes reported with InternalChange false do not redraw the pages.
      if (InternalChange)
      {
        RefreshPages();
      }
    }

    /// <summary>
    /// Disconnects, marks completion for the timer and logs with the logger as source. The finally
    /// closes the dialog even if logging throws.
    /// </summary>
    private void m_LoggerProp_evtFailed(Exception ex)
    {
      try
      {
        XiLogLoggerPlugIn.Disconnect(Logger);
        m_blnUploadComplete = true;

        if (ex != null)
        {
          XiLogLoggerPlugIn.LogError(m_objLogger, ex);
        }
      }
      finally
      {
        if (m_objProgressDialog != null)
        {
          m_objProgressDialog.evtCancel -= new ProgressForm.Cancel(
            m_ProgressDialog_evtCancel);
          m_objProgressDialog.CloseEx();
        }
        m_objProgressDialog = null;
      }
    }

    private void m_LoggerProp_evtUploadStep(string message)
    {
      try
      {
        // An upload that steps at least once per tick keeps the counter near zero, so Cancel stays
        // unavailable while progress continues.
        if (m_intUploadCounts > 0)
        {
          m_intUploadCounts--;
        }

        if (m_objProgressDialog != null)
        {
          m_objProgressDialog.Increment(message);
        }
      }
      catch (Exception ex)
      {
        XiLogLoggerPlugIn.LogError(this, ex);
      }
    }

    private void m_LoggerProp_evtUploadComplete()
    {
      try
      {
        XiLogLoggerPlugIn.Disconnect(Logger);
        m_blnUploadComplete = true;
      }
      finally
      {
        if (m_objProgressDialog != null)
        {
          m_objProgressDialog.evtCancel -= new ProgressForm.Cancel(
            m_ProgressDialog_evtCancel);
          m_objProgressDialog.CloseEx();
        }
        m_objProgressDialog = null;
      }
    }

    private void m_UploadTimer_Tick(object sender, EventArgs e)
    {
      m_intUploadCounts++;

      if (m_blnUploadComplete)
      {
        // Rebuilds the pages because the uploaded configuration may have a different number of
        // channels, then redraws them.
        LoadPages();
        RefreshPages();

        m_objUploadTimer.Stop();
        m_intUploadCounts = 0;

        m_propertiesControl.Visible = true;

        m_objSignalStrength.SignalStrength = Properties.SignalStrengthEx;
      }

      if (m_intUploadCounts > 10)
      {
        if (m_objProgressDialog != null)
        {
          m_objProgressDialog.AllowCancel = true;
        }
      }
    }

    #endregion XiLog Events

    /// <summary>
    /// Local mode connects and silently stops on a logger-type mismatch. Remote mode asks for
    /// confirmation with the dirty-item count as the SMS total; a count of zero skips the question.
    /// An exception in these checks is logged and ends the method.
    /// </summary>
    private void ProgramLogger(bool a_blnProgramAll)
    {
      try
      {
        switch (m_enConnectionMode)
        {
          case XiLogLoggerPlugIn.ConnectionMode.Local:
            {
              Logger.Connect();
              if (!Properties.CheckLoggerType(Logger))
              {
                return;
              }
            }
            break;
          case XiLogLoggerPlugIn.ConnectionMode.Remote:
            {
              int intCount = Properties.TotalDirty;
              string strMessage = string.Format("{0} {1}\r\n\r\n{2}", 
                XiLogRes.GetResourceString("srTotalSMSMessages"), 
                intCount.ToString(), 
                XiLogRes.GetResourceString("srDoYouWantToContinue"));
              if ((intCount > 0) && (MessageBox.Show(this, strMessage, 
                XiLogRes.GetTitle(), MessageBoxButtons.YesNo, 
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) 
                == DialogResult.No))
              {
                return;
              }
            }
            break;
          default:
            break;
        }
      }
      catch (Exception ex)
      {
        XiLogLoggerPlugIn.LogError(this, ex);
        return;
      }
      finally
      {
        // Runs on every exit from the checks, including the early returns.
        Logger.Disconnect();
      }

      // With no dirty settings nothing is sent by Download Changes; Download All always sends
      // the full configuration.
      if (!a_blnProgramAll && !Properties.IsDirty)
      {
        MessageBox.Show(XiLogRes.GetResourceString("srNoChangesDownload"), 
          XiLogRes.GetErrorTitle());
        return;
      }

      RefreshPages();

      if (SanityCheckValues())
      {
        // Copies the clock page's values into Properties so they are part of what is sent.
        UpdateClock();

        int intTempMax = 0;
        m_objProgressDialog = new ProgressForm();
        m_blnUploadComplete = false;

        m_objProgressDialog.SubTitleOnOff = false;
        m_objProgressDialog.Title = XiLogRes.GetResourceString("srDownloading");
        m_objProgressDialog.evtCancel += new ProgressForm.Cancel(
          m_ProgressDialog_evtCancel);

        bool blnRes;
        if (a_blnProgramAll)
        {
          // Both calls fill intTempMax with the step count; a false result means no dialog is
          // shown.
          blnRes = Properties.DownloadAll(Logger, ref intTempMax, true);
        }
        else
        {
          blnRes = Properties.DownloadChanges(Logger, ref intTempMax, true);
        }

        if (blnRes)
        {
          m_objProgressDialog.MaxItems = intTempMax;
          m_objProgressDialog.ShowDialog();

          if (Properties.DownloadPassed && (m_enConnectionMode == 
            XiLogLoggerPlugIn.ConnectionMode.Local))
          {
            // Skips the sanity check, which already passed above, but still needs
            // m_blnCanAutoSave.
            Save(false);
          }
        }
      }
    }

    /// <summary>
    /// The phone check comes first. An empty Name prompts the user: Yes copies PhoneNumber into
    /// Name (with Name "" and PhoneNumber "P", Name becomes "P"), while No fails the check.
    /// </summary>
    private bool SanityCheckValues()
    {
      bool blnOK = false;

      if (CheckPhonenumber())
      {
        if (m_objLoggerProperties.Name.Length == 0)
        {
          DialogResult res = MessageBox.Show(
            XiLogRes.GetResourceString("srNoSite"), 
            XiLogRes.GetResourceString("srXiLogLogger"), 
            MessageBoxButtons.YesNo, 
            MessageBoxIcon.Question, 
            MessageBoxDefaultButton.Button1);
          if (res == DialogResult.Yes)
          {
            m_objLoggerProperties.Name = m_objLoggerProperties.PhoneNumber;
            blnOK = true;
          }
        }
        else
        {
          blnOK = true;
        }
      }

      return blnOK;
    }

    /// <summary>
    /// An empty number asks the user in Local mode and refuses outright in Remote mode; a non-empty
    /// number passes.
    /// </summary>
    private bool CheckPhonenumber()
    {
      if (m_objLoggerProperties.PhoneNumber.Length == 0)
      {
        string title = XiLogRes.GetResourceString("srXiLogLogger");

        switch (ConnectionMode)
        {
          case XiLogLoggerPlugIn.ConnectionMode.Local:
            DialogResult res = MessageBox.Show(
              XiLogRes.GetResourceString("srNoPhoneNumber2") + "\r\n" + 
              XiLogRes.GetResourceString("srDoYouWantToContinue"), title, 
              MessageBoxButtons.YesNo);
            if (res == DialogResult.No)
            {
              return false;
            }
            break;
          case XiLogLoggerPlugIn.ConnectionMode.Remote:
            MessageBox.Show(XiLogRes.GetResourceString("srNoPhoneNumber"), 
              title, MessageBoxButtons.OK);
            return false;
          default:
            break;
        }
      }
      return true;
    }

    #endregion Custom Methods

    #region IXiLogForm Members

    public XiLogLoggerPlugIn.ConnectionMode ConnectionMode
    {
      get
      {
        return m_enConnectionMode;
      }
      set
      {
        // Changes only the field; buttons and already-built pages keep the earlier mode until
        // DisableRemoteOperations or SetupPages runs again.
        m_enConnectionMode = value;
      }
    }

    public XiLogLogger Logger
    {
      get
      {
        return m_objLogger;
      }
    }

    public XiLogProperties Properties
    {
      get
      {
        return m_objLoggerProperties;
      }
      // Replaces the object without resubscribing or rebuilding; callers follow with LoadPages and
      // AddXiLogEvents.
      set
      {
        m_objLoggerProperties = value;
      }
    }

    /// <summary>
    /// Interface entry point that skips the logger-type check.
    /// </summary>
    public bool Upload()
    {
      return Upload(false);
    }

    #endregion IXiLogForm Members

    #region IUpdate Members

    /// <summary>
    /// Forwards to each page that implements IUpdate; other pages are skipped.
    /// </summary>
    public void UpdateData()
    {
      foreach (object objPage in m_arlPages)
      {
        if (objPage is IUpdate)
        {
          ((IUpdate)objPage).UpdateData();
        }
      }
    }

    public void ResetData()
    {
      foreach (object objPage in m_arlPages)
      {
        if (objPage is IUpdate)
        {
          ((IUpdate)objPage).ResetData();
        }
      }
    }

    #endregion IUpdate Members

    #region Windows Form Designer generated code

    private System.Windows.Forms.GroupBox m_gpSiteMan;
    private System.Windows.Forms.GroupBox m_gpLogger;
    private System.Windows.Forms.GroupBox m_gpDownload;
    private DalleRexHeader m_objDalleRexHeader1;
    private PropertiesControl m_propertiesControl;
    /// <summary>
    /// The current progress dialog, or null when none is open; every closing path nulls it.
    /// </summary>
    private Valmebex.Utilities.ProgressForm m_objProgressDialog;

    /// <summary>
    /// Layout comes from resources; both download buttons are wired to ProgramLoggerEvent, and Load
    /// and Closed to their handlers.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XiLogLoggerSiteProgram));
      this.m_btnUpload = new System.Windows.Forms.Button();
      this.m_btnDownloadChanges = new System.Windows.Forms.Button();
      this.m_btnDownloadAll = new System.Windows.Forms.Button();
      this.m_btnSave = new System.Windows.Forms.Button();
      this.m_btnLoad = new System.Windows.Forms.Button();
      this.m_gpLogger = new System.Windows.Forms.GroupBox();
      this.m_gpDownload = new System.Windows.Forms.GroupBox();
      this.m_gpSiteMan = new System.Windows.Forms.GroupBox();
      this.m_objDalleRexHeader1 = new DalleRex.CommonLib.DalleRexHeader();
      this.m_propertiesControl = new DalleRex.CommonLib.PropertiesControl();
      this.m_gpLogger.SuspendLayout();
      this.m_gpDownload.SuspendLayout();
      this.m_gpSiteMan.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_btnUpload
      // 
      this.m_btnUpload.AccessibleDescription = null;
      this.m_btnUpload.AccessibleName = null;
      resources.ApplyResources(this.m_btnUpload, "m_btnUpload");
      this.m_btnUpload.BackgroundImage = null;
      this.m_btnUpload.Font = null;
      this.m_btnUpload.Name = "m_btnUpload";
      this.m_btnUpload.Click += new System.EventHandler(this.m_btnUpload_Click);
      // 
      // m_btnDownloadChanges
      // 
      this.m_btnDownloadChanges.AccessibleDescription = null;
      this.m_btnDownloadChanges.AccessibleName = null;
      resources.ApplyResources(this.m_btnDownloadChanges, "m_btnDownloadChanges");
      this.m_btnDownloadChanges.BackgroundImage = null;
      this.m_btnDownloadChanges.Font = null;
      this.m_btnDownloadChanges.Name = "m_btnDownloadChanges";
      this.m_btnDownloadChanges.Click += new System.EventHandler(this.ProgramLoggerEvent);
      // 
      // m_btnDownloadAll
      // 
      this.m_btnDownloadAll.AccessibleDescription = null;
      this.m_btnDownloadAll.AccessibleName = null;
      resources.ApplyResources(this.m_btnDownloadAll, "m_btnDownloadAll");
      this.m_btnDownloadAll.BackgroundImage = null;
      this.m_btnDownloadAll.Font = null;
      this.m_btnDownloadAll.Name = "m_btnDownloadAll";
      this.m_btnDownloadAll.Click += new System.EventHandler(this.ProgramLoggerEvent);
      // 
      // m_btnSave
      // 
      this.m_btnSave.AccessibleDescription = null;
      this.m_btnSave.AccessibleName = null;
      resources.ApplyResources(this.m_btnSave, "m_btnSave");
      this.m_btnSave.BackgroundImage = null;
      this.m_btnSave.Font = null;
      this.m_btnSave.Name = "m_btnSave";
      this.m_btnSave.Click += new System.EventHandler(this.m_btnSave_Click);
      // 
      // m_btnLoad
      // 
      this.m_btnLoad.AccessibleDescription = null;
      this.m_btnLoad.AccessibleName = null;
      resources.ApplyResources(this.m_btnLoad, "m_btnLoad");
      this.m_btnLoad.BackgroundImage = null;
      this.m_btnLoad.Font = null;
      this.m_btnLoad.Name = "m_btnLoad";
      this.m_btnLoad.Click += new System.EventHandler(this.m_btnLoad_Click);
      // 
      // m_gpLogger
      // 
      this.m_gpLogger.AccessibleDescription = null;
      this.m_gpLogger.AccessibleName = null;
      resources.ApplyResources(this.m_gpLogger, "m_gpLogger");
      this.m_gpLogger.BackgroundImage = null;
      this.m_gpLogger.Controls.Add(this.m_btnUpload);
      this.m_gpLogger.Controls.Add(this.m_gpDownload);
      this.m_gpLogger.Font = null;
      this.m_gpLogger.Name = "m_gpLogger";
      this.m_gpLogger.TabStop = false;
      // 
      // m_gpDownload
      // 
      this.m_gpDownload.AccessibleDescription = null;
      this.m_gpDownload.AccessibleName = null;
      resources.ApplyResources(this.m_gpDownload, "m_gpDownload");
      this.m_gpDownload.BackgroundImage = null;
      this.m_gpDownload.Controls.Add(this.m_btnDownloadChanges);
      this.m_gpDownload.Controls.Add(this.m_btnDownloadAll);
      this.m_gpDownload.Font = null;
      this.m_gpDownload.Name = "m_gpDownload";
      this.m_gpDownload.TabStop = false;
      // 
      // m_gpSiteMan
      // 
      this.m_gpSiteMan.AccessibleDescription = null;
      this.m_gpSiteMan.AccessibleName = null;
      resources.ApplyResources(this.m_gpSiteMan, "m_gpSiteMan");
      this.m_gpSiteMan.BackgroundImage = null;
      this.m_gpSiteMan.Controls.Add(this.m_btnSave);
      this.m_gpSiteMan.Controls.Add(this.m_btnLoad);
      this.m_gpSiteMan.Font = null;
      this.m_gpSiteMan.Name = "m_gpSiteMan";
      this.m_gpSiteMan.TabStop = false;
      // 
      // m_objDalleRexHeader1
      // 
      this.m_objDalleRexHeader1.AccessibleDescription = null;
      this.m_objDalleRexHeader1.AccessibleName = null;
      resources.ApplyResources(this.m_objDalleRexHeader1, "m_objDalleRexHeader1");
      this.m_objDalleRexHeader1.BackgroundImage = null;
      this.m_objDalleRexHeader1.Font = null;
      this.m_objDalleRexHeader1.LabelText = "";
      this.m_objDalleRexHeader1.Name = "m_objDalleRexHeader1";
      this.m_objDalleRexHeader1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      // 
      // m_propertiesControl
      // 
      this.m_propertiesControl.AccessibleDescription = null;
      this.m_propertiesControl.AccessibleName = null;
      resources.ApplyResources(this.m_propertiesControl, "m_objPropertiesControl");
      this.m_propertiesControl.BackgroundImage = null;
      this.m_propertiesControl.DockFillPages = false;
      this.m_propertiesControl.Font = null;
      this.m_propertiesControl.Name = "m_objPropertiesControl";
      this.m_propertiesControl.SelectedPage = null;
      this.m_propertiesControl.TreeWidth = 120;
      // 
      // XiLogLoggerSiteProgram
      // 
      this.AccessibleDescription = null;
      this.AccessibleName = null;
      resources.ApplyResources(this, "$this");
      this.BackgroundImage = null;
      this.Controls.Add(this.m_propertiesControl);
      this.Controls.Add(this.m_objDalleRexHeader1);
      this.Controls.Add(this.m_gpSiteMan);
      this.Controls.Add(this.m_gpLogger);
      this.Font = null;
      this.Name = "XiLogLoggerSiteProgram";
      this.Load += new System.EventHandler(this.XiLogLoggerSiteProgram_Load);
      this.Closed += new System.EventHandler(this.XiLogLoggerSiteProgram_Closed);
      this.m_gpLogger.ResumeLayout(false);
      this.m_gpDownload.ResumeLayout(false);
      this.m_gpSiteMan.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion

    #region IPlugInForm Members

    /// <summary>
    /// Intentionally empty: property changes pushed by the host are ignored.
    /// </summary>
    void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
    {
    }

    IPlugBI IPlugInForm.SourcePlugIn
    {
      get
      {
        return m_objSourcePlugIn;
      }
    }

    bool IPlugInForm.CloseAfterCreate
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// This form contributes no status-bar panels, toolbars or property pages, so each of these
    /// returns null.
    /// </summary>
    PWStatusBarPanel[] IPlugInForm.StatusBarPanels
    {
      get
      {
        return null;
      }
    }

    PWToolBar[] IPlugInForm.ToolBars
    {
      get
      {
        return null;
      }
    }

    PWTabPage[] IPlugInForm.PropertyPages
    {
      get
      {
        return null;
      }
    }

    #endregion
	}
}
