using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.IO;
using Valmebex.ATSMS.Remote.Props;
using Valmebex.ATSMS.Remote.ServerProperties;
using Valmebex.ATSMS.Remote.SMS;

namespace Valmebex.ATSMS.Remote
{
    /// <summary>
    /// The server portal class
    /// </summary>    
    public class ServerPortal : MarshalByRefObject
    {
        /// <summary>
        /// This is the base <see cref="ServerBase"/> class.
        /// </summary>
        ServerBase server = ServerBase.Instance;

        /// <summary>
        /// The clients to notify by the server events
        /// </summary>
        private List<CallbackClient> m_CallbackClients = new List<CallbackClient>();

        /// <summary>
        /// The server version information
        /// </summary>
        private List<AssemblyProps> m_VersionInfo = new List<AssemblyProps>();

        /// <summary>
        /// The one and only one instance of portal
        /// </summary>
        private static ServerPortal m_Instance = new ServerPortal();

        /// <summary>
        /// Initializes a new instance of server portal
        /// </summary>
        public ServerPortal()
        {

        }

        /// <summary>
        /// An unlimited lease keeps the well-known singleton alive between calls. If the lease
        /// expired, remoting would create a new portal, which would read ServerBase.Instance again.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Destruct server portal
        /// </summary>
        ~ServerPortal()
        {

        }

        /// <summary>
        /// Gets the instance
        /// </summary>
        public static ServerPortal Instance { get { return m_Instance; } }

        /// <summary>
        /// Get version information of the participater assemblies
        /// </summary>
        /// <returns>A list of assembly infos</returns>
        public List<AssemblyProps> GetVersionInfo()
        {
            try
            {
                // If server is null because no ServerBase had been constructed when this portal
                // was created, the NullReferenceException is turned into an empty list.
                return server.GetVersionInfo();
            }
            catch
            {
                return new List<AssemblyProps>();
            }
        }

        /// <summary>
        /// Add version information of an assembly
        /// </summary>
        /// <param name="info">The assembly info</param>
        public void AddVersion(AssemblyProps info)
        {
            // Unlike GetVersionInfo, the forwarding methods below do not catch anything.
            // Exceptions from the server, including the base NotImplementedException, propagate to
            // the remote caller.
            server.AddVersion(info);
        }


        /// <summary>
        /// Notify registered clients that there has been an exception
        /// </summary>
        /// <param name="type">The type of the source of the exception</param>
        /// <param name="ex">The exception</param>
        public void Error(ServerMessage.SourceType type, Exception ex)
        {
            try
            {
                // The exception is wrapped in a ServerMessage and handed to the server. If that
                // fails, the error is only printed to the console and never returned to the
                // caller.
                ServerMessage(new ServerMessage(type, ex));
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                Console.WriteLine(exc.StackTrace);
            }
        }

        /// <summary>
        /// Notify registered clients that there has been a ServerMessage
        /// </summary>
        /// <param name="msg">The message</param>
        public void ServerMessage(ServerMessage msg)
        {
            // ServerBase.Message is virtual and throws unless a derived server overrides it.
            server.Message(msg);
        }

        /// <summary>
        /// Get a server properties
        /// </summary>
        /// <param name="objectType">The requested type</param>
        /// <returns>A serializable object <see cref="BaseProperties"/></returns>
        public object GetProperties(Type objectType)
        { 
            return server.GetProperties(objectType); 
        }

        /// <summary>
        /// Save a server properties
        /// </summary>
        /// <param name="properties">Requesting properties</param>
        public bool SaveProperties(BaseProperties properties)
        {
            return server.SaveProperties(properties);
        }

        /// <summary>
        /// Get the recent application logger messages
        /// </summary>
        /// <param name="count">The record number</param>
        public string[] GetAppLogMessages(int count)
        {
            return server.GetAppLogMessages(count);
        }

        /// <summary>
        /// Ping the callback client to check if still alive
        /// </summary>
        /// <param name="client">The client to check its reachability</param>
        /// <returns>
        /// A value of type <see cref="ServerBase.PingReponse"/>
        /// </returns>
        public ServerBase.PingReponse Ping(CallbackClient client)
        {
            // A client whose id is unknown to the server is registered as a side effect and gets
            // ReConnected back.
            return server.Ping(client);
        }

        /// <summary>
        /// Register a client
        /// </summary>
        /// <param name="client">The client to be registered</param>
        public void RegisterClient(CallbackClient client)
        {
            // Registering the same proxy twice has no effect, because the server compares
            // references.
            server.RegisterClient(client);
        }

        /// <summary>
        /// Unregister a client
        /// </summary>
        /// <param name="client">The client to be unregistered</param>
        public void UnRegisterClient(CallbackClient client)
        {
            server.UnRegisterClient(client);
        }

        /// <summary>
        /// Gets SMS/Emessage
        /// </summary>
        /// <param name="strExpressionCondition">A sql like expression</param>
        /// <param name="info">The page info</param>
        /// <param name="intTotalMessages">The total messages</param>
        /// <returns>Returns <see cref="ATSMSMessage"/> as list.</returns>
        public List<ATSMSMessage> GetMessages(string strExpressionCondition, PageInfo info, out int intTotalMessages)
        {
            // The out value is filled in by the server and returned to the remote caller along
            // with the list.
            return server.GetMessages(strExpressionCondition, info, out intTotalMessages);
        }


        /// <summary>
        /// Gets SMS/Emessage archive
        /// </summary>
        /// <param name="file">The archive file</param>
        /// <param name="strExpressionCondition">A sql like expression</param>
        /// <param name="info">The page info</param>
        /// <param name="intTotalMessages">The total messages</param>
        /// <returns>Returns <see cref="ATSMSMessage"/> as list.</returns>
        public List<ATSMSMessage> GetArchiveMessages(FileInfo file, string strExpressionCondition, PageInfo info, out int intTotalMessages)
        {
            return server.GetArchiveMessages(file, strExpressionCondition, info, out intTotalMessages);
        }

        /// <summary>
        /// Gets all archive files
        /// </summary>
        /// <returns>Returns <see cref="String"/> as list.</returns>
        public List<string> GetArchiveFiles()
        {
            return server.GetArchiveFiles();
        }

        /// <summary>
        /// Update messages status
        /// </summary>
        /// <param name="msgs">The messages</param>
        /// <param name="type">The message type</param>
        /// <param name="newStatus">The new status</param>
        public void UpdateSMSMessageStatus(List<ATSMSMessage> msgs, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus)
        {
            server.UpdateSMSMessageStatus(msgs, type, newStatus);
        }

        /// <summary>
        /// Update an archived messages status
        /// </summary>
        /// <param name="file">The archive file</param>
        /// <param name="msgs">The messages</param>
        /// <param name="type">The message type</param>
        /// <param name="newStatus">The new status</param>
        public void UpdateSMSArchiveStatus(string file, List<ATSMSMessage> msgs, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus)
        {
            server.UpdateSMSArchiveStatus(file, msgs, type, newStatus);
        }

        /// <summary>
        /// Sends an sms message
        /// </summary>
        /// <param name="countryCode">The country code</param>
        /// <param name="msg">The message</param>
        /// <param name="phoneNumber">The phone number</param>
        /// <param name="loggerType">The logger type</param>
        public void SendSMS(string countryCode, string msg, string phoneNumber, string loggerType)
        {
            server.SendSMS(countryCode, msg, phoneNumber, loggerType);
        }
    }
}
