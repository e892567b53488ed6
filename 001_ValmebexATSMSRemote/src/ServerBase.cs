using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Windows.Forms;
using Valmebex.ATSMS.Remote.SMS;
using Valmebex.ATSMS.Remote.ServerProperties;
using System.Reflection;
using System.IO;
using Valmebex.ATSMS.Remote.Props;
using System.Runtime.Serialization.Formatters;
using System.Collections;
using System.Net.Sockets;

namespace Valmebex.ATSMS.Remote
{
    /// <summary>
    /// The server base class
    /// </summary>
    public class ServerBase
    {
        /// <summary>
        /// The remoting channel
        /// </summary>
        private TcpChannel m_Channel;

        /// <summary>
        /// The clients to notify by the server events
        /// </summary>
        private List<CallbackClient> m_CallbackClients = new List<CallbackClient>();

        /// <summary>
        /// The server version information
        /// </summary>
        private List<AssemblyProps> m_VersionInfo = new List<AssemblyProps>();

        /// <summary>
        /// Guards m_CallbackClients. Every read and write of the list in this class, including the
        /// broadcast loop in ClientRegisteringVoid, takes this lock.
        /// </summary>
        private object LockRegister = new object();

        /// <summary>
        /// Initializes a new instance of the server class
        /// </summary>
        public ServerBase()
        {
            // The most recently constructed server becomes the static instance. ServerPortal
            // copies that instance in its field initializer, so a server must exist before the
            // remoting singleton portal is first created.
            m_Instance = this;
        }

