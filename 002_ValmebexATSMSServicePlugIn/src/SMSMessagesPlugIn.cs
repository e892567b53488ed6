/*
 * Connects the host application to a remote SMS service and hands each incoming SMS to the logger
 * plug-in that can read it. The host calls Exec or ApplyProperties, which reach Start. Start
 * disconnects and runs Connect on a new thread. Connect asks the host for every plug-in that
 * answers with an IATSMSClient, builds a LoggerType filter from their types, opens an SMSClient
 * from config and subscribes to its events. It then queues GetMessages to replay the stored
 * backlog through SaveMessage. The client events cache modem state, which CreateForm replays into
 * the messages form. Pool and connection threads share m_Client and the logger list, so methods
 * copy m_Client to a local and lock the list.
 */
using System;
using System.Collections;
using DalleRex.PlugIn;
using System.Windows.Forms;
using Valmebex.ATSMS.Remote;
using DalleRex.CommonLib;
using System.Drawing;
using DalleRex.CommonData;
using Valmebex.ATSMS.Remote.Common;
using Valmebex.ATSMS.Remote.SMS;
using System.Threading;
using Valmebex.Utilities;
using Valmebex.ATSMS.Remote.Client;
using Valmebex.ATSMS.Remote.ServerProperties;
using System.Text;
using System.Collections.Generic;

namespace Valmebex.ATSMSServicePlugIn
{
    public class SMSMessagesPlugIn : IPlugBI
    {
        /// <summary>
        /// Set by the host through the Host property. Used for the main form, for messages and for
        /// the plug-in broadcast in Connect.
        /// </summary>
        private IHostBI m_Host = null;
        /// <summary>
        /// The live service connection. Connect replaces it and Disconnect clears it, and both can
        /// run off the UI thread, so readers on other threads copy it to a local first.
        /// </summary>
        private SMSClient m_Client = null;
        /// <summary>
        /// Built once, on the first read of ToolBars. Item 0's image and tooltip show whether the
        /// service is connected.
        /// </summary>
        private PWToolBar m_pwToolBar = null;

        /// <summary>
        /// Loggers that answered the host broadcast in the last Connect. The list is locked while
        /// it is cleared, searched in CheckValidLoggerType and walked in SaveMessage.
        /// </summary>
        private List<IATSMSClient> m_SMSLoggerClients = new List<IATSMSClient>();
        /// <summary>
        /// Page and sort settings. Connect loads them from the service, and CreateForm passes them
        /// to the form and requests each page.
        /// </summary>
        private List<PageInfo> pageInformation = new List<PageInfo>();
        private object m_Lock = new object();
        private bool m_ShutDown = false;

        /// <summary>
        /// The single messages form. It is null while no form is open, and CreateForm returns the
        /// open one instead of building another.
        /// </summary>
        private SMSMessagesFrm m_MessagesFrm = null;

        /// <summary>
        /// Filter built in Connect from the logger types. With types A then B, it becomes
        /// LoggerType = "A"or LoggerType = "B".
        /// </summary>
        private string m_XPathLoggerQuery = string.Empty;

        private const string m_XPathLoggerType = "LoggerType =";
        private const string m_XPathOR = "or";

        /// <summary>
        /// Last values from the client events. A form opened later starts from these instead of
        /// waiting for the next change.
        /// </summary>
        private float m_LastSignalStrength = 0;
        private string m_LastModemState = "";
        private string m_LastNetworkOperator = "";
        private bool m_blnIsRegistered = false;
        private string m_LastRegistrationState = "";

        public SMSMessagesPlugIn()
        {
        }

        #region IPlugBI Members

        public PWTabPage[] PropertyPages
        {
            // The plug-in offers no property pages to the host.
            get { return null; }
        }

        public string PlugID
        {
            get { return "SMSMessagingService"; }
        }

        public string Version
        {
            get { return "1.0"; }
        }

        public IHostBI Host
        {
            get { return m_Host; }
            set { m_Host = value; }
        }

        /// <summary>
        /// Nothing is set up here. The connection starts from Exec or ApplyProperties.
        /// </summary>
        public void Init()
        {
        }

        public void Term()
        {
            // Disconnect runs before the loggers are let go, so no client event can reach
            // SaveMessage with the list half cleared.
            Disconnect();
            foreach (IATSMSClient newSMSLoggerClient in m_SMSLoggerClients)
            {
                newSMSLoggerClient.SendMessage -= new EventHandler<SendMessageEventArgs>(newSMSLoggerClient_SendMessage);
            }
            m_SMSLoggerClients.Clear();
        }

        public bool Support(string Action)
        {
            // Reports no supported actions. Commands come in through Exec instead.
            return false;
        }

        public bool Exec(DalleRex.PlugIn.PlugCmd Cmd)
        {
            // Returns true for the commands it knows and false for any other. The apply and
            // post-init commands both restart the connection on a new thread.
            switch (Cmd.Cmd)
            {
                case "applyproperties":
                    Start();
                    return true;
                case "postinitall":
                    Start();
                    return true;
                case "atmodemsmssettings":
                    // Acknowledged, but nothing is done.
                    return true;
                case "sendmessage":
                    throw (new NotImplementedException("No SMS Message."));
                case "isconnected":
                    // Reports false when no client exists, instead of failing.
                    Cmd.ArgOut = (m_Client != null) ? m_Client.Connected : false;
                    return true;
            }
            return false;
        }

