/*
 * Connects to a remote SMS server over .NET Remoting TCP and registers a callback object so the
 * server can push modem, signal, registration and message updates, which this class stores in
 * properties and re-raises as its own events. CreateRemoteObjects must run before any server call:
 * it registers a TCP channel, obtains the ServerPortal proxy, wires the callback handlers and
 * starts a one-second ping timer. Server requests go through RunVoidDelegate or RunReturnDelegate,
 * which treat any exception as a lost connection by raising Disconnected and releasing the remote
 * objects; the Thread variant queues the call on a thread pool thread. Page settings for live and
 * archived message lists are kept in two PageInfo lists, loaded and saved through the shared
 * Settings instance and updated per message type on each request, each list guarded by its own
 * lock object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Runtime.Remoting;
using System.ComponentModel;
using System.IO;
using System.Timers;
using System.Xml.XPath;
using Valmebex.ATSMS.Remote.SMS;

namespace Valmebex.ATSMS.Remote.Client
{
    public class SMSClient : IDisposable
    {
        #region events
        /// <summary>
        /// Raised by GetLogMessages with server log lines, and by ClientExceptionOccurred with a
        /// single exception message.
        /// </summary>
        public delegate void AppLogMessagesHandler(String[] msgs);
        public event AppLogMessagesHandler AppLogMessages;

        /// <summary>
        /// Raised by GetMessages(object[]) without a null check, so subscribe before requesting
        /// pages; with no handler the call throws, and RunVoidDelegate then raises Disconnected and
        /// releases the connection.
        /// </summary>
        public delegate void SMSMessagesHandler(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, int intTotalMessages);
        public event SMSMessagesHandler SMSMessages;

        /// <summary>
        /// Raised by GetArchiveMessages; the file may be null, and the list is empty when the file
        /// is null or the server call fails.
        /// </summary>
        public delegate void ArchiveSMSMessagesHandler(System.IO.FileInfo file, ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, int intTotalMessages);
        public event ArchiveSMSMessagesHandler ArchivedSMSMessages;

        public delegate void ArchiveFileHandler(List<System.IO.FileInfo> files);
        public event ArchiveFileHandler ArchivedFiles;

        /// <summary>
        /// Raised when a ping fails or when a call wrapped by RunVoidDelegate or RunReturnDelegate
        /// throws.
        /// </summary>
        public delegate void DisconnectedHandler();
        public event DisconnectedHandler Disconnected;


        #pragma warning disable 0067
        /// <summary>
        /// These are relayed one-to-one by the m_Callback_ handlers below; Message also carries
        /// exceptions caught in ReleaseRemoteObjects.
        /// </summary>
        public event MessageHandler Message;
        public event SMSMessageHandler SMSMessage;
        public event SignalStrengthChangedHandler SignalStrengthChanged;
        public event NetworOperatorChangedHandler NetworkOperatorChanged;
        public event RegistrationStatusChangedHandler RegistrationStatusChanged;
        public event UpdatePropertiesHandler PropertyChanged;
        public event SMSStatusChangedHandler SMSStatusChanged;
        public event ModemStatusChangedHandler ModemStatusChanged;
        public event ArchiveSMSMessageHandler ArchivedSMSMessage;
        #pragma warning restore 0067
        
        #endregion

        #region Private Fields
        /// <summary>
        /// Remote proxy; null until CreateRemoteObjects succeeds, and null again after
        /// ReleaseRemoteObjects or a failed ping.
        /// </summary>
        private ServerPortal m_Server;
        /// <summary>
        /// Passed to the server in RegisterClient, Ping and UnRegisterClient; a new instance is
        /// created on each connect.
        /// </summary>
        private CallbackClient m_Callback;
        /// <summary>
        /// Registered with port 0, so the system picks a free local port on which the server's
        /// callbacks arrive.
        /// </summary>
        private TcpChannel m_TCPChannel;
        /// <summary>
        /// GetLogMessages requests the log only while this is false.
        /// </summary>
        private bool m_GotMsgs;
        /// <summary>
        /// Created once and reused across reconnects; stopped while a ping is in progress.
        /// </summary>
        private System.Timers.Timer m_PingTimer;
        /// <summary>
        /// Set to true only after the whole connect sequence completes; read by Connected together
        /// with Server.
        /// </summary>
        private bool m_Connected;
        private String m_strServer = "LocalHost";
        private int m_Port = 8082;
        /// <summary>
        /// Entries are added by LoadPageInfo and replaced per message type by UpdatePage; guarded
        /// by LockPageInfo, while the archive list below is guarded by LockArchivePageInfo.
        /// </summary>
        private List<PageInfo> m_PageInformation = new List<PageInfo>();
        private List<PageInfo> m_ArchivePageInformation = new List<PageInfo>();
        #endregion

        /// <summary>
        /// Wrapped server calls receive their arguments as one object array, and each target method
        /// casts them by fixed position.
        /// </summary>
        public delegate void InvokeMethodDelegate(params object[] objects);
        public delegate void InvokeMethodThreadDelegate(InvokeMethodDelegate del,params object[] objects);
        public delegate object InvokeReturnMethodDelegate(params object[] objects);

        #region Properties

        /// <summary>
        /// DefaultValue is designer metadata only and does not initialise the property.
        /// </summary>
        [DefaultValue(0)]
        public float SignalStrength { get; private set; }
        /// <summary>
        /// NetworkOperator, RegistrationStatus and ModemStatus are set by the callback handlers
        /// before the matching event fires.
        /// </summary>
        public String NetworkOperator { get; private set; }
        public String RegistrationStatus { get; private set; }
        public String ModemStatus { get; private set; }

        [DefaultValue(false)]
        public bool IsRegistered { get; private set; }
        public ServerPortal Server
        {
            get { return m_Server; }
            set { m_Server = value; }
        }
        public CallbackClient Callback
        {
            get { return m_Callback; }
            set { m_Callback = value; }
        }
        

        /// <summary>
        /// Passed to the CallbackClient created on each connect.
        /// </summary>
        public String ID { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Stores the ID and endpoint only; no connection exists until CreateRemoteObjects is
        /// called.
        /// </summary>
        public SMSClient(String server, int port, String clientID)
        {
            ID = clientID;
            Init(server, port);
        }

        ~SMSClient()
        {
            Dispose();
        }

        /// <summary>
        /// A new endpoint takes effect on the next CreateRemoteObjects.
        /// </summary>
        public void Init(String server, int port)
        {
            m_strServer = server;
            m_Port = port;
        }
        #endregion

        /// <summary>
        /// m_Callback being non-null marks an established connection; ReleaseRemoteObjects nulls
        /// it, so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_Callback != null)
            {
                ReleaseRemoteObjects();
            }
        }

        #region Remoting
        public void CreateRemoteObjects()
        {
            try
            {
                // Takes the same lock as ReleaseRemoteObjects, so connect and release cannot
                // interleave.
                lock (this)
                {

                    // Removes the channel from a previous connect before registering a new one, so
                    // reconnecting does not register a second channel under the same default name.
                    if (m_TCPChannel != null)
                    {
                        ChannelServices.UnregisterChannel(m_TCPChannel);
                        m_TCPChannel = null;
                    }

                    BinaryClientFormatterSinkProvider clientProv = new BinaryClientFormatterSinkProvider();
                    BinaryServerFormatterSinkProvider serverProv = new BinaryServerFormatterSinkProvider();
                    // The server-side sink deserialises incoming callbacks at the Low filter
                    // level; the same level is also passed in the channel properties.
                    serverProv.TypeFilterLevel = TypeFilterLevel.Low;

                    IDictionary props = new Hashtable();
                    props["port"] = 0;
                    props["typeFilterLevel"] = serverProv.TypeFilterLevel;

                    m_TCPChannel = new TcpChannel(props, clientProv, serverProv);
                    ChannelServices.RegisterChannel(m_TCPChannel, false);

                    // Keeps Connected false until every step below has succeeded.
                    m_Connected = false;

                    String sURL = String.Format("tcp://{0}:{1}/", m_strServer, m_Port);
                    // Connect only builds a proxy; the first network traffic is RegisterClient, so
                    // an unreachable server surfaces there.
                    m_Server = (ServerPortal)RemotingServices.Connect(typeof(ServerPortal),  sURL + "ServerPortal");
                    m_Callback = new CallbackClient(ID);
                    m_Callback.MessageReceived += new  MessageHandler(m_Callback_MessageReceived);
                    m_Callback.SMSMessageReceived += new SMSMessageHandler(m_Callback_SMSMessageReceived);
                    m_Callback.UpdateProperties += new UpdatePropertiesHandler(m_Callback_UpdateProperties);
                    m_Callback.SignalStrengthChanged += new SignalStrengthChangedHandler(m_Callback_SignalStrengthChanged);
                    m_Callback.RegistrationStatusChanged += new RegistrationStatusChangedHandler(m_Callback_RegistrationStatusChanged);
                    m_Callback.NetworkOperatorChanged += new NetworOperatorChangedHandler(m_Callback_NetworkOperatorChanged);
                    m_Callback.SMSStatusChanged += new SMSStatusChangedHandler(m_Callback_SMSStatusChanged);
                    m_Callback.ModemStatusChanged += new ModemStatusChangedHandler(m_Callback_ModemStatusChanged);
                    m_Callback.ArchiveSMSMessageReceived += new ArchiveSMSMessageHandler(m_Callback_ArchiveSMSMessageReceived);

                    // The first remote call; a refused connection is raised here as a
                    // SocketException and handled by the catch blocks.
                    m_Server.RegisterClient(m_Callback); 

                    // The timer and its Elapsed handler are created only once, so repeated
                    // connects do not add duplicate handlers.
                    if (m_PingTimer == null)
                    {
                        m_PingTimer = new System.Timers.Timer();
                        m_PingTimer.Interval = 1000;
                        m_PingTimer.Elapsed += new ElapsedEventHandler(m_PingTimer_Elapsed);
                    }

                    // Starts pinging every 1000 ms; m_PingTimer_Elapsed restarts the timer after
                    // each successful ping.
                    m_PingTimer.Enabled = true;
                    m_Connected = true;
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                // Cleans up the partial connection first, then reports a refused socket with the
                // localised failure text; other exceptions are rethrown after the same cleanup.
                ReleaseRemoteObjects();
                throw new Exception(Language.srFailedConnectServer);
            }
            catch (Exception ex)
            {
                ReleaseRemoteObjects();
                throw ex;
            }
        }

        /// <summary>
        /// Stops pinging, detaches the handlers and unregisters from the server, then clears
        /// Server, Callback and the channel in finally blocks whatever failed; errors are reported
        /// through Message instead of being thrown.
        /// </summary>
        public void ReleaseRemoteObjects()
        {
            try
            {
                lock (this)
                {
                    if (m_PingTimer != null)
                    {
                        // The timer is stopped rather than disposed, so CreateRemoteObjects can
                        // enable it again.
                        m_PingTimer.Stop();
                    }

                    if (m_Callback != null)
                    {
                        // Removing a new delegate instance works because delegate equality
                        // compares the target and the method.
                        m_Callback.MessageReceived -= new MessageHandler(m_Callback_MessageReceived);
                        m_Callback.SMSMessageReceived -= new SMSMessageHandler(m_Callback_SMSMessageReceived);
                        m_Callback.UpdateProperties -= new UpdatePropertiesHandler(m_Callback_UpdateProperties);
                        m_Callback.SignalStrengthChanged -= new SignalStrengthChangedHandler(m_Callback_SignalStrengthChanged);
                        m_Callback.RegistrationStatusChanged -= new RegistrationStatusChangedHandler(m_Callback_RegistrationStatusChanged);
                        m_Callback.NetworkOperatorChanged -= new NetworOperatorChangedHandler(m_Callback_NetworkOperatorChanged);
                        m_Callback.SMSStatusChanged -= new SMSStatusChangedHandler(m_Callback_SMSStatusChanged);
                        m_Callback.ModemStatusChanged -= new ModemStatusChangedHandler(m_Callback_ModemStatusChanged);
                        m_Callback.ArchiveSMSMessageReceived -= new ArchiveSMSMessageHandler(m_Callback_ArchiveSMSMessageReceived);
                        
                        if (m_Server != null)
                        {
                            // A remote call that throws when the server is gone; the exception
                            // goes to the catch block below.
                            m_Server.UnRegisterClient(m_Callback);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Message != null)
                {
                    Message(new ServerMessage(ServerMessage.SourceType.Remoting, ex));
                }
            }
            finally
            {
                // Runs after any failure, so Connected reads false afterwards.
                m_Server = null;
                m_Callback = null;
                // Unregistration errors are ignored, and the field is cleared either way so the
                // next connect builds a fresh channel.
                try
                {
                    if (m_TCPChannel != null)
                    {
                        ChannelServices.UnregisterChannel(m_TCPChannel);
                    }
                }
                catch { }
                finally
                {
                    m_TCPChannel = null;
                }
            }
        }

        /// <summary>
        /// The property is set before the event, so handlers reading ModemStatus see the new value.
        /// </summary>
        void m_Callback_ModemStatusChanged(string status)
        {
            ModemStatus = status;
            if (ModemStatusChanged != null)
            {
                ModemStatusChanged(status);
            }
        }

        void m_Callback_ArchiveSMSMessageReceived(string filename, ATSMSMessage.MessageType type, ATSMSMessage msg)
        {
            if (ArchivedSMSMessage != null)
            {
                ArchivedSMSMessage(filename, type, msg);
            }
        }

        void m_Callback_SMSStatusChanged(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus)
        {
            if (SMSStatusChanged != null)
            {
                SMSStatusChanged(type, msgs, newStatus);
            }
        }

        void m_Callback_NetworkOperatorChanged(string operatorName)
        {
            // Null or empty names are neither stored nor raised, so NetworkOperator keeps the last
            // non-empty name.
            if (operatorName != null && operatorName != string.Empty)
            {
                NetworkOperator = operatorName;
                if (NetworkOperatorChanged != null)
                {
                    NetworkOperatorChanged(operatorName);
                }
            }
        }

        /// <summary>
        /// Both values are stored before the event fires.
        /// </summary>
        void m_Callback_RegistrationStatusChanged(String status, bool isRegistered)
        {
            RegistrationStatus = status;
            IsRegistered = isRegistered;
            if (RegistrationStatusChanged != null)
            {
                RegistrationStatusChanged(status, isRegistered);
            }
        }

        void m_Callback_UpdateProperties(Valmebex.ATSMS.Remote.ServerProperties.BaseProperties properties)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(properties);
            }
        }

        /// <summary>
        /// Stored before raising, like the other status handlers.
        /// </summary>
        void m_Callback_SignalStrengthChanged(Single signal)
        {
            SignalStrength = signal;
            if (SignalStrengthChanged != null)
            {
                SignalStrengthChanged(signal);
            }
        }

        void m_Callback_MessageReceived(ServerMessage msg)
        {
            if (Message != null)
            {
                Message(msg);
            }
        }

        void m_Callback_SMSMessageReceived(ATSMSMessage.MessageType type, ATSMSMessage msg)
        {
            if (SMSMessage != null)
            {
                SMSMessage(type, msg);
            }
        }

        /// <summary>
        /// Expects objects[0] as the PageInfo and objects[1] as the condition, the reverse of
        /// GetMessages(object[]); records the page, then queries on the caller's thread and
        /// discards the total count.
        /// </summary>
        object GetMessagesSync(params object[] objects)
        {
            int intMessageCount = 0;

            lock (LockPageInfo)
            {
                UpdatePage(m_PageInformation, (PageInfo)objects[0]);
            }
                        
            return Server.GetMessages((String)objects[1], (PageInfo)objects[0], out intMessageCount);
        }

        /// <summary>
        /// Runs on the caller's thread and returns null if the server call fails, after
        /// Disconnected has been raised.
        /// </summary>
        public List<ATSMSMessage> GetMessagesSync(PageInfo page, String strExpressionCondition)
        {
            return (List<ATSMSMessage>)RunReturnDelegate(new InvokeReturnMethodDelegate(GetMessagesSync), page, strExpressionCondition);
        }

        public void GetMessages(PageInfo page, String strExpressionCondition)
        {
            // The result arrives through SMSMessages; the arguments are given as condition then
            // page to match GetMessages(object[]).
            RunVoidDelegateThread(new InvokeMethodDelegate(GetMessages), strExpressionCondition, page);
        }

        /// <summary>
        /// Queues one request per page, each with an empty condition; each reply raises SMSMessages
        /// separately and in no fixed order.
        /// </summary>
        public void GetMessages(List<PageInfo> pages)
        {
            foreach (PageInfo p in pages)
            {
                RunVoidDelegateThread(new InvokeMethodDelegate(GetMessages), 
                    String.Empty,
                    p);
            }
        }


        /// <summary>
        /// Separate locks let live and archive page updates proceed independently.
        /// </summary>
        object LockPageInfo = new object();
        object LockArchivePageInfo = new object();

        /// <summary>
        /// objects[0] is the condition and objects[1] the page; on any server error SMSMessages is
        /// still raised with an empty list and a count of 0, so listeners always get a reply.
        /// </summary>
        void GetMessages(params object[] objects)
        {
            int intMessageCount = 0;
            List<ATSMSMessage> msgs;

            try
            {
                lock (LockPageInfo)
                {
                    UpdatePage(m_PageInformation, (PageInfo)objects[1]);
                }
                msgs = Server.GetMessages((String)objects[0], (PageInfo)objects[1], out intMessageCount);
                SMSMessages((((PageInfo)objects[1]).MessageType), msgs, intMessageCount);
            }
            catch
            {
                SMSMessages((((PageInfo)objects[1]).MessageType), new List<ATSMSMessage>(), intMessageCount);
            }
        }

        /// <summary>
        /// Stores the caller's list reference itself, so later UpdatePage calls change the caller's
        /// list.
        /// </summary>
        public void GetArchiveData(List<PageInfo> pages)
        {
            lock (LockArchivePageInfo)
            {
                m_ArchivePageInformation = pages;
            }
            RunVoidDelegateThread(new InvokeMethodDelegate(GetArchiveData), pages);
        }

        /// <summary>
        /// Fetches the file list on the worker thread and raises ArchivedFiles.
        /// </summary>
        void GetArchiveData(params object[] objects)
        {
            List<System.IO.FileInfo> files = GetArchiveFiles();

            if (ArchivedFiles != null)
            {
                ArchivedFiles(files);
            }

            foreach (PageInfo page in (List<PageInfo>)objects[0])
            {
            }
        }

        /// <summary>
        /// Returns the first file whose name contains strType (case-sensitive), or null when none
        /// matches or the list is empty; for example "Send" matches any name containing "Send".
        /// </summary>
        System.IO.FileInfo GetSelectedFile(string strType, List<System.IO.FileInfo> files)
        {
            System.IO.FileInfo selectedFile = null;
            foreach (System.IO.FileInfo file in files)
            {
                if (file.Name.Contains(strType))
                {
                    selectedFile = file;
                    break;
                }
            }
            return selectedFile;
        }

        public void GetArchiveMessages(System.IO.FileInfo file, PageInfo page)
        {
            // The condition is passed as an empty string; the array order is file, condition,
            // page.
            RunVoidDelegateThread(new InvokeMethodDelegate(GetArchiveMessages), file, "", page);
        }

        /// <summary>
        /// Replaces every entry with the same MessageType; a type with no entry is not added. For
        /// example, with [Send, Received] and a new Received page, index 1 is replaced.
        /// </summary>
        private void UpdatePage(List<PageInfo> pageInfo, PageInfo newPage)
        {
            for (int i = 0; i < pageInfo.Count; i++)
            {
                if (pageInfo[i].MessageType == newPage.MessageType)
                    pageInfo[i] = newPage;
            }
        }

        /// <summary>
        /// objects are file, condition and page; a null file gives an empty list without a server
        /// call, and a failed call gives an empty list with a total of 0.
        /// </summary>
        void GetArchiveMessages(params object[] objects)
        {
            int intTotalMessages = 0;
            try
            {
                lock (LockArchivePageInfo)
                {
                    UpdatePage(m_ArchivePageInformation, (PageInfo)objects[2]);
                }

                if ((System.IO.FileInfo)objects[0] != null)
                {
                    List<ATSMSMessage> msgs = Server.GetArchiveMessages((System.IO.FileInfo)objects[0], (String)objects[1], (PageInfo)objects[2], out intTotalMessages);
                    if (ArchivedSMSMessages != null)
                        ArchivedSMSMessages((System.IO.FileInfo)objects[0], (((PageInfo)objects[2]).MessageType), msgs, intTotalMessages);
                }
                else
                {
                    if (ArchivedSMSMessages != null)
                        ArchivedSMSMessages((System.IO.FileInfo)objects[0], (((PageInfo)objects[2]).MessageType), new List<ATSMSMessage>(), intTotalMessages);
                }
            }
            catch
            {
                if (ArchivedSMSMessages != null)
                    ArchivedSMSMessages((System.IO.FileInfo)objects[0], (((PageInfo)objects[2]).MessageType), new List<ATSMSMessage>(), intTotalMessages);
            }
        }

        /// <summary>
        /// Converts each path string from the server into a FileInfo; any error, including a null
        /// Server, returns an empty list, so failure looks the same as having no archives.
        /// </summary>
        public List<System.IO.FileInfo> GetArchiveFiles()
        {
            try
            {
                List<System.IO.FileInfo> lstFileInfos = new List<FileInfo>();
                foreach (String s in Server.GetArchiveFiles())
                {
                    lstFileInfos.Add(new System.IO.FileInfo(s));
                }
                return lstFileInfos;
            }
            catch
            {
            }

            return new List<System.IO.FileInfo>();
        }

        /// <summary>
        /// Queues three refreshes: one request per live page, the archive file list, and the
        /// application log.
        /// </summary>
        public void GetServerData()
        {
            GetMessages(m_PageInformation);
            GetArchiveData(m_ArchivePageInformation);
            RunVoidDelegateThread(new InvokeMethodDelegate(GetLogMessages));
        }

        /// <summary>
        /// Setting AppName reloads Settings from that application's file. Entries are appended
        /// rather than replaced, so a second call adds another Send/Received pair and UpdatePage
        /// then updates both copies.
        /// </summary>
        public List<PageInfo> LoadPageInfo(String AppName, bool IsArchive)
        {
            Valmebex.ATSMS.Remote.Common.Settings.Instance.AppName = AppName;
            String strPath = String.Empty;
            List<PageInfo> pageInfo = IsArchive ? m_ArchivePageInformation : m_PageInformation;
            // For an archive the Send page size is read from "SMSMessages/Archive/Send/PageSize";
            // otherwise from "SMSMessages/Send/PageSize".
            if (IsArchive)
            {
               strPath = "SMSMessages/Archive/";
            }
            else
            {
                strPath = "SMSMessages/";
            }

            int intSentPageSize = Valmebex.ATSMS.Remote.Common.Settings.Instance.Get(strPath + "Send/PageSize", 100);
            int intSentPageStart = Valmebex.ATSMS.Remote.Common.Settings.Instance.Get(strPath + "Send/PageStart", 1);
            // The stored text must be a SortBy name; Enum.Parse throws for any other value. The
            // default is "DateTime".
            PageInfo.SortBy sortSent = (PageInfo.SortBy)Enum.Parse(typeof(PageInfo.SortBy), Valmebex.ATSMS.Remote.Common.Settings.Instance.Get(strPath + "Send/Sort", "DateTime"));
            // SavePageInfo writes true when the page's SortOrder is XmlSortOrder.Ascending; the
            // same bool is passed to the PageInfo constructor here.
            bool sortSentOrder = Valmebex.ATSMS.Remote.Common.Settings.Instance.Get(strPath + "Send/SortOrder", false);

            pageInfo.Add(new PageInfo(ATSMSMessage.MessageType.Send, intSentPageStart, intSentPageSize, sortSent, sortSentOrder));

            int intRecPageSize = Valmebex.ATSMS.Remote.Common.Settings.Instance.Get(strPath + "Received/PageSize", 100);
            int intRecPageStart = Valmebex.ATSMS.Remote.Common.Settings.Instance.Get(strPath + "Received/PageStart", 1);
            PageInfo.SortBy sortRec = (PageInfo.SortBy)Enum.Parse(typeof(PageInfo.SortBy), Valmebex.ATSMS.Remote.Common.Settings.Instance.Get(strPath + "Received/Sort", "DateTime"));
            bool sortRecOrder = Valmebex.ATSMS.Remote.Common.Settings.Instance.Get(strPath + "Received/SortOrder", false);

            pageInfo.Add(new PageInfo(ATSMSMessage.MessageType.Received, intRecPageStart, intRecPageSize, sortRec, sortRecOrder));

            return pageInfo;
        }

        /// <summary>
        /// Writes PageSize, PageStart, Sort and SortOrder under a path built from
        /// MessageType.ToString(), matching the keys LoadPageInfo reads; each Write saves the whole
        /// file, so two pages cause eight saves.
        /// </summary>
        public void SavePageInfo(String AppName, bool IsArchive)
        {
            Valmebex.ATSMS.Remote.Common.Settings.Instance.AppName = AppName;

            foreach (PageInfo p in (IsArchive ? m_ArchivePageInformation : m_PageInformation))
            {
                String strPath = String.Empty;

                if (IsArchive)
                {
                    strPath = String.Format("SMSMessages/Archive/{0}/", p.MessageType.ToString());
                }
                else
                {
                    strPath = String.Format("SMSMessages/{0}/", p.MessageType.ToString());
                }

                Valmebex.ATSMS.Remote.Common.Settings.Instance.Write(strPath + "PageSize", p.Count);
                Valmebex.ATSMS.Remote.Common.Settings.Instance.Write(strPath + "PageStart", p.Start);
                Valmebex.ATSMS.Remote.Common.Settings.Instance.Write(strPath + "Sort", p.SortColumn.ToString());
                Valmebex.ATSMS.Remote.Common.Settings.Instance.Write(strPath + "SortOrder", p.SortOrder == XmlSortOrder.Ascending);
            }
        }

        /// <summary>
        /// Only the exception message is forwarded.
        /// </summary>
        private void ClientExceptionOccurred(Exception ex)
        {
            if (AppLogMessages != null)
            {
                AppLogMessages(new String[] { ex.Message });
            }
        }

        /// <summary>
        /// Stops the timer first so a slow ping never overlaps the next tick. The timer restarts
        /// only after a successful ping while Server is still set; any failure clears the
        /// connection, raises Disconnected and leaves the timer stopped until CreateRemoteObjects
        /// enables it again.
        /// </summary>
        private void m_PingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            m_PingTimer.Stop();
            try
            {
                lock (m_PingTimer)
                {
                    if (m_Server != null)
                    {
                        // A ReConnected answer triggers a fresh request for every live page.
                        if (m_Server.Ping(m_Callback) == ServerBase.PingReponse.ReConnected)
                        {
                            GetMessages(m_PageInformation);
                        }

                        m_PingTimer.Start();
                    }
                }
            }
            catch
            {
                try
                {
                    m_Server = null;
                    m_PingTimer.Stop();
                    ReleaseRemoteObjects();
                    if (Disconnected != null)
                        Disconnected();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Any exception raises Disconnected first, while Server is still set, then releases the
        /// connection; it is not rethrown, so callers never see it.
        /// </summary>
        private void RunVoidDelegate(InvokeMethodDelegate d, params object[] objects)
        {
            try
            {
                d(objects);
            }
            catch
            {
                if (Disconnected != null)
                    Disconnected();
                ReleaseRemoteObjects();
            }
        }

        private void RunVoidDelegateThread(InvokeMethodDelegate del,params object[] objects)
        {
            // BeginInvoke runs RunVoidDelegate on a thread pool thread, so events raised by the
            // target fire off the caller's thread and UI handlers must marshal back.
            new InvokeMethodThreadDelegate(RunVoidDelegate).BeginInvoke(del, objects, null, null);
        }

        /// <summary>
        /// Returns null on failure; callers that cast the result receive null, and SaveProperties
        /// maps it to false.
        /// </summary>
        private object RunReturnDelegate(InvokeReturnMethodDelegate d, params object[] objects)
        {
            try
            {
                return d(objects);
            }
            catch
            {
                if (Disconnected != null)
                    Disconnected();
                ReleaseRemoteObjects();
            }
            return null;
        }

        /// <summary>
        /// Requests at most 100 log lines, and only when a subscriber exists; on failure it reports
        /// the exception text and then the localised failure message.
        /// </summary>
        private void GetLogMessages(params object[] objects)
        {
            if (!m_GotMsgs)
            {
                if (AppLogMessages != null)
                {
                    try
                    {
                        String[] msgs = Server.GetAppLogMessages(100);
                        AppLogMessages(msgs);
                    }
                    catch (Exception ex)
                    {
                        ClientExceptionOccurred(ex);
                        AppLogMessages(new String[] { Language.srFailedConnectServer });
                    }
                }
            }
        }

        void UpdateSMSMessageStatus(params object[] objects)
        {
            // The array order is messages, type, new status.
            Server.UpdateSMSMessageStatus((List<ATSMSMessage>)objects[0], (ATSMSMessage.MessageType)objects[1], (ATSMSMessage.MessageStatus)objects[2]);   
        }

        public void UpdateSMSMessageStatus(List<ATSMSMessage> msgs, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus)
        {
            // Runs synchronously on the caller's thread; failures are handled as a disconnect.
            RunVoidDelegate(new InvokeMethodDelegate(UpdateSMSMessageStatus), msgs, type, newStatus);
        }

        void UpdateArchiveSMSMessageStatus(params object[] objects)
        {
            // The array order is file name, messages, type, new status.
            Server.UpdateSMSArchiveStatus((String)objects[0], (List<ATSMSMessage>)objects[1], (ATSMSMessage.MessageType)objects[2], (ATSMSMessage.MessageStatus)objects[3]);   
        }

        public void UpdateArchiveSMSMessageStatus(String filename, List<ATSMSMessage> msgs, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus)
        {
            RunVoidDelegate(new InvokeMethodDelegate(UpdateArchiveSMSMessageStatus), filename, msgs, type, newStatus);
        }

        void SendSMS(params object[] objects)
        {
            // Casts by position: country code, message, phone number, logger type.
            Server.SendSMS((String)objects[0], (String)objects[1], (String)objects[2], (String)objects[3]);
        }
        public void SendSMS(String countrycode, String msg, String phonenumber, String loggertype)
        {
            try
            {
                // RunVoidDelegate already absorbs server errors, so this catch does not receive
                // them.
                RunVoidDelegate(new InvokeMethodDelegate(SendSMS), countrycode, msg, phonenumber, loggertype);
            }
            catch (Exception ex)
            {
                ClientExceptionOccurred(ex);
            }
        }

        Valmebex.ATSMS.Remote.ServerProperties.BaseProperties GetProperties(params object[] objects)
        {
            return (Valmebex.ATSMS.Remote.ServerProperties.BaseProperties)Server.GetProperties((Type)objects[0]);
        }

        public Valmebex.ATSMS.Remote.ServerProperties.BaseProperties GetProperties(System.Type propertiesType)
        {
            // Returns null if the server call fails.
            return (Valmebex.ATSMS.Remote.ServerProperties.BaseProperties)RunReturnDelegate(new InvokeReturnMethodDelegate(GetProperties), propertiesType); ;
        }

        public bool SaveProperties(Valmebex.ATSMS.Remote.ServerProperties.BaseProperties properties)
        {
            // A returned true unboxes through as bool? to true; a null result from a failure
            // becomes false.
            return (RunReturnDelegate(new InvokeReturnMethodDelegate(SaveProperties), properties) as bool?) ?? false;
        }

        object SaveProperties(params object[] objects)
        {
            return Server.SaveProperties((Valmebex.ATSMS.Remote.ServerProperties.BaseProperties)objects[0]);
        }


        public List<Valmebex.ATSMS.Remote.Props.AssemblyProps> GetVersionInfo()
        {
            // Returns null if the server call fails.
            return (List<Valmebex.ATSMS.Remote.Props.AssemblyProps>)RunReturnDelegate(new InvokeReturnMethodDelegate(GetVersionInfo));
        }


        object GetVersionInfo(params object[] objects)
        {
            return Server.GetVersionInfo();
        }


        public bool Connected
        {
            get
            {
                // Does not contact the server; it reflects the last connect and turns false once a
                // failed ping or a release clears Server.
                return (Server != null && m_Connected);
            }
        }
        #endregion
    }
}