        /// <summary>
        /// Message the clients
        /// </summary>
        public virtual void Message(ServerMessage msg)
        {
            // Members that ServerPortal forwards to throw NotImplementedException naming the
            // method, unless a derived server overrides them.
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Notify registered clients that there has been a change with the arrived new message status
        /// </summary>
        /// <param name="type">The message type</param>
        /// <param name="msgs">The messages</param>
        /// <param name="newStatus">The new message status</param>
        public void StatusChanged(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus)
        {
            // The private overload of the same name runs once per registered client. The order of
            // the array (type, msgs, newStatus) must match the casts in that overload.
            ClientRegisteringVoidDelegate del = StatusChanged;
            ClientRegisteringVoid(del, new Object[] { type, msgs, newStatus });
        }

        /// <summary>
        /// Helper method to notify all registered clients with a new message type
        /// </summary>
        private void StatusChanged(CallbackClient client, params Object[] objects)
        {
            // Arguments are read by position. A wrong order causes an InvalidCastException, which
            // ClientRegisteringVoid treats like any other client failure, so every client would be
            // unregistered.
            client.UpdateSMSStatus((ATSMSMessage.MessageType)objects[0], (List<ATSMSMessage>)objects[1], (ATSMSMessage.MessageStatus)objects[2]);
        }

        /// <summary>
        /// Notify registered clients that there has been a change with the arrived new modem state
        /// </summary>
        /// <param name="modemState">The new modem state</param>
        public void UpdateModemState(string modemState)
        {
            ClientRegisteringVoidDelegate del = UpdateModemState;
            // new[] builds a string[], and array covariance converts it to object[]. It therefore
            // becomes the params array itself, and objects[0] is the string rather than a nested
            // array.
            ClientRegisteringVoid(del, new[] { modemState });
        }

        /// <summary>
        /// Helper method to notify all registered clients with a new modem state
        /// </summary>
        private void UpdateModemState(CallbackClient client, params Object[] objects)
        {
            client.UpdateModemStatus((String)objects[0]);
        }

        /// <summary>
        /// Update the registered client server properties
        /// </summary>
        /// <param name="controller">The server properties controller</param>
        public void UpdateProperties(BaseProperties controller)
        {
            ClientRegisteringVoidDelegate del = UpdateProperties;
            // As with the modem state, the BaseProperties[] is passed as the params array, so
            // objects[0] is the controller.
            ClientRegisteringVoid(del, new[] { controller });
        }

        /// <summary>
        /// Helper method to notify all registered clients with the new server properties
        /// </summary>
        private void UpdateProperties(CallbackClient client, params Object[] objects)
        {
            client.Update((BaseProperties)objects[0]);
        }

        /// <summary>
        /// Helper method to notify all registered clients with a new message to be displayed on the client
        /// </summary>
        /// <param name="msg">The message to be displayed on the client</param>
        public void ClientMessage(ServerMessage msg)
        {
            ClientRegisteringVoidDelegate del = ClientMessage;
            ClientRegisteringVoid(del, new[] { msg });
        }

        /// <summary>
        /// Helper method to notify all registered clients with a new message to be displayed on the client
        /// </summary>
        private void ClientMessage(CallbackClient client, params Object[] objects)
        {
            client.Send((ServerMessage)objects[0]);
        }

        /// <summary>
        /// Helper method to notify all registered clients with a new message to be displayed on the client
        /// </summary>
        /// <param name="type">The message type</param>
        /// <param name="msg">The message to be displayed on the client</param>
        public void ClientMessage(ATSMSMessage.MessageType type, ATSMSMessage msg)
        {
            // This overload broadcasts through ClientSMSMessage, not ClientMessage. The bool that
            // CallbackClient.Send returns is discarded.
            ClientRegisteringVoidDelegate del = ClientSMSMessage;
            ClientRegisteringVoid(del, new Object[] { type, msg });
        }

        /// <summary>
        /// Helper method to notify all registered clients with a new sms message
        /// </summary>
        private void ClientSMSMessage(CallbackClient client, params Object[] objects)
        {
            client.Send((ATSMSMessage.MessageType)objects[0], (ATSMSMessage)objects[1]);
        }

        /// <summary>
        /// Helper method to notify all registered clients with a new message to be displayed on the client
        /// </summary>
        /// <param name="filename">The archive file name where the message is located</param>
        /// <param name="type">The message type</param>
        /// <param name="msg">The message to be displayed on the client</param>
        public void ClientArchiveMessage(string filename, ATSMSMessage.MessageType type, ATSMSMessage msg)
        {
            ClientRegisteringVoidDelegate del = ClientArchiveMessage;
            ClientRegisteringVoid(del, new Object[] { filename, type, msg });
        }

        /// <summary>
        /// Helper method to notify all registered clients with a new sms message
        /// </summary>
        private void ClientArchiveMessage(CallbackClient client, params Object[] objects)
        {
            client.SendArchive((String)objects[0], (ATSMSMessage.MessageType)objects[1], (ATSMSMessage)objects[2]);
        }

        /// <summary>
        /// A ping reponse
        /// </summary>
        public enum PingReponse
        {
            /// <summary>
            /// Ping returns this when the client's id is already in the list.
            /// </summary>
            Successful,
            Failed,
            /// <summary>
            /// Ping returns this when the id was unknown and the client has just been registered.
            /// </summary>
            ReConnected
        }

        /// <summary>
        /// Ping the callback client to check if still alive
        /// </summary>
        /// <param name="client">The client to check its reachability</param>
        /// <returns>
        /// Returns a <see cref="PingReponse"/> as response.
        /// </returns>
        public PingReponse Ping(CallbackClient client)
        {
            PingReponse response = PingReponse.Successful;
            bool contains = true;

            // Clients are matched by id, not by reference. A client whose id is already listed
            // counts as connected, even through a different proxy object.
            lock (LockRegister)
                contains = m_CallbackClients.Exists(connectedClient => client.ID == connectedClient.ID);
                
            if (!contains)
            {
                // The lock has been released at this point. RegisterClient takes it again and
                // repeats its own duplicate check.
                RegisterClient(client);
                response = PingReponse.ReConnected;                
            }
            
            return response;
        }

        /// <summary>
        /// Notify registered clients that there has been a change with the signal strength
        /// </summary>
        /// <param name="signalStrength">The signal strength value</param>
        public void SendSignalStrength(float signalStrength)
        {
            ClientRegisteringVoidDelegate del = SendSignalStrength;
            // The float is boxed into the object array. The private overload unboxes it with
            // (float), which only works while the value boxed here is exactly a float.
            ClientRegisteringVoid(del, new Object[] { signalStrength });
        }

        /// <summary>
        /// Helper method to notify all registered clients with the signal strength value
        /// </summary>
        private void SendSignalStrength(CallbackClient client, params Object[] objects)
        {
            client.UpdateSignalStrength((float)objects[0]);
        }

        /// <summary>
        /// Notify registered clients that there has been a change with the registration status
        /// </summary>
        /// <param name="status">The registration status</param>
        /// <param name="isRegistered">Indicates whether the mobile device is registered into a network or not</param>
        public void SendRegistrationState(string status, bool isRegistered)
        {
            ClientRegisteringVoidDelegate del = SendRegistrationState;
            // The bool is boxed here and unboxed with (bool) in the private overload. Both sides
            // must keep the same type.
            ClientRegisteringVoid(del, new Object[] { status, isRegistered });
        }

        /// <summary>
        /// Helper method to notify all registered clients with the registration status
        /// </summary>
        private void SendRegistrationState(CallbackClient client, params Object[] objects)
        {
            client.UpdateRegistrationStatus((string)objects[0], (bool)objects[1]);
        }

        /// <summary>
        /// Notify registered clients that there has been a change with the registration network operator
        /// </summary>
        /// <param name="operatorName">The registration network operator</param>
        public void SendNetworkOperator(string operatorName)
        {
            ClientRegisteringVoidDelegate del = SendNetworkOperator;
            ClientRegisteringVoid(del, new Object[] { operatorName });
        }

        /// <summary>
        /// Helper method to notify all registered clients with the registration network operator
        /// </summary>
        private void SendNetworkOperator(CallbackClient client, params Object[] objects)
        {
            client.UpdateNetworOperator((string)objects[0]);
        }

        /// <summary>
        /// Sends an SMS message.
        /// </summary>
        /// <param name="countryCode">The country code</param>
        /// <param name="msg">The message to send.</param>
        /// <param name="phoneNumber">The destination cell phone number.</param>
        /// <param name="loggerType">The logger type</param>
        public virtual void SendSMS(string countryCode, string msg, string phoneNumber, string loggerType)
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Get the recent application logger messages
        /// </summary>
        /// <param name="totalMessages">The record number</param>
        public virtual string[] GetAppLogMessages(int totalMessages)
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Register a client
        /// </summary>
        /// <param name="client">The client to be registered</param>
        public virtual void RegisterClient(CallbackClient client)
        {
            // Failures are logged and never reach the remote caller. A client cannot tell from
            // this call whether it was added.
            try
            {
                lock (LockRegister)
                {
                    foreach (CallbackClient registeredClient in m_CallbackClients)
                    {
                        // CallbackClient does not overload ==, so this is a reference comparison:
                        // the same proxy object is added only once.
                        if (registeredClient == client)
                            return;
                    }

                    // The client is added before Message is called. If the virtual Message throws,
                    // for example the base NotImplementedException, the client stays registered
                    // and only the log entry records the error.
                    m_CallbackClients.Add(client);
                    Message(new ServerMessage(ServerMessage.SourceType.Remoting, String.Format("Register Client ({0})", client.ID), ServerMessage.MessageType.Debug));
                }
            }
            catch (Exception ex)
            {
                // LogMessage also throws in this base class. A derived server must override it, or
                // this catch lets a NotImplementedException escape.
                LogMessage(ServerMessage.MessageType.Exception.ToString(), MethodInfo.GetCurrentMethod().Name + " : " + ex.Message);
            }
        }

        /// <summary>
        /// Unregister a client
        /// </summary>
        /// <param name="client">The client to be unregistered</param>
        public void UnRegisterClient(CallbackClient client)
        {
            try
            {
                lock (LockRegister)
                {
                    try
                    {
                        // Remove compares entries with Equals. If that throws for some entry, the
                        // fallback below prunes the list instead.
                        m_CallbackClients.Remove(client);
                    }
                    catch
                    {
                        // Each entry is probed with ToString(). An entry whose call throws is
                        // dropped, and i steps back so the entry shifted into slot i is not
                        // skipped. The client passed in is removed only if its own probe throws.
                        for (int i = 0; i < m_CallbackClients.Count; i++)
                        {
                            try
                            {

                                m_CallbackClients[i].ToString();
                            }
                            catch
                            {
                                if (i < m_CallbackClients.Count)
                                {
                                    m_CallbackClients.RemoveAt(i);
                                    i--;
                                }
                            }
                        }
                    }
                }

                // This is logged whether or not the client was found, because the result of Remove
                // is not checked.
                Message(new ServerMessage(ServerMessage.SourceType.Remoting, String.Format("Unregister Client ({0})", client.ID), ServerMessage.MessageType.Debug));
            }
            catch (Exception ex)
            {
                LogMessage(ServerMessage.MessageType.Exception.ToString(), MethodInfo.GetCurrentMethod().Name + " : " + ex.Message);                
            }
        }

        /// <summary>
        /// Get the server version info
        /// </summary>
        /// <returns>A list of assembly infos</returns>
        public List<AssemblyProps> GetVersionInfo()
        {
            // Returns the field itself, not a copy.
            return m_VersionInfo;
        }

        /// <summary>
        /// Add version information of an assembly
        /// </summary>
        /// <param name="info">The assembly info</param>
        public void AddVersion(AssemblyProps info)
        {
            try
            {
                m_VersionInfo.Add(info);
            }
            catch (Exception ex)
            {
                LogMessage(ServerMessage.MessageType.Exception.ToString(), MethodInfo.GetCurrentMethod().Name + " : " + ex.Message);
            }
        }

        /// <summary>
        /// Gets SMS/Emessage
        /// </summary>
        /// <param name="strExpressionCondition">A sql like expression</param>
        /// <param name="info">The page info</param>
        /// <param name="intTotalMessages">The total messages</param>
        /// <returns>Returns <see cref="ATSMSMessage"/> as list.</returns>
        public virtual List<ATSMSMessage> GetMessages(string strExpressionCondition, PageInfo info, out int intTotalMessages)
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Gets SMS/Emessage archive
        /// </summary>
        /// <param name="archiveFile">The archive file</param>
        /// <param name="strExpressionCondition">A sql like expression</param>
        /// <param name="info">The page info</param>
        /// <param name="intTotalMessages">The total messages</param>
        /// <returns>Returns <see cref="ATSMSMessage"/> as list.</returns>
        public virtual List<ATSMSMessage> GetArchiveMessages(FileInfo archiveFile, string strExpressionCondition, PageInfo info, out int intTotalMessages)
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Gets all archive files
        /// </summary>
        /// <returns>Returns <see cref="String"/> as list.</returns>
        public virtual List<string> GetArchiveFiles()
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Update a archived messages status
        /// </summary>
        /// <param name="file">The archive file</param>
        /// <param name="msgs">The messages</param>
        /// <param name="type">The message type</param>
        /// <param name="newStatus">The new status</param>
        public virtual void UpdateSMSArchiveStatus(string file, List<ATSMSMessage> msgs, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus)
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Update a messages status
        /// </summary>
        /// <param name="msgs">The messages</param>
        /// <param name="type">The message type</param>
        /// <param name="newStatus">The new status</param>
        public virtual void UpdateSMSMessageStatus(List<ATSMSMessage> msgs, ATSMSMessage.MessageType type, ATSMSMessage.MessageStatus newStatus)
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Attempts to start this service.
        /// </summary>
        /// <returns>true if an attempt was made to start the service.</returns>
        public virtual bool Start()
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Attempts to stop this service.
        /// </summary>
        /// <returns>true if an attempt was made to stop the service.</returns>
        public virtual bool Stop()
        {
            throw Exception(MethodInfo.GetCurrentMethod());

        }

        /// <summary>
        /// Get if this service has started. 
        /// </summary>
        /// <returns>true if an attempt was made to start the service.</returns>
        public virtual bool Started()
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Log the message
        /// </summary>
        /// <param name="type">The message type</param>
        /// <param name="msg">The message</param>
        public virtual void LogMessage(string type, string msg)
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Get a server properties
        /// </summary>
        /// <param name="objectType">The requested type</param>
        /// <returns>A serializable object <see cref="BaseProperties"/></returns>
        public virtual object GetProperties(Type objectType)
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }
        
