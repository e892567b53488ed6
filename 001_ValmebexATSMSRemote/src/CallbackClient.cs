using System;
using System.Collections.Generic;
using Valmebex.ATSMS.Remote.SMS;
using Valmebex.ATSMS.Remote.ServerProperties;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

namespace Valmebex.ATSMS.Remote
{
    /// <summary>
    /// Callback client class to be used to connect to the server and receive callbacks
    /// </summary>
    public class CallbackClient : MarshalByRefObject
    {
        /// <summary>
        /// Event raised when a new message has been received
        /// </summary>
        public event MessageHandler MessageReceived;

        /// <summary>
        /// Event raised when a new sms message has been received
        /// </summary>
        public event SMSMessageHandler SMSMessageReceived;

        /// <summary>
        /// Event raised when a new sms archive message has been received
        /// </summary>
        public event ArchiveSMSMessageHandler ArchiveSMSMessageReceived;

        /// <summary>
        /// Event raised when the signal strength has been changed
        /// </summary>
        public event SignalStrengthChangedHandler SignalStrengthChanged;

        /// <summary>
        /// Event raised when the server properties has been changed
        /// </summary>
        public event UpdatePropertiesHandler UpdateProperties;

        /// <summary>
        /// Event raised when the registration operator has been changed
        /// </summary>
        public event NetworOperatorChangedHandler NetworkOperatorChanged;

        /// <summary>
        /// Event raised when the registration status has been changed
        /// </summary>
        public event RegistrationStatusChangedHandler RegistrationStatusChanged;

        /// <summary>
        /// Event raised when the SMS status has been changed
        /// </summary>
        public event SMSStatusChangedHandler SMSStatusChanged;

        /// <summary>
        /// Event raised when the modem status has been changed
        /// </summary>
        public event ModemStatusChangedHandler ModemStatusChanged;

        /// <summary>
        /// Initializes a new instance of the client and sets it's ID
        /// </summary>
        /// <param name="id">The unique id for the client</param>
        public CallbackClient(string id) 
        {
            // The id is what ServerBase.Ping compares to decide whether this client is already
            // registered, so two clients with the same id look like one client to Ping.
            ID = id;
        }

        /// <summary>
        /// Gets the unique id for the client
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// Returning null gives this remoted object an unlimited lease. Without it, the server's
        /// proxy to this client would expire after the default lease time and callbacks would start
        /// failing.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Handle the status changed events
        /// </summary>
        public void UpdateSMSStatus(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus)
        {
            // An event with no subscribers is null, hence the check. Each subscriber is started
            // separately with BeginInvoke, so one slow or throwing handler does not hold up the
            // others or the server's call. This method returns before any handler has run.
            if (SMSStatusChanged != null)
                foreach (SMSStatusChangedHandler handler in SMSStatusChanged.GetInvocationList())
                    handler.BeginInvoke(type, msgs, newStatus, EndSMSUpdate, null);
        }

        /// <summary>
        /// Handle the modem status changed
        /// </summary>
        public void UpdateModemStatus(string status)
        {
            // Each subscriber is started asynchronously, the same way as in UpdateSMSStatus.
            if (ModemStatusChanged != null)
                foreach (ModemStatusChangedHandler handler in ModemStatusChanged.GetInvocationList())
                    handler.BeginInvoke(status, EndModemStatusUpdate, null);
        }

        /// <summary>
        /// Update the server properties controllers
        /// </summary>
        public void Update(BaseProperties properties)
        {
            if (UpdateProperties != null)
                foreach (UpdatePropertiesHandler handler in UpdateProperties.GetInvocationList())
                    handler.BeginInvoke(properties, EndUpdate, null);
        }

        /// <summary>
        /// Raises an event to notify all subscribers that a new SMS message was received
        /// </summary>
        /// <param name="type">The type of the message</param>
        /// <param name="msg">The SMS message</param>
        /// <returns>
        /// True if there was a successfull callback, otherwise returns false.
        /// </returns>
        public bool Send(ATSMSMessage.MessageType type, ATSMSMessage msg)
        {
            // "sent" only means that at least one handler was started. Whether a handler succeeded
            // is known only in EndSMSSend.
            bool sent = false;
            
            if (SMSMessageReceived != null && SMSMessageReceived != null) 
            {
                foreach (SMSMessageHandler handler in SMSMessageReceived.GetInvocationList())
                    handler.BeginInvoke(type, msg, EndSMSSend, null);
                // True is returned as soon as the handlers are queued. A handler that throws later
                // still counts as sent.
                sent = true;
            }

            return sent;
        }

