/*
 * Hosts the plug-in's message window: a docked SMSMessagesCtrl for the host's pages, a toolbar and
 * a status strip. The toolbar buttons do no work of their own; they only raise StartModem,
 * StopModem and SettingsRequested for a subscriber to act on. The plug-in pushes modem state,
 * operator, registration and signal strength in through the public Set methods. Each of these goes
 * through SetText, which posts to the UI thread when the caller is on another thread. Of the
 * IPlugInForm members, only SourcePlugIn gives the host something that is not null or false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DalleRex.PlugIn;
using Valmebex.ATSMS.Remote;
using Valmebex.ATSMS.Remote.Common;

namespace Valmebex.ATSMSServicePlugIn
{
    /// <summary>
    /// The messages form of the SMS service plug-in: the incoming and outgoing queues of the service
    /// (SMSMessagesCtrl), the modem's state, and buttons to start and stop the modem and change the settings.
    /// </summary>
    public class SMSMessagesFrm : Form, IPlugInForm
    {
        private SMSMessagesPlugIn m_PlugIn;
        private SMSMessagesCtrl m_MessageViewer = new SMSMessagesCtrl();
        private ToolStrip m_ToolStrip = new ToolStrip();
        private ToolStripButton m_btnStartModem = new ToolStripButton();
        private ToolStripButton m_btnStopModem = new ToolStripButton();
        private ToolStripButton m_btnSettings = new ToolStripButton();
        private StatusStrip m_StatusStrip = new StatusStrip();
        private ToolStripStatusLabel m_lblModemState = new ToolStripStatusLabel();
        private ToolStripStatusLabel m_lblOperator = new ToolStripStatusLabel();
        private ToolStripStatusLabel m_lblRegistration = new ToolStripStatusLabel();
        private ToolStripStatusLabel m_lblSignalStrength = new ToolStripStatusLabel();

        /// <summary>
        /// Raised when the user asks for the service settings.
        /// </summary>
        public event EventHandler SettingsRequested;

        /// <summary>
        /// Raised when the user starts the service's modem.
        /// </summary>
        public event EventHandler StartModem;

        /// <summary>
        /// Raised when the user stops the service's modem.
        /// </summary>
        public event EventHandler StopModem;

        /// <summary>
        /// Has the same shape as SetText, so BeginInvoke can queue a call back to SetText with the
        /// item and the text.
        /// </summary>
        private delegate void SetTextDelegate(ToolStripItem item, string text);

        public SMSMessagesFrm(SMSMessagesPlugIn plugin, List<PageInfo> pages)
        {
            m_PlugIn = plugin;

            Text = Valmebex.ATSMS.Remote.Language.srSMSMessages;
            Size = new Size(700, 540);

            m_btnStartModem.Text = Language.srStartModem;
            m_btnStopModem.Text = Language.srStopModem;
            m_btnSettings.Text = DalleRex.PlugIn.Language.srSettings;
            m_btnSettings.Image = Images.Settings;
            // A click with no subscriber does nothing, because Raise checks for null. Whatever
            // subscribes decides what starting, stopping or showing the settings means.
            m_btnStartModem.Click += delegate { Raise(StartModem); };
            m_btnStopModem.Click += delegate { Raise(StopModem); };
            m_btnSettings.Click += delegate { Raise(SettingsRequested); };
            m_ToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            m_ToolStrip.Items.AddRange(new ToolStripItem[] { m_btnStartModem, m_btnStopModem, new ToolStripSeparator(), m_btnSettings });

            // Spring gives the modem state label all the strip's leftover width, which pushes the
            // operator, registration and signal labels to the right edge.
            m_lblModemState.Spring = true;
            m_lblModemState.TextAlign = ContentAlignment.MiddleLeft;
            m_lblModemState.Image = Valmebex.ATSMS.Remote.Images.Status;
            m_StatusStrip.Items.AddRange(new ToolStripItem[] { m_lblModemState, m_lblOperator, m_lblRegistration, m_lblSignalStrength });

            // The Fill control is added first and the strips after it. WinForms lays out docking
            // from the last-added control backwards, so the toolbar (top) and the status strip
            // (bottom) take their space first and the viewer fills what is left.
            m_MessageViewer.Dock = DockStyle.Fill;
            Controls.Add(m_MessageViewer);
            Controls.Add(m_ToolStrip);
            Controls.Add(m_StatusStrip);

            // The state setters are called from remoting threads, so the handle is made now for
            // InvokeRequired to tell them apart from the UI thread.
            IntPtr ptrHandle = Handle;

            // Runs last, after the handle exists, with the page list the plug-in passed in.
            m_MessageViewer.Init(pages);
        }

        public SMSMessagesCtrl MessageViewer
        {
            get { return m_MessageViewer; }
        }

        public void SetSignalStrength(float signalStrength)
        {
            // string.Format uses the current culture, so the signal value is shown with the local
            // decimal separator.
            SetText(m_lblSignalStrength, string.Format(Language.srSignalStrength, signalStrength));
        }

        public void SetModemState(string state)
        {
            SetText(m_lblModemState, string.Format(Language.srModemState, state));
        }

        public void SetOperatorName(string operatorName)
        {
            SetText(m_lblOperator, operatorName);
        }

        public void SetRegistrationStatus(string status, bool isRegistered)
        {
            // The status text is shown when the modem is registered or when any status text came.
            // srNotRegistered is used only when the modem is unregistered and the status is null
            // or empty. For example, ("", false) shows srNotRegistered, ("Denied", false) shows
            // "Denied", and ("", true) leaves the label empty.
            SetText(m_lblRegistration, isRegistered || !string.IsNullOrEmpty(status) ? status : Valmebex.ATSMS.Remote.Language.srNotRegistered);
        }

        private void SetText(ToolStripItem item, string text)
        {
            // On a foreign thread, BeginInvoke posts the same call to the form's thread and
            // returns at once without waiting. The re-entered call then finds InvokeRequired false
            // and sets the text. WinForms items must be changed on the thread that owns the
            // handle.
            if (InvokeRequired)
            {
                BeginInvoke(new SetTextDelegate(SetText), item, text);
                return;
            }
            item.Text = text;
        }

        private void Raise(EventHandler handler)
        {
            // An event with no subscriber is null, so this check keeps a click from throwing.
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region IPlugInForm Members

        /// <summary>
        /// Host property changes leave this form as it is.
        /// </summary>
        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
        }

        public IPlugBI SourcePlugIn
        {
            get { return m_PlugIn; }
        }

        public bool CloseAfterCreate
        {
            get { return false; }
        }

        /// <summary>
        /// The form's toolbar and status strip are its own controls, so it returns null for the
        /// host's panels, toolbars and pages.
        /// </summary>
        public PWStatusBarPanel[] StatusBarPanels
        {
            get { return null; }
        }

        public PWToolBar[] ToolBars
        {
            get { return null; }
        }

        public PWTabPage[] PropertyPages
        {
            get { return null; }
        }

        #endregion
    }
}