        public IPlugInForm CreateForm(int iPlugInFormID, object objData)
        {
            // Only the first call builds a form. Later calls return the open one until FormClosed
            // clears the field.
            if (m_MessagesFrm == null)
            {
                if (m_Client != null)
                {
                    // A form is built only while the client is connected. Otherwise a warning is
                    // posted and null is returned.
                    if (m_Client.Connected)
                    {
                        m_MessagesFrm = new SMSMessagesFrm(this, pageInformation);
                        m_MessagesFrm.MessageViewer.ReSortMessages += new SMSMessagesCtrl.ReSortMessagesHandler(MessageViewer_ReSortMessages);
                        m_MessagesFrm.MessageViewer.StatusChanged += new SMSMessagesQueCtrl.StatusChangedHandler(MessageViewer_StatusChanged);
                        m_MessagesFrm.FormClosed += new FormClosedEventHandler(m_MessagesFrm_FormClosed);
                        m_MessagesFrm.SettingsRequested += new EventHandler(m_MessagesFrm_SettingsRequested);
                        m_MessagesFrm.StopModem += new EventHandler(m_MessagesFrm_StopModem);
                        m_MessagesFrm.StartModem += new EventHandler(m_MessagesFrm_StartModem);

                        // Seeds the new form with the cached modem values, because the client only
                        // raises these events when they change.
                        m_MessagesFrm.SetSignalStrength(m_LastSignalStrength);
                        m_MessagesFrm.SetModemState(m_LastModemState);
                        m_MessagesFrm.SetOperatorName(m_LastNetworkOperator);
                        m_MessagesFrm.SetRegistrationStatus(m_LastRegistrationState, m_blnIsRegistered);

                        // Asks the service for each saved page. The answers arrive later through
                        // the SMSMessages event and are passed to the form's ProcessAll.
                        GetLoggerMessages(pageInformation);
                    }
                    else
                    {
                        ShowServiceNotFoundDialog();
                    }
                }
                else
                {
                    ShowServiceNotFoundDialog();
                }
            }
            return m_MessagesFrm;
        }

        public PWMenuItem[] MenuItems
        {
            get { return null; }
        }

        public PWStatusBarPanel[] StatusBarPanels
        {
            get { return null; }
        }

        public PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject)
        {
            return null;
        }

