namespace Valmebex.ATSMS.Remote
{
    using System.Collections.Generic;
    using Valmebex.ATSMS.Remote.SMS;

    /// <summary>
    /// A log or notification record from the server.
    /// </summary>
    public delegate void MessageHandler(ServerMessage msg);

    /// <summary>
    /// A new or changed SMS message of a queue.
    /// </summary>
    public delegate void SMSMessageHandler(ATSMSMessage.MessageType type, ATSMSMessage msg);

    /// <summary>
    /// A new or changed SMS message of an archive file.
    /// </summary>
    public delegate void ArchiveSMSMessageHandler(string filename, ATSMSMessage.MessageType type, ATSMSMessage msg);

    /// <summary>
    /// The modem's signal strength has changed.
    /// </summary>
    public delegate void SignalStrengthChangedHandler(float signalStrength);

    /// <summary>
    /// A section of the server's properties has changed.
    /// </summary>
    public delegate void UpdatePropertiesHandler(ServerProperties.BaseProperties properties);

    /// <summary>
    /// The network operator the modem is registered with has changed.
    /// </summary>
    public delegate void NetworOperatorChangedHandler(string operatorName);

    /// <summary>
    /// The modem's network registration has changed.
    /// </summary>
    public delegate void RegistrationStatusChangedHandler(string status, bool isRegistered);

    /// <summary>
    /// Messages of a queue have a new status.
    /// </summary>
    public delegate void SMSStatusChangedHandler(ATSMSMessage.MessageType type, List<ATSMSMessage> msgs, ATSMSMessage.MessageStatus newStatus);

    /// <summary>
    /// The modem's state has changed.
    /// </summary>
    public delegate void ModemStatusChangedHandler(string status);
}