        /// <summary>
        /// Raises an event to notify all subscribers that a new SMS archive message was received
        /// </summary>
        /// <param name="filename">The filename of the archive file</param>
        /// <param name="type">The type of the message</param>
        /// <param name="msg">The SMS message</param>
        /// <returns>
        /// True if there was a successfull callback, otherwise returns false.
        /// </returns>
        public bool SendArchive(string filename, ATSMSMessage.MessageType type, ATSMSMessage msg)
        {
            bool sent = false;
            
            if (ArchiveSMSMessageReceived != null) 
            {
                foreach (ArchiveSMSMessageHandler handler in ArchiveSMSMessageReceived.GetInvocationList())
                    handler.BeginInvoke(filename, type, msg, EndArchiveSMSMessage, null);
                // As in Send, true means the handlers were started, not that they finished.
                sent = true;
            }

            return sent;
        }

        /// <summary>
        /// Raises an event to notify all subscribers that a new message was received
        /// </summary>
        /// <param name="msg">The message</param>
        public void Send(ServerMessage msg)
        {
            if (MessageReceived != null)
                foreach (MessageHandler handler in MessageReceived.GetInvocationList())
                    handler.BeginInvoke(msg, EndSend, null);
        }

        /// <summary>
        /// Update the signal strength
        /// </summary>
        /// <param name="signalStrength">The new value of the signal strength</param>
        public void UpdateSignalStrength(float signalStrength)
        {
            if (SignalStrengthChanged != null)
                foreach (SignalStrengthChangedHandler handler in SignalStrengthChanged.GetInvocationList())
                    handler.BeginInvoke(signalStrength, EndSignalStrength, null);
        }

        /// <summary>
        /// Update the registration network operator
        /// </summary>
        /// <param name="operatorName">The new value of registration network operator</param>
        public void UpdateNetworOperator(string operatorName)
        {
            if (NetworkOperatorChanged != null)
                foreach (NetworOperatorChangedHandler handler in NetworkOperatorChanged.GetInvocationList())
                    handler.BeginInvoke(operatorName, EndNetworOperator, null);
        }

        /// <summary>
        /// Update the registration status
        /// </summary>
        /// <param name="status">The new value of registration status</param>
        /// <param name="isRegistered">Indicates whether the mobile device is registered into a network or not</param>
        public void UpdateRegistrationStatus(string status, bool isRegistered)
        {
            if (RegistrationStatusChanged != null)
                foreach (RegistrationStatusChangedHandler handler in RegistrationStatusChanged.GetInvocationList())
                    handler.BeginInvoke(status, isRegistered, EndRegistrationStatus, null);
        }

        #region AsyncCallBack

        /// <summary>
        /// Ends the invoke
        /// </summary>
        private void EndSMSUpdate(IAsyncResult ar)
        {
            // Each BeginInvoke is matched with an EndInvoke on the same delegate, which is taken
            // from the AsyncResult. EndInvoke releases the call's resources and rethrows any
            // exception the handler raised, on this callback's thread pool thread. If no
            // subscribers remain when the call completes, EndInvoke is skipped.
            if (SMSStatusChanged == null ||
                SMSStatusChanged.GetInvocationList().Length == 0)
                return;

            ((SMSStatusChangedHandler)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
        }

        /// <summary>
        /// Ends the Invoke
        /// </summary>
        private void EndUpdate(IAsyncResult ar)
        {
            // Same pattern as EndSMSUpdate: EndInvoke runs only while the event still has
            // subscribers.
            if (UpdateProperties == null)
                return;

            ((UpdatePropertiesHandler)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
        }

        /// <summary>
        /// Ends the Invoke
        /// </summary>
        private void EndModemStatusUpdate(IAsyncResult ar)
        {
            if (ModemStatusChanged == null)
                return;

            ((ModemStatusChangedHandler)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
        }

        /// <summary>
        /// Ends the Invoke
        /// </summary>
        private void EndSend(IAsyncResult ar)
        {
            if (MessageReceived == null)
                return;

            ((MessageHandler)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
        }

        /// <summary>
        /// Ends the Invoke
        /// </summary>
        private void EndSMSSend(IAsyncResult ar)
        {
            if (SMSMessageReceived == null)
                return;

            ((SMSMessageHandler)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
        }

        /// <summary>
        /// Ends the Invoke
        /// </summary>
        private void EndArchiveSMSMessage(IAsyncResult ar)
        {
            if (ArchiveSMSMessageReceived == null)
                return;

            ((ArchiveSMSMessageHandler)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
        }

        /// <summary>
        /// Ends the Invoke
        /// </summary>
        private void EndSignalStrength(IAsyncResult ar)
        {
            if (SignalStrengthChanged == null)
                return;

            ((SignalStrengthChangedHandler)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
        }

        /// <summary>
        /// Ends the Invoke
        /// </summary>
        private void EndNetworOperator(IAsyncResult ar)
        {
            if (NetworkOperatorChanged == null)
                return;

            ((NetworOperatorChangedHandler)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
        }

        /// <summary>
        /// Ends the Invoke
        /// </summary>
        private void EndRegistrationStatus(IAsyncResult ar)
        {
            if (RegistrationStatusChanged == null)
                return;

            ((RegistrationStatusChangedHandler)((AsyncResult)ar).AsyncDelegate).EndInvoke(ar);
        }

        #endregion
    }
}