        public string Name
        {
            get
            {
                return "atsmsserviceplugin";
            }
        }

        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
            Start();
        }
        public PWToolBar[] ToolBars
        {
            get
            {
                // Builds the toolbar once. Later reads return the same instance in a new one-item
                // array.
                if (m_pwToolBar == null)
                {
                    m_pwToolBar = new PWToolBar();

                    ///define image list
                    m_pwToolBar.ImageList = new ImageList();
                    // Image 0 belongs to the messages button and image 1 to settings.
                    // SetToolBarButtonImage later overwrites image 0.
                    m_pwToolBar.ImageList.Images.Add(Images.Message);
                    m_pwToolBar.ImageList.Images.Add(Images.Settings);

                    ///define button icons
                    ToolStripButton btnValmebexDataForm = new ToolStripButton("");
                    ToolStripButton btnSettings = new ToolStripButton("");

                    btnValmebexDataForm.Overflow = ToolStripItemOverflow.Never;
                    // These Name values are what m_pwToolBar_ItemClicked matches on, so renaming a
                    // button breaks the click dispatch.
                    btnValmebexDataForm.Name = "MessagesForm";
                    btnSettings.Name = "Settings";
                    btnValmebexDataForm.ImageIndex = 0;
                    btnValmebexDataForm.ToolTipText = DalleRex.PlugIn.Language.srValmebexDataManager;
                    btnSettings.ImageIndex = 1;
                    btnSettings.ToolTipText = DalleRex.PlugIn.Language.srSettings;

                    //only show if Internet SMS has been set true
                    m_pwToolBar.Visible = CanShowToolBar();
                    m_pwToolBar.Items.Add(btnValmebexDataForm);
                    m_pwToolBar.Items.Add(btnSettings);
                    m_pwToolBar.ItemClicked += new ToolStripItemClickedEventHandler(m_pwToolBar_ItemClicked);
                    m_pwToolBar.Dock = DockStyle.Fill;
                    m_pwToolBar.Name = "InternetSMSBar";
                    m_pwToolBar.TabIndex = 99;
                }
                return new PWToolBar[] { m_pwToolBar };
            }
        }

        /// <summary>
        /// Dispatches on the clicked item's Name. Clicks on any other item are ignored.
        /// </summary>
        void m_pwToolBar_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Name == "Settings")
            {
                ShowSettings(m_Host.MainForm);
            }
            else if (e.ClickedItem.Name == "MessagesForm")
            {
                // The host opens the form by calling back into CreateForm with form ID 0.
                m_Host.CreatePlugInForm(this, 0, null);
            }
        }

        /// <summary>
        /// Turns the modem on by reading the modem properties from the service, setting Enabled and
        /// saving them back. It does nothing when there is no client or the service returns no
        /// modem properties.
        /// </summary>
        void m_MessagesFrm_StartModem(object sender, EventArgs e)
        {
            if (m_Client != null)
            {
                ModemProperties modemProperties = m_Client.GetProperties(typeof(ModemProperties)) as ModemProperties;
                if (modemProperties != null)
                {
                    modemProperties.Enabled = true;
                    m_Client.SaveProperties(modemProperties);
                }
            }
        }

        /// <summary>
        /// Mirror of m_MessagesFrm_StartModem, with Enabled set to false.
        /// </summary>
        void m_MessagesFrm_StopModem(object sender, EventArgs e)
        {
            if (m_Client != null)
            {
                ModemProperties modemProperties = m_Client.GetProperties(typeof(ModemProperties)) as ModemProperties;
                if (modemProperties != null)
                {
                    modemProperties.Enabled = false;
                    m_Client.SaveProperties(modemProperties);
                }
            }
        }

        void m_MessagesFrm_SettingsRequested(object sender, EventArgs e)
        {
            ShowSettings(m_MessagesFrm);
        }

        /// <summary>
        /// Unhooks the viewer and close handlers and clears the field, so the next CreateForm
        /// builds a fresh form.
        /// </summary>
        void m_MessagesFrm_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_MessagesFrm.MessageViewer.ReSortMessages -= new SMSMessagesCtrl.ReSortMessagesHandler(MessageViewer_ReSortMessages);
            m_MessagesFrm.MessageViewer.StatusChanged -= new SMSMessagesQueCtrl.StatusChangedHandler(MessageViewer_StatusChanged);
            m_MessagesFrm.FormClosed -= new FormClosedEventHandler(m_MessagesFrm_FormClosed);
            m_MessagesFrm = null;
        }

        #endregion

        #region SMSClient Events

        /// <summary>
        /// Client event handlers cache first and forward second, so the cache stays current while
        /// no form is open. Exceptions go to Error, so they never reach the client that raised the
        /// event.
        /// </summary>
        void m_Client_RegistrationStatusChanged(string status, bool isRegistered)
        {
            try
            {
                m_LastRegistrationState = status;
                m_blnIsRegistered = isRegistered;
                if (m_MessagesFrm != null)
                {
                    m_MessagesFrm.SetRegistrationStatus(status, isRegistered);
                }
            }
            catch (Exception exc)
            {
                Error(exc);
            }
        }

        void m_Client_NetworkOperatorChanged(string operatorName)
        {
            try
            {
                m_LastNetworkOperator = operatorName;
                if (m_MessagesFrm != null)
                {
                    m_MessagesFrm.SetOperatorName(operatorName);
                }
            }
            catch (Exception exc)
            {
                Error(exc);
            }
        }

        void m_Client_ModemStatusChanged(string status)
        {
            try
            {
                m_LastModemState = status;
                if (m_MessagesFrm != null)
                {
                    m_MessagesFrm.SetModemState(status);
                }
            }
            catch (Exception exc)
            {
                Error(exc);
            }
        }

        void m_Client_SignalStrength(float strength)
        {
            try
            {
                m_LastSignalStrength = strength;
                if (m_MessagesFrm != null)
                {
                    m_MessagesFrm.SetSignalStrength(strength);
                }
            }
            catch (Exception exc)
            {
                Error(exc);
            }
        }

        /// <summary>
        /// Only plain SMS entries from an archive are processed. Passing the file name lets
        /// SaveMessage write the new status back into that archive.
        /// </summary>
        void m_Client_ArchivedSMSMessage(string filename, ATSMSMessage.MessageType type, ATSMSMessage msg)
        {
            if (type == ATSMSMessage.MessageType.SMSMessage)
            {
                SaveMessage(msg, true, filename);
            }
        }

        /// <summary>
        /// An SMS goes through the loggers first and reaches the viewer only when a logger accepted
        /// it. Other message types skip the loggers and are shown only when their LoggerType
        /// matches a registered logger.
        /// </summary>
        void m_Client_SMSMessage(ATSMSMessage.MessageType type, ATSMSMessage msg)
        {
            if (type == ATSMSMessage.MessageType.SMSMessage)
            {
                if (SaveMessage(msg, false, string.Empty))
                {
                    if (m_MessagesFrm != null)
                    {
                        m_MessagesFrm.MessageViewer.ProcessIndividual(type, msg);
                    }
                }
            }
            else
            {
                if (m_MessagesFrm != null)
                {
                    if (CheckValidLoggerType(msg.LoggerType))
                    {
                        m_MessagesFrm.MessageViewer.ProcessIndividual(type, msg);
                    }
                }
            }
        }

        /// <summary>
        /// Receives the pages requested by GetLoggerMessages and hands the whole page to the form,
        /// together with the total count for paging.
        /// </summary>
        void m_Client_SMSMessages(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, int intTotalMessages)
        {
            if (m_MessagesFrm != null)
            {
                m_MessagesFrm.MessageViewer.ProcessAll(type, msgs, intTotalMessages);
            }
        }

        /// <summary>
        /// Raised by the client when the service link drops. The toolbar icon switches to
        /// disconnected and the operator gets a pop-up.
        /// </summary>
        void m_Client_Disconnected()
        {
            SetToolBarButtonImage(Images.MessageDisconnected, string.Format("{0}\r\n{1}", "Valmebex Data Manager", Language.srDisconnected));
            ShowMessage(Language.srServiceDisconnected);
        }

        void m_Client_SMSStatusChanged(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus)
        {
            // Keeps only the messages whose LoggerType matches a registered logger, so the viewer
            // never shows status changes for other loggers' messages.
            List<ATSMSMessage> msgList = new List<ATSMSMessage>();
            foreach (ATSMSMessage msg in msgs)
            {
                if (CheckValidLoggerType(msg.LoggerType))
                {
                    msgList.Add(msg);
                }
            }

            if (m_MessagesFrm != null)
            {
                m_MessagesFrm.MessageViewer.UpdateStatus(type, msgList, newStatus);
            }
        }

        //called from the main tab control to update the status
        void MessageViewer_StatusChanged(List<ATSMSMessage> messages, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus)
        {
            // Passes the status the user chose in the viewer on to the service.
            m_Client.UpdateSMSMessageStatus(messages, type, newStatus);
        }

        /// <summary>
        /// Called when the user results sorting the messages. This will resort using the criteria
        /// specified in the parameter
        /// </summary>
        void MessageViewer_ReSortMessages(PageInfo sortItem)
        {
            //Get messages
            GetLoggerMessages(new List<PageInfo>() { sortItem });
        }
        /// <summary>
        /// Called when the logger wants to sent a message
        /// </summary>
        void newSMSLoggerClient_SendMessage(object sender, SendMessageEventArgs args)
        {
            // Each message is sent only while a connected client exists. Without one, nothing is
            // sent, Success stays unset and a warning is posted.
            if (m_Client != null && m_Client.Connected)
            {
                //send the messages to phone passed
                foreach (SendMessageEventArgs.MessageDetail newMessage in args.Messages)
                {
                    //a requirement is that all phone numbers be in local number format since
                    //not all loggers know about the user's dial codes
                    //so first convert the phone number back to local format using the
                    //configured dial code and then convert the phone back to international
                    //using the country code sent
                    string strDialingCode = new ConfigFile().GetString("DialingCode", "Country", "United_Kingdom");

                    //Convert phone number from international to local
                    PhoneNumber localPhoneNum = new PhoneNumber(newMessage.PhoneNumber);
                    // Looks up the dialing code of the configured country, which defaults to
                    // United_Kingdom when config has none, and uses it to read the logger's
                    // number.
                    DialingCode dialingCode = PhoneNumber.DialingCodesList.GetDialingCode(strDialingCode);
                    localPhoneNum.SelectedDialingCode = dialingCode;

                    // The detail is overwritten in place, so the caller's args carry the
                    // international number after the call.
                    newMessage.PhoneNumber = localPhoneNum.InternationalNumber;

                    if (m_Client != null && m_Client.Connected)
                    {
                        m_Client.SendSMS(localPhoneNum.CountryCode, newMessage.Message, newMessage.PhoneNumber, args.LoggerType);
                    }
                }
                // Success is set once every message in the batch has been walked.
                args.Success = true;
            }
            else
            {
                ShowServiceNotFoundDialog();
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Disconnects on the calling thread, then runs Connect on a new thread and returns at
        /// once. Callers must not expect m_Client to be ready when Start returns.
        /// </summary>
        internal void Start()
        {
            Disconnect();
            Thread serviceThread = new Thread(Connect);
            serviceThread.Start();
        }

        private void Connect()
        {
            try
            {
                if (m_pwToolBar != null)
                {
                    // The toolbar stays hidden while reconnecting. It is shown again only if
                    // config still enables GSM SMS.
                    ShowToolBar(false);
                }

                if (m_Host != null)
                {
                    //create collection out
                    PlugCmd cmd = new PlugCmd(this, "", "atsmsserviceplugin", null);
                    ArrayList Out;

                    m_Host.ExecuteReturn(cmd, out Out);
                    // The filter is rebuilt from scratch on every pass, so types from an earlier
                    // pass do not linger.
                    m_XPathLoggerQuery = "";
                    // Builds a filter such as LoggerType = "A" or LoggerType = "B" from each
                    // plug-in that answered the broadcast. The loggers of an earlier pass are
                    // let go first, so a second Start does not subscribe them twice.
                    lock (m_SMSLoggerClients)
                    {
                        foreach (IATSMSClient oldSMSLoggerClient in m_SMSLoggerClients)
                        {
                            oldSMSLoggerClient.SendMessage -= new EventHandler<SendMessageEventArgs>(newSMSLoggerClient_SendMessage);
                        }
                        m_SMSLoggerClients.Clear();
                    }
                    foreach (PlugCmd outCmd in Out)
                    {
                        if (outCmd.ArgOut != null)
                        {
                            // ArgOut is cast directly. A reply of another type throws
                            // InvalidCastException, which the outer catch sends to Error, and the
                            // connection is not made.
                            IATSMSClient newSMSLoggerClient = (IATSMSClient)outCmd.ArgOut;
                            if (m_XPathLoggerQuery.Length > 0)
                            {
                                m_XPathLoggerQuery += string.Format("{0} ", m_XPathOR);
                            }
                            m_XPathLoggerQuery += string.Format("{0} \"{1}\"", m_XPathLoggerType, newSMSLoggerClient.GetSMSType());
                            newSMSLoggerClient.SendMessage += new EventHandler<SendMessageEventArgs>(newSMSLoggerClient_SendMessage);
                            m_SMSLoggerClients.Add(newSMSLoggerClient);
                        }
                    }
                }

                // Any client still set here is let go. Disconnect also clears m_Client, and the
                // outer assignment repeats that.
                if (m_Client != null)
                {
                    try
                    {
                        Disconnect();
                    }
                    catch
                    {
                    }
                    m_Client = null;
                }

                // When SMS is disabled or the connection type is not GSM, no client is made and
                // the toolbar stays hidden.
                if (!CanShowToolBar())
                {
                    return;
                }

                //Show the sms toolbar in the main interface
                if (m_pwToolBar != null)
                {
                    ShowToolBar(true);
                }
                ConfigFile cfg = new ConfigFile();

                // Defaults are LocalHost and port 8082 when config has no values.
                string strServer = cfg.GetString("InternetSMS", "SMSServiceServer", "LocalHost");
                int intPort = cfg.GetInteger("InternetSMS", "SMSServicePort", 8082);

                // The product name plus a new GUID gives each connection a distinct client name.
                m_Client = new SMSClient(strServer, intPort, Application.ProductName + " " + Guid.NewGuid());

                ///default values
                pageInformation =  m_Client.LoadPageInfo(Application.ProductName, false);

                // Handlers are attached before CreateRemoteObjects, so events raised while the
                // link comes up are not lost.
                m_Client.SignalStrengthChanged += new SignalStrengthChangedHandler(m_Client_SignalStrength);
                m_Client.SMSMessage += new SMSMessageHandler(m_Client_SMSMessage);
                m_Client.SMSMessages += new SMSClient.SMSMessagesHandler(m_Client_SMSMessages);
                m_Client.Disconnected += new SMSClient.DisconnectedHandler(m_Client_Disconnected);
                m_Client.SMSStatusChanged += new SMSStatusChangedHandler(m_Client_SMSStatusChanged);
                m_Client.ModemStatusChanged += new ModemStatusChangedHandler(m_Client_ModemStatusChanged);
                m_Client.NetworkOperatorChanged += new NetworOperatorChangedHandler(m_Client_NetworkOperatorChanged);
                m_Client.RegistrationStatusChanged += new RegistrationStatusChangedHandler(m_Client_RegistrationStatusChanged);
                m_Client.ArchivedSMSMessage += new ArchiveSMSMessageHandler(m_Client_ArchivedSMSMessage);

                //Create connection to server
                try
                {
                    if (m_Client != null)
                    {
                        // Calls the handlers directly to fill the cache with the current values,
                        // since the events fire only on change.
                        m_Client.CreateRemoteObjects();
                        //Update the signal strength value
                        m_Client_SignalStrength(m_Client.SignalStrength);
                        //Update current network operator
                        m_Client_NetworkOperatorChanged(m_Client.NetworkOperator);
                        //Update Registration status
                        m_Client_RegistrationStatusChanged(m_Client.RegistrationStatus, m_Client.IsRegistered);
                        //Update modem viewer
                        m_Client_ModemStatusChanged(m_Client.ModemStatus);

                        SetToolBarButtonImage(Images.Message, string.Format("{0}\r\n{1}", "Valmebex Data Manager", Language.srConnected));

                        //The move all the operations to its own thread.
                        ThreadPool.QueueUserWorkItem(GetMessages);
                    }
                }
                catch (Exception exc)
                {
                    // A failure while the link comes up is logged. The half-made client is then
                    // released, and the toolbar shows disconnected.
                    Error(exc);
                    Disconnect();
                }
            }
            catch (Exception exc1)
            {
                Error(exc1);
            }
        }

        private delegate void SetToolBarButtonDel(Icon image, string tooltip);
        /// <summary>
        /// Changes item 0's icon and tooltip. Off the UI thread, it posts itself to the main form
        /// with BeginInvoke and returns without waiting. It expects the toolbar to have been built
        /// by ToolBars.
        /// </summary>
        private void SetToolBarButtonImage(Icon image, string tooltip)
        {
            if (m_Host.MainForm.InvokeRequired)
            {
                SetToolBarButtonDel set = SetToolBarButtonImage;
                m_Host.MainForm.BeginInvoke(set, new object[] { image, tooltip });
            }
            else
            {
                // The image-list entry and the item image are both replaced, so either one the
                // toolbar draws from shows the new state.
                m_pwToolBar.ImageList.Images[0] = image.ToBitmap();
                m_pwToolBar.Items[0].ToolTipText = tooltip;
                m_pwToolBar.Items[0].Image = image.ToBitmap();
                m_pwToolBar.Invalidate();
            }
        }

        private void Disconnect()
        {
            // m_Client is cleared before the client is let go, also when releasing or disposing
            // throws, so a backlog pass on a pool thread never finds the plug-in's own client
            // released and takes that for a missing service.
            SMSClient client = m_Client;
            // See the existing note above. Handlers that copied the old client keep working on
            // that copy.
            m_Client = null;
            try
            {
                if (client != null)
                {
                    // Remote objects are released before the handlers are detached and the client
                    // is disposed. Any exception stops the rest of the teardown and goes to Error.
                    client.ReleaseRemoteObjects();

                    client.SignalStrengthChanged -= new SignalStrengthChangedHandler(m_Client_SignalStrength);
                    client.SMSMessage -= new SMSMessageHandler(m_Client_SMSMessage);
                    client.SMSMessages -= new SMSClient.SMSMessagesHandler(m_Client_SMSMessages);
                    client.Disconnected -= new SMSClient.DisconnectedHandler(m_Client_Disconnected);
                    client.SMSStatusChanged -= new SMSStatusChangedHandler(m_Client_SMSStatusChanged);
                    client.ModemStatusChanged -= new ModemStatusChangedHandler(m_Client_ModemStatusChanged);
                    client.NetworkOperatorChanged -= new NetworOperatorChangedHandler(m_Client_NetworkOperatorChanged);
                    client.RegistrationStatusChanged -= new RegistrationStatusChangedHandler(m_Client_RegistrationStatusChanged);
                    client.ArchivedSMSMessage -= new ArchiveSMSMessageHandler(m_Client_ArchivedSMSMessage);

                    client.Dispose();
                }
                // The icon switches to disconnected even when there was no client.
                SetToolBarButtonImage(Images.MessageDisconnected, string.Format("{0}\r\n{1}", "Valmebex Data Manager", Language.srDisconnected));
            }
            catch (Exception exc)
            {
                Error(exc);
            }
        }

        /// <summary>
        /// Sends one asynchronous page request per entry, each with the current logger filter.
        /// Nothing is requested while there is no client.
        /// </summary>
        private void GetLoggerMessages(List<PageInfo> pages)
        {
            // A copy is walked: each request updates the client's page list, which may be this one,
            // from a pool thread.
            foreach (PageInfo page in new List<PageInfo>(pages))
            {
                if (m_Client!=null)
                m_Client.GetMessages(page, m_XPathLoggerQuery);
            }
        }

        /// <summary>
        /// Runs once per successful connection, fed by ThreadPool.QueueUserWorkItem. The state
        /// argument is not read.
        /// </summary>
        private void GetMessages(object state)
        {
            // Runs on a pool thread that Connect queues. It keeps the client it starts with, as a
            // Disconnect or Start on another thread can set m_Client to null partway through.
            SMSClient client = m_Client;
            if (client == null)
            {
                return;
            }
            // The page starts at 1, runs to Int32.MaxValue and is sorted by ID. With one logger of
            // type A, the filter reads (LoggerType = "A" or LoggerType ="<blank>" or LoggerType
            // ="") and Status = "Received".
            PageInfo sentItemPageInfo = new PageInfo(ATSMSMessage.MessageType.SMSMessage, 1, Int32.MaxValue, PageInfo.SortBy.ID, true);
            // Loads every stored SMS-type message in Received status whose LoggerType matches a
            // registered logger, an all-whitespace value or an empty value, and replays each
            // through SaveMessage. The page spans 1 to Int32.MaxValue so the whole backlog comes
            // back in one call, sorted by ID. If no loggers were found, m_XPathLoggerQuery is
            // empty and the filter names the two blank values only.
            List<ATSMSMessage> messages = client.GetMessagesSync(sentItemPageInfo, "(" + m_XPathLoggerQuery + (m_XPathLoggerQuery.Length > 0 ? " or " : "") + string.Format("{0}\"{1}\" or {0}\"{2}\") and Status = \"{3}\"", m_XPathLoggerType, "\r\n    ", "", ATSMSMessage.MessageStatus.Received.ToString()));
            int msgCount = 0;
            // The backlog is replayed only if the copied client is still connected after the
            // query.
            if (client.Connected)
            {
                messages.ForEach(delegate(ATSMSMessage msg)
                                     {
                                         if (SaveMessage(msg, false, string.Empty))
                                         {
                                             msgCount++;
                                         }
                                     });
            }
            else if (client == m_Client)
            {
                // A client let go meanwhile (Disconnect, or Start again) is no missing service:
                // the next connection loads the backlog itself.
                ShowServiceNotFoundDialog();
            }
        }

        /// <summary>
        /// Exact string match against each registered logger's type. It returns false when no
        /// loggers are registered.
        /// </summary>
        private bool CheckValidLoggerType(string msgLoggerType)
        {
            bool valid = false;
            lock (m_SMSLoggerClients)
            {
                foreach (IATSMSClient newSMSLoggerClient in m_SMSLoggerClients)
                {
                    if (newSMSLoggerClient.GetSMSType() == msgLoggerType)
                    {
                        valid = true;
                        break;
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Walks the loggers in broadcast order and gives the message to the first one whose
        /// CanProcessSMSMessage accepts it. It returns true once a logger has accepted, whatever
        /// that logger's ProcessSMSMessage then returns.
        /// </summary>
        private bool SaveMessage(ATSMSMessage msg, bool IsArchive, string archivefilename)
        {
            bool bSaved = false;
            lock (m_SMSLoggerClients)
            {
                foreach (IATSMSClient newSMSLoggerClient in m_SMSLoggerClients)
                {
                    if (newSMSLoggerClient.CanProcessSMSMessage(msg.Message))
                    {
                        // Stamps the message with the accepting logger's type, so later status and
                        // viewer filtering match it to that logger.
                        msg.LoggerType = newSMSLoggerClient.GetSMSType();
                        bool blnResult = false;
                        // Binary messages pass their raw bytes. Text is encoded as ASCII, so any
                        // character outside ASCII reaches the logger as '?'.
                        byte[] bytesMsg = msg.IsBinary ? bytesMsg = msg.GetBinaryMessage() : ASCIIEncoding.ASCII.GetBytes(msg.Message);
                        bSaved = true;
                        ATSMSMessage.MessageStatus newStatus = ATSMSMessage.MessageStatus.Read;
                        try
                        {
                            blnResult = newSMSLoggerClient.ProcessSMSMessage(msg.ID, msg.PhoneNumber, bytesMsg, msg.DateTime);
                            // A false return marks the message Unprocessed, and true marks it
                            // Read.
                            if (blnResult)
                            {
                                newStatus = ATSMSMessage.MessageStatus.Read;
                            }
                            else
                            {
                                newStatus = ATSMSMessage.MessageStatus.Unprocessed;
                            }
                        }
                        catch (Exception exc)
                        {
                            // The error is shown with the sender's number, and the walk moves on
                            // to the next logger.
                            m_Host.ErrorMessage(msg.PhoneNumber + " : " + exc.Message);
                            continue;
                        }
                        finally
                        {
                            //update the status of the SMS message in the database. Once the client is let go,
                            //the message keeps its status for the next connection.
                            if (IsArchive)
                            {
                                // Archive messages update their archive file, and the others
                                // update the live store. Both calls read m_Client at this moment,
                                // not the client the caller started with.
                                m_Client?.UpdateArchiveSMSMessageStatus(archivefilename, new List<ATSMSMessage>() { msg }, ATSMSMessage.MessageType.SMSMessage, newStatus);
                            }
                            else
                            {
                                m_Client?.UpdateSMSMessageStatus(new List<ATSMSMessage>() { msg }, ATSMSMessage.MessageType.SMSMessage, newStatus);
                            }
                        }
                        // Only the first accepting logger gets the message.
                        break;
                    }
                    else
                    {
                        // Posted for each logger that declines before one accepts.
                        m_Host.WarningMessage("Could not process message from " + msg.PhoneNumber.ToString());
                    }
                }
            }
            return bSaved;
        }

        #region Toolbar

        /// <summary>
        /// True only when SMS is enabled and the connection type equals GSM's name. It is false for
        /// a missing or empty Connection value.
        /// </summary>
        private bool CanShowToolBar()
        {
            ConfigFile cfg = new ConfigFile();
            if (cfg.GetBoolean("InternetSMS", "EnableSMS", false) && cfg.GetString("InternetSMS", "Connection", "") == SMSProperties.ConnectionType.GSM.ToString())
            {
                return true;
            }
            return false;
        }

        private delegate void delShowToolbar(bool show);
        /// <summary>
        /// Runs ShowToolBarEx on the parent's UI thread with a blocking Invoke. It does nothing
        /// until the toolbar has a parent whose handle exists.
        /// </summary>
        private void ShowToolBar(bool show)
        {
            if (m_pwToolBar != null && m_pwToolBar.Parent != null)
            {
                delShowToolbar delShowToolbarDel = ShowToolBarEx;
                if (m_pwToolBar.Parent.IsHandleCreated)
                {
                    m_pwToolBar.Parent.Invoke(delShowToolbarDel, new object[] { show });
                }
            }
        }

        /// <summary>
        /// shows the toolbar associated with this service
        /// </summary>
        private void ShowToolBarEx(bool show)
        {
            m_pwToolBar.Visible = show;
            // Hiding the toolbar also closes any open form. Its FormClosed handler then clears
            // m_MessagesFrm.
            if (m_pwToolBar.Visible == false)
            {
                if (m_MessagesFrm != null)
                {
                    m_MessagesFrm.Close();
                }
            }
        }

        #endregion

        #region Show Messages

        private delegate void ShowMessageDelegate(string message);

        /// <summary>
        /// Shows the message to the operater via the main host pop up
        /// </summary>
        /// <param name="strMessage"></param>
        private void ShowMessage(string strMessage)
        {
            Host.GetSynchronizationContext().Post(
            state =>
            {
                MessageBox.Show(Host.MainForm, strMessage, Language.srSMSServivePlugin, MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.Host.Message(strMessage);
            }, null);
        }

        /// <summary>
        /// Used whenever the service is not reachable, both when sending fails and when a form or
        /// backlog needs a connection.
        /// </summary>
        private void ShowServiceNotFoundDialog()
        {
            Host.GetSynchronizationContext().Post(
            state =>
            {
                MessageBox.Show(Host.MainForm, Language.srOneOrMoreMessagesNotSentCaption, Language.srSMSServivePlugin, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.Host.WarningMessage(Language.srOneOrMoreMessagesNotSentCaption);
            }, null);
        }
        #endregion

        #region Errors
        /// <summary>
        /// Logs the message and the stack trace as one string.
        /// </summary>
        public void Error(Exception ex)
        {
            Error(ex.Message + ex.StackTrace);
        }

        public void Error(string msg)
        {
            try
            {
                ApplicationLog.Instance.Error(msg);
                // Any failure while logging is swallowed, so Error can be called from catch blocks
                // without throwing again.
                m_Host.ErrorMessage(true, msg);
            }
            catch
            {
            }
        }
        #endregion

        /// <summary>
        /// Reads the number with the configured country's dialing code and returns its local form.
        /// </summary>
        string ConvertToLocalPhoneNumber(string phoneNumber)
        {
            string strDialingCode = new ConfigFile().GetString("DialingCode", "Country", "United_Kingdom");

            //Convert phone number from international to local
            PhoneNumber localPhoneNum = new PhoneNumber(phoneNumber);
            DialingCode dialingCode = PhoneNumber.DialingCodesList.GetDialingCode(strDialingCode);
            localPhoneNum.SelectedDialingCode = dialingCode;
            phoneNumber = localPhoneNum.LocalNumber;

            return phoneNumber;
        }
        public void ShowSettings(Control parent)
        {
            ConfigFile cfg = new ConfigFile();

            // A connected client adds the modem port and the list of port names to the dialog.
            // Otherwise only server and port can be edited.
            if (m_Client != null)
            {
                if (m_Client.Connected)
                {
                    ModemProperties modemProperties = m_Client.GetProperties(typeof(ModemProperties)) as ModemProperties;
                    if (modemProperties != null)
                    {
                        ServiceSettingsFrm settings = new ServiceSettingsFrm(
                        m_Client.Connected,
                        cfg.GetString("InternetSMS", "SMSServiceServer", "LocalHost"),
                        cfg.GetString("InternetSMS", "SMSServicePort", "8082"),
                            modemProperties.Port,
                            modemProperties.GetPortNames());

                        if (settings.ShowDialog(parent) == DialogResult.OK)
                        {
                            // Changes to server and port are only written to config here. The open
                            // connection keeps running until the next Start.
                            cfg.SetString("InternetSMS", "SMSServiceServer", settings.Server);
                            cfg.SetString("InternetSMS", "SMSServicePort", settings.Port);

                            //has the port name been changed for ther InternetSMS plugin
                            if (modemProperties.Port != settings.ModemPort)
                            {
                                //save new properties
                                modemProperties.Port = settings.ModemPort;
                                m_Client.SaveProperties(modemProperties);
                            }
                        }
                        settings = null;
                    }
                }
                else
                {
                    ShowLocalSettings(parent, cfg);
                }
            }
            else
            {
                ShowLocalSettings(parent, cfg);
            }
        }

        private void ShowLocalSettings(Control parent, ConfigFile cfg)
        {
            // Opens with no modem port and no port list, since there is no service to read them
            // from.
            ServiceSettingsFrm settings = new ServiceSettingsFrm(false, cfg.GetString("InternetSMS", "SMSServiceServer", "LocalHost"), cfg.GetString("InternetSMS", "SMSServicePort", "8082"), "",null);
            if (settings.ShowDialog(parent) == DialogResult.OK)
            {
                cfg.SetString("InternetSMS", "SMSServiceServer", settings.Server);
                cfg.SetString("InternetSMS", "SMSServicePort", settings.Port);
                // Saving here restarts the connection with the new server and port.
                Start();
            }
            settings = null;
        }

        /// <summary>
        /// Called externally in order to access functionality on the server
        /// </summary>
        /// <returns>ServerPortal</returns>
        public ServerPortal GetServerController()
        {
            // Null when no client exists. Otherwise the client's Server object is returned.
            if (m_Client != null)
                return m_Client.Server;

            return null;
        }

        public ModemProperties GetModem()
        {
            // Null when there is no client or no modem properties. A failure is logged and also
            // returns null.
            try
            {
                if (m_Client != null)
                {
                    return m_Client.GetProperties(typeof(ModemProperties)) as ModemProperties;
                }
            }
            catch (Exception exc)
            {
                Error(exc);
            }
            return null;
        }
        #endregion
    }
}
