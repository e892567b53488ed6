namespace Valmebex.ATSMS.Remote.ServerProperties
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The GSM modem section of the server's configuration.
    /// </summary>
    [Serializable]
    public class ModemProperties : BaseProperties
    {
        private bool m_Enabled;
        private string m_Port = "";
        private List<string> m_PortNames = new List<string>();

        /// <summary>
        /// Whether the server runs the modem.
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// The serial port of the modem on the server machine.
        /// </summary>
        public string Port
        {
            get { return m_Port; }
            set { m_Port = value; }
        }

        /// <summary>
        /// Sets the serial port names of the server machine; the server fills them in before the properties
        /// are sent, so a client's copy lists the server's ports, not its own.
        /// </summary>
        public void SetPortNames(IEnumerable<string> portNames)
        {
            m_PortNames = new List<string>(portNames);
        }

        /// <summary>
        /// The serial port names of the server machine.
        /// </summary>
        public string[] GetPortNames()
        {
            return m_PortNames.ToArray();
        }
    }
}