        /// <summary>
        /// This builds the exception but does not throw it. Callers write "throw Exception(...)"
        /// and pass MethodInfo.GetCurrentMethod(), so the message names the method that was not
        /// overridden.
        /// </summary>
        private NotImplementedException Exception(MethodBase method)
        {
            return new NotImplementedException(method.ToString());
        }

        /// <summary>
        /// Save a server properties
        /// </summary>
        /// <param name="properties">Requesting properties</param>
        public virtual bool SaveProperties(BaseProperties properties)
        {
            throw Exception(MethodInfo.GetCurrentMethod());
        }

        /// <summary>
        /// Initializes a new remoting
        /// </summary>
        protected void Register()
        {
            try
            {
                // create the binary formatter sink providers
                IClientChannelSinkProvider  clientSinkProvider = new BinaryClientFormatterSinkProvider();
                // The server provider needs TypeFilterLevel.Full to deserialize the CallbackClient
                // references that clients pass in for callbacks. The lower level rejects them.
                IServerChannelSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();

                // set the security level to give the most access
                ((BinaryServerFormatterSinkProvider)serverSinkProvider).TypeFilterLevel = TypeFilterLevel.Full;
                
                // set the channel properties
                IDictionary props = new Hashtable();
                // The port comes from the virtual GetServicePort, which is 8082 unless a derived
                // server overrides it. Clients must connect to the same port.
                props["port"] = GetServicePort();
                props["typeFilterLevel"] = ((BinaryServerFormatterSinkProvider)serverSinkProvider).TypeFilterLevel;

                // create and register the socket channel
                 m_Channel = new TcpChannel(props, clientSinkProvider, serverSinkProvider);

                // Registering while a channel of the same name is still registered throws. This is
                // why a reconnect in ClientRegisteringVoid calls Unregister before Register.
                ChannelServices.RegisterChannel(m_Channel, false);

                RemotingConfiguration.RegisterWellKnownServiceType(typeof(ServerPortal), "ServerPortal", WellKnownObjectMode.Singleton);

            }
            catch (Exception ex)
            {
                LogMessage(ServerMessage.MessageType.Exception.ToString(), ex.GetType().ToString() + " : " + MethodInfo.GetCurrentMethod().Name + " : " + ex.Message);
                // The error is logged and then rethrown, so the caller of Register sees the
                // failure.
                throw ex;
            }
        }

