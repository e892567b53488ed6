/*
 * Gives the plug-in's user-interface strings by name from the embedded Language resources. Each
 * property looks its string up again on every read through one shared ResourceManager, so the text
 * follows the current UI culture at the moment of the read rather than when the form was built.
 * Callers such as SMSMessagesFrm and ServiceSettingsFrm read these while setting up their
 * controls.
 */
using System;
using System.Resources;

namespace Valmebex.ATSMSServicePlugIn
{
    /// <summary>
    /// The strings of the SMS service plug-in (Valmebex.ATSMSServicePlugIn.Language resources).
    /// </summary>
    internal class Language
    {
        /// <summary>
        /// Created once for the type. The base name must match the embedded resource's
        /// namespace-qualified name; if no resource set is found, every GetString call throws
        /// MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager m_ResourceManager = new ResourceManager("Valmebex.ATSMSServicePlugIn.Language", typeof(Language).Assembly);

        public static string srConnected { get { return m_ResourceManager.GetString("srConnected"); } }
        public static string srDisconnected { get { return m_ResourceManager.GetString("srDisconnected"); } }
        public static string srServiceDisconnected { get { return m_ResourceManager.GetString("srServiceDisconnected"); } }
        public static string srSMSServivePlugin { get { return m_ResourceManager.GetString("srSMSServivePlugin"); } }
        public static string srOneOrMoreMessagesNotSentCaption { get { return m_ResourceManager.GetString("srOneOrMoreMessagesNotSentCaption"); } }
        public static string srStartModem { get { return m_ResourceManager.GetString("srStartModem"); } }
        public static string srStopModem { get { return m_ResourceManager.GetString("srStopModem"); } }
        /// <summary>
        /// srModemState and srSignalStrength are used as composite format strings: SMSMessagesFrm
        /// passes them the state text or the signal strength as argument {0}.
        /// </summary>
        public static string srModemState { get { return m_ResourceManager.GetString("srModemState"); } }
        public static string srSignalStrength { get { return m_ResourceManager.GetString("srSignalStrength"); } }
        public static string srServer { get { return m_ResourceManager.GetString("srServer"); } }
        public static string srPort { get { return m_ResourceManager.GetString("srPort"); } }
        public static string srModemPort { get { return m_ResourceManager.GetString("srModemPort"); } }
        public static string srCancel { get { return m_ResourceManager.GetString("srCancel"); } }
    }
}
