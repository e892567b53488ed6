/*
 * Lets the user pick which readings to request from a logger: logger information, current values,
 * clock and flow total. Run connects, sends one request per checked box, records the chosen groups
 * as a bit mask on a separate CurrentValuesFrm window, then disconnects. Each checkbox is disabled
 * while its request is outstanding. In non-serial modes, response events marshalled to the UI
 * thread store the reply in the XiLogProperties, refresh the window and re-enable that checkbox.
 * In serial mode ShowResult re-enables all of them. The events are subscribed once at Load and
 * removed on Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;
using Valmebex.Logger.XiLog.HW.Args;

using DalleRex.Logger.XiLog;
using DalleRex.Logger.XiLog.UI;
using DalleRex.Logger.XiLog.UI.Interfaces;

using Valmebex.Logger.Text;

namespace DalleRex.Logger.XiLog.UI.Status
{
    /// <summary>
    /// Summary description for CurrentValues.
    /// </summary>
    public class CurrentValues : System.Windows.Forms.UserControl, IStatus, IManageDevice
    {
        /// <summary>
        /// Created with the control and reused for every run; ShowResult only initialises and shows
        /// it when it is hidden.
        /// </summary>
        private CurrentValuesFrm m_ValuesForm = new CurrentValuesFrm();

        /// <summary>
        /// Set once SetupEvents subscribes, and checked by UnSetupEvents so Dispose only removes
        /// handlers that were added.
        /// </summary>
        private bool m_EventsSetup = false;
        private System.Windows.Forms.CheckBox m_cbLoggerInfo;
        private System.Windows.Forms.CheckBox m_cbCurrentValues;
        private System.Windows.Forms.CheckBox m_cbClock;
        private System.Windows.Forms.CheckBox m_cbTotalFlow;
        private System.Windows.Forms.Panel m_pnlValues;
        private System.ComponentModel.Container components = null;

        private bool m_SaveRemote = false;
        public bool SaveRemote { get { return m_SaveRemote; } set { m_SaveRemote = value; } }

		private XiLogLogger m_Logger;
		private XiLogProperties m_Properties;

        private object m_parentObject = null;
        private System.Windows.Forms.Button m_btnReset;
        private XiLogLoggerPlugIn.ConnectionMode m_ConnectionMode = XiLogLoggerPlugIn.ConnectionMode.Serial;

		public CurrentValues()
		{
			InitializeComponent();
			Text = XiLogRes.GetResourceString("srCurrentValues");
		}

		public XiLogLogger Logger { get { return m_Logger; } set { m_Logger = value; } }
		public XiLogProperties Properties { get { return m_Properties; } set { m_Properties = value; } }
        public bool IsSerialOnly { get { return false; } }

        public System.Object ParentObject { get { return m_parentObject; } set { m_parentObject = value; } }
        public void PostInit()
        {
        }
        public XiLogLoggerPlugIn.ConnectionMode ConnectionMode { get { return m_ConnectionMode; } set { m_ConnectionMode = value; } }

        private delegate void Logger_LoggerInformationResponseReceivedDelegate(object sender, LoggerInformationResponseEventArgs e);
        private delegate void Logger_LoggerDateTimeResponseReceivedDelegate(object sender, LoggerDateTimeResponseEventArgs e);
        private delegate void Logger_LoggerCurrentValuesResponseReceivedDelegate(object sender, LoggerCurrentValuesArgs e);
        private delegate void Logger_FlowTotalResponseReceivedDelegate(object sender, FlowTotalResponseEventArgs e);
        
        /// <summary>
        /// The handler instances are kept so UnSetupEvents can remove exactly the delegates that
        /// were added.
        /// </summary>
        private LoggerInformationResponseReceivedHandler m_hLI = null;
        private LoggerDateTimeResponseReceivedHandler m_hDT = null;
        private LoggerCurrentValuesResponseReceivedHandler m_hCV = null;
        private FlowTotalResponseReceivedHandler m_hFT = null;

        public void Upload()
        {
        }
        public void AddChannels()
        {
        }

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				// Removes the logger subscriptions so a logger outliving this control no longer
				// calls into it.
				UnSetupEvents();

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CurrentValues));
            this.m_cbLoggerInfo = new System.Windows.Forms.CheckBox();
            this.m_cbCurrentValues = new System.Windows.Forms.CheckBox();
            this.m_cbClock = new System.Windows.Forms.CheckBox();
            this.m_cbTotalFlow = new System.Windows.Forms.CheckBox();
            this.m_pnlValues = new System.Windows.Forms.Panel();
            this.m_btnReset = new System.Windows.Forms.Button();
            this.m_pnlValues.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_cbLoggerInfo
            // 
            this.m_cbLoggerInfo.AccessibleDescription = null;
            this.m_cbLoggerInfo.AccessibleName = null;
            resources.ApplyResources(this.m_cbLoggerInfo, "m_cbLoggerInfo");
            this.m_cbLoggerInfo.BackgroundImage = null;
            this.m_cbLoggerInfo.Font = null;
            this.m_cbLoggerInfo.Name = "m_cbLoggerInfo";
            // 
            // m_cbCurrentValues
            // 
            this.m_cbCurrentValues.AccessibleDescription = null;
            this.m_cbCurrentValues.AccessibleName = null;
            resources.ApplyResources(this.m_cbCurrentValues, "m_cbCurrentValues");
            this.m_cbCurrentValues.BackgroundImage = null;
            this.m_cbCurrentValues.Font = null;
            this.m_cbCurrentValues.Name = "m_cbCurrentValues";
            // 
            // m_cbClock
            // 
            this.m_cbClock.AccessibleDescription = null;
            this.m_cbClock.AccessibleName = null;
            resources.ApplyResources(this.m_cbClock, "m_cbClock");
            this.m_cbClock.BackgroundImage = null;
            this.m_cbClock.Font = null;
            this.m_cbClock.Name = "m_cbClock";
            // 
            // m_cbTotalFlow
            // 
            this.m_cbTotalFlow.AccessibleDescription = null;
            this.m_cbTotalFlow.AccessibleName = null;
            resources.ApplyResources(this.m_cbTotalFlow, "m_cbTotalFlow");
            this.m_cbTotalFlow.BackgroundImage = null;
            this.m_cbTotalFlow.Font = null;
            this.m_cbTotalFlow.Name = "m_cbTotalFlow";
            // 
            // m_pnlValues
            // 
            this.m_pnlValues.AccessibleDescription = null;
            this.m_pnlValues.AccessibleName = null;
            resources.ApplyResources(this.m_pnlValues, "m_pnlValues");
            this.m_pnlValues.BackgroundImage = null;
            this.m_pnlValues.Controls.Add(this.m_btnReset);
            this.m_pnlValues.Controls.Add(this.m_cbTotalFlow);
            this.m_pnlValues.Controls.Add(this.m_cbClock);
            this.m_pnlValues.Font = null;
            this.m_pnlValues.Name = "m_pnlValues";
            // 
            // m_btnReset
            // 
            this.m_btnReset.AccessibleDescription = null;
            this.m_btnReset.AccessibleName = null;
            resources.ApplyResources(this.m_btnReset, "m_btnReset");
            this.m_btnReset.BackgroundImage = null;
            this.m_btnReset.Font = null;
            this.m_btnReset.Name = "m_btnReset";
            this.m_btnReset.Click += new System.EventHandler(this.m_btnReset_Click);
            // 
            // CurrentValues
            // 
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Controls.Add(this.m_cbCurrentValues);
            this.Controls.Add(this.m_cbLoggerInfo);
            this.Controls.Add(this.m_pnlValues);
            this.Font = null;
            this.Name = "CurrentValues";
            this.Load += new System.EventHandler(this.CurrentValues_Load);
            this.m_pnlValues.ResumeLayout(false);
            this.ResumeLayout(false);
        }
		#endregion

		private void CurrentValues_Load(object sender, System.EventArgs e)
		{
            // Owning the values window to the parent form keeps it above that form and ties it to
            // that form's lifetime.
            m_ValuesForm.Owner = ParentForm;
            SetupEvents();
			// Properties must already be assigned here, because the Load handler calls Reset on it
			// without a null check.
			Properties.Reset();
		}

        /// <summary>
        /// Re-enables and unchecks all four boxes, which also abandons waiting for any outstanding
        /// reply.
        /// </summary>
        private void m_btnReset_Click(object sender, EventArgs e)
        {
            m_cbCurrentValues.Enabled = true;
            m_cbLoggerInfo.Enabled = true;
            m_cbTotalFlow.Enabled = true;
            m_cbClock.Enabled = true;

            m_cbCurrentValues.Checked = false;
            m_cbLoggerInfo.Checked = false;
            m_cbTotalFlow.Checked = false;
            m_cbClock.Checked = false;
        }
        /// <summary>
        /// Has no catch, so connect or request errors reach the caller; the finally block still
        /// disconnects.
        /// </summary>
        public void Run()
        {
            try
            {
                // Bits: 1 logger info, 2 current values, 4 clock, 8 flow total; checking info and
                // clock gives 5.
                int showValues = 0;
                m_ValuesForm.ResetData();
                m_btnReset.Enabled = true;
                if (XiLogLoggerPlugIn.Connect(Logger, this))
                {
                    if (m_cbLoggerInfo.Checked)
                    {
                        // A checked but disabled box means a request is still pending, so it is
                        // not sent again; its bit is still set.
                        if (m_cbLoggerInfo.Enabled)
                        {
                            m_cbLoggerInfo.Enabled = false;
                            Properties.GetLoggerInfo(Logger);
                        }
                        showValues |= 1;
                    }
                    if (m_cbCurrentValues.Checked)
                    {
                        if (m_cbCurrentValues.Enabled)
                        {
                            m_cbCurrentValues.Enabled = false;
                            Properties.GetCurrentValues(Logger);
                        }
                        showValues |= 2;
                    }
                    // Unlike the other boxes, flow total is requested on every run while checked,
                    // even if its box is already disabled.
                    if (m_cbTotalFlow.Checked)
                    {
                        m_cbTotalFlow.Enabled = false;
                        Properties.GetFlowTotal(Logger);
                        showValues |= 8;
                    }

                    // The signal strength is copied only in serial mode, with a parent object set
                    // and a parent form that is a XiLogLoggerSiteStatus.
                    if (ParentObject != null && ConnectionMode == XiLogLoggerPlugIn.ConnectionMode.Serial)
                    {
                        XiLogLoggerSiteStatus statusForm = ParentForm as XiLogLoggerSiteStatus;
                        if (statusForm != null)
                        {
                            statusForm.SignalStrength = Properties.SignalStrength;
                        }
                    }

                    if (m_cbClock.Checked)
                    {
                        if (m_cbClock.Enabled)
                        {
                            m_cbClock.Enabled = false;
                            Properties.GetClockValues(Logger);
                        }
                        showValues |= 4;
                    }
                    // The mask is stored only after a successful connect; a failed connect leaves
                    // the window's previous mask in place.
                    m_ValuesForm.ShowValues = showValues;
                }
            }
            finally
            {
                XiLogLoggerPlugIn.Disconnect(Logger);
            }
        }
        private void SetupEvents()
        {
            if (m_EventsSetup) return;
            if (Logger == null) return;

            // Serial runs get no response events, which is why ShowResult re-enables the boxes
            // itself in that mode.
            if (m_ConnectionMode == XiLogLoggerPlugIn.ConnectionMode.Serial) return;

            m_EventsSetup = true;
            m_hLI = new LoggerInformationResponseReceivedHandler(Logger_LoggerInformationResponseReceived);
            m_hDT = new LoggerDateTimeResponseReceivedHandler(Logger_LoggerDateTimeResponseReceived);
            m_hCV = new LoggerCurrentValuesResponseReceivedHandler(Logger_LoggerCurrentValuesResponseReceived);
            m_hFT = new FlowTotalResponseReceivedHandler(Logger_FlowTotalResponseReceived);

            Logger.LoggerInformationResponseReceived += m_hLI;
            Logger.LoggerDateTimeResponseReceived += m_hDT;
            Logger.LoggerCurrentValuesResponseReceived += m_hCV;
            Logger.FlowTotalResponseReceived += m_hFT;
        }
        private void UnSetupEvents()
        {
            if (!m_EventsSetup) return;

            Logger.LoggerInformationResponseReceived -= m_hLI;
            Logger.LoggerDateTimeResponseReceived -= m_hDT;
            Logger.LoggerCurrentValuesResponseReceived -= m_hCV;
            Logger.FlowTotalResponseReceived -= m_hFT;
        }
		private void Logger_LoggerInformationResponseReceived(object sender, LoggerInformationResponseEventArgs e)
		{
			// Replies may arrive off the UI thread; the handler reposts itself with the same
			// arguments through BeginInvoke and returns, so the work below always runs on the UI
			// thread.
			if (InvokeRequired)
			{
				BeginInvoke(new Logger_LoggerInformationResponseReceivedDelegate(Logger_LoggerInformationResponseReceived), new object[] {sender, e});
				return;
			}

			// After storing the reply, the handler refreshes the window, re-enables the box and
			// shows the result. The other three handlers follow the same order.
			Properties.SetLoggerInfo(e);
			m_ValuesForm.UpdateData();
			m_cbLoggerInfo.Enabled = true;

			ShowResult();
		}
		private void Logger_LoggerDateTimeResponseReceived(object sender, LoggerDateTimeResponseEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Logger_LoggerDateTimeResponseReceivedDelegate(Logger_LoggerDateTimeResponseReceived), new object[] {sender, e});
				return;
			}

			Properties.Clock.Time = e.LoggerDateTime;
			m_ValuesForm.UpdateData();
			m_cbClock.Enabled = true;

			ShowResult();
		}
		private void Logger_LoggerCurrentValuesResponseReceived(object sender, LoggerCurrentValuesArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Logger_LoggerCurrentValuesResponseReceivedDelegate(Logger_LoggerCurrentValuesResponseReceived), new object[] {sender, e});
				return;
			}

			// Only the board whose type matches the reply is updated. Properties.Name is also
			// taken from that reply, and boards with no match are left unchanged.
			foreach (BoardProperties bp in Properties.Boards)
			{
				if (bp.Board == e.Board)
				{
					BoardProperties b = bp;
					// The board is locked while its current values are replaced; the break leaves
					// the lock and then the loop.
					lock (b)
					{
						bp.CurrentValues = e;
						Properties.Name = e.Name;
						break;
					}
				}
			}

			m_ValuesForm.UpdateData();
			m_cbCurrentValues.Enabled = true;

			ShowResult();
		}
		private void Logger_FlowTotalResponseReceived(object sender, FlowTotalResponseEventArgs e)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Logger_FlowTotalResponseReceivedDelegate(Logger_FlowTotalResponseReceived), new object[] {sender, e});
				return;
			}

			// As with current values, only the first board of the matching type receives the flow
			// total.
			foreach (BoardProperties b in Properties.Boards)
			{
				if (b.Board == e.Board)
				{
					b.FlowTotal = e.FlowTotal;
					break;
				}
			}
			m_ValuesForm.UpdateData();
			m_cbTotalFlow.Enabled = true;

			ShowResult();
		}

		private delegate void ShowResultsDel();
		public void ShowResult()
		{
            // In serial mode no response handler is subscribed, so this is the only place the
            // boxes are re-enabled after a run.
            if (ConnectionMode == XiLogLoggerPlugIn.ConnectionMode.Serial)
            {
                m_cbCurrentValues.Enabled = true;
                m_cbLoggerInfo.Enabled = true;
                m_cbTotalFlow.Enabled = true;
                m_cbClock.Enabled = true;
            }

			// An already visible window is not re-initialised; it has been kept current through
			// UpdateData calls.
			if (m_ValuesForm.Visible) return;
			m_ValuesForm.Init(m_Properties);
			m_ValuesForm.Show();
		}
    }
}