        /// <summary>
        /// Disconnect the current remoting
        /// </summary>
        protected void Unregister()
        {
            try
            {
                // Errors are logged and swallowed, so a following Register is still attempted.
                ChannelServices.UnregisterChannel(m_Channel); 
            }
            catch (Exception ex)
            {
                LogMessage(ServerMessage.MessageType.Exception.ToString(), ex.GetType().ToString() + " : " + MethodInfo.GetCurrentMethod().Name + " : " + ex.Message);
            }
        }

        /// <summary>
        /// Get the server remoting port
        /// </summary>
        protected virtual int GetServicePort()
        {
            // Default remoting port used by Register.
            return 8082;
        }

        /// <summary>
        /// Notify registered clients asynchronously with data
        /// </summary>
        /// <param name="del">The del that will send the message</param>
        /// <param name="objects">The data to be sent as request objects</param>
        private void ClientRegisteringVoid(ClientRegisteringVoidDelegate del, params Object[] objects)
        {
            // Failed clients are collected here and removed only after the loop. Removing from
            // m_CallbackClients inside ForEach would break the enumeration, and UnRegisterClient
            // takes the lock itself.
            List<ClientException> removeClients = new List<ClientException>();
            try
            {
                lock (LockRegister)
                {
                    m_CallbackClients.ForEach(delegate(CallbackClient client)
                    {
                        try
                        {
                            // Any exception from one client is caught here, so the remaining
                            // clients are still notified. The failing client is then queued for
                            // removal.
                            del(client, objects);
                        }
                        catch (SocketException ex)
                        {
                            // A socket error makes the server re-register its channel while still
                            // holding LockRegister. The client is queued for removal in this case
                            // as well.
                            LogMessage(ServerMessage.MessageType.Exception.ToString(), ex.GetType().ToString() + " : " + del.Method.Name + " : " + ex.Message);
                            Unregister();
                            Register();
                            removeClients.Add(new ClientException(ex, client));
                        }
                        catch (Exception ex)
                        {
                            removeClients.Add(new ClientException(ex, client));
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogMessage(ServerMessage.MessageType.Exception.ToString(), ex.GetType().ToString() + " : " + del.Method.Name + " : " + ex.Message);
            }
            finally
            {
                // The finally block runs after the lock is released, and each UnRegisterClient
                // takes it again. Clients are removed even when the outer try caught an exception.
                removeClients.ForEach(delegate(ClientException clientException)
                {
                    UnRegisterClient(clientException.Client);
                    LogMessage(ServerMessage.MessageType.Warning.ToString(), "Client Has Been Removed");
                    LogMessage(ServerMessage.MessageType.Exception.ToString(), clientException.Exception.GetType().ToString() + " : " + del.Method.Name + " : " + clientException.Exception.Message);
                });

                removeClients.Clear();
            }
        }

        /// <summary>
        /// A simple class for client exception
        /// </summary>
        protected class ClientException
        {
            /// <summary>
            /// Initializes a new instance of exception class
            /// </summary>
            /// <param name="ex">The exception</param>
            /// <param name="client">The client that caused the exception</param>
            public ClientException(Exception ex, CallbackClient client)
            {
                Exception = ex;
                Client = client;
            }

            /// <summary>
            /// Gets the client exception
            /// </summary>
            public Exception Exception { get; private set; }

            /// <summary>
            /// Contains a common callback client request
            /// </summary>
            public CallbackClient Client { get; private set; }
        }

        /// <summary>
        /// General callback client delegate
        /// </summary>
        private delegate void ClientRegisteringVoidDelegate(CallbackClient client, params Object[] objects);

        /// <summary>
        /// Set by every ServerBase constructor and read by ServerPortal.
        /// </summary>
        private static ServerBase m_Instance;

        /// <summary>
        /// Gets instance of a server class
        /// </summary>
        internal static ServerBase Instance
        {
            get
            {
                return m_Instance;
            }
            set
            {
                m_Instance = value;
            }
        }
    }
}
