using System;
using System.Drawing;
using System.Resources;

namespace Valmebex.ATSMSServicePlugIn
{
    /// <summary>
    /// The images of the SMS service plug-in (Valmebex.ATSMSServicePlugIn.Images resources).
    /// </summary>
    internal class Images
    {
        private static readonly ResourceManager m_ResourceManager = new ResourceManager("Valmebex.ATSMSServicePlugIn.Images", typeof(Images).Assembly);

        /// <summary>
        /// The messages button while the service is connected.
        /// </summary>
        public static Icon Message { get { return (Icon)m_ResourceManager.GetObject("Message"); } }

        /// <summary>
        /// The messages button while the service is disconnected.
        /// </summary>
        public static Icon MessageDisconnected { get { return (Icon)m_ResourceManager.GetObject("MessageDisconnected"); } }

        public static Bitmap Settings { get { return (Bitmap)m_ResourceManager.GetObject("Settings"); } }
    }
}
