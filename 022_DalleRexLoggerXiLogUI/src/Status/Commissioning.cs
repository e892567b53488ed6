/*
 * Reads and sets a logger's commissioning mode using two radio buttons and a Set button. In serial
 * mode Run connects, sends the On/Off choice and disconnects. In other modes it first asks the
 * user to approve one SMS message. GetMode clears the buttons and asks the logger for its mode. A
 * serial reply is applied at once, while in other modes the answer comes back through the
 * CommissioningModeResponseReceived event that is subscribed in the Load handler. All button
 * changes go through the UI thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Properties;
using Valmebex.Logger.XiLog.HW.Args;
using Valmebex.Logger.Text;

using DalleRex.Logger.XiLog;
using DalleRex.Logger.XiLog.UI;
using DalleRex.Logger.XiLog.UI.Interfaces;

namespace DalleRex.Logger.XiLog.UI.Status
{
    /// <summary>
    /// Summary description for Commissioning.
    /// </summary>
    public class Commissioning : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Stops a repeated Load from subscribing the response event a second time.
        /// </summary>
        private bool m_EventsSetup = false;
        private System.Windows.Forms.RadioButton m_cbOn;
        private System.Windows.Forms.RadioButton m_cbOff;
        private System.Windows.Forms.Button m_btnSet;

        private XiLogLogger m_Logger;
        private XiLogProperties m_Properties;

        private object m_parentObject = null;
        private XiLogLoggerPlugIn.ConnectionMode m_ConnectionMode = XiLogLoggerPlugIn.ConnectionMode.Serial;

        /// <summary>
        /// Signature used to marshal SetCommisioningMode onto the UI thread through Invoke or
        /// BeginInvoke.
        /// </summary>
        private delegate void delSetCM(bool v);

        private System.ComponentModel.Container components = null;

        public Commissioning()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            this.Text = XiLogRes.GetResourceString("srCommissioning");
		}
		public XiLogLogger Logger { get { return m_Logger; } set { m_Logger = value; } }
		public XiLogProperties Properties { get { return m_Properties; } set { m_Properties = value; } }
        public bool IsSerialOnly { get { return false; } }

        public System.Object ParentObject { get { return m_parentObject; } set { m_parentObject = value; } }
        public XiLogLoggerPlugIn.ConnectionMode ConnectionMode { get { return m_ConnectionMode; } set { m_ConnectionMode = value; } }

		/// <summary>
		/// The finally block calls Disconnect on every path, including a failed serial connect and
		/// the user answering No, because a return inside try still runs finally.
		/// </summary>
		public void Run()
		{
			bool DoIt = false;
			try
			{
                // A serial logger must connect successfully before the mode is sent; if Connect
                // returns false nothing is sent.
                if (Logger.IsSerial)
				{
					if (XiLogLoggerPlugIn.Connect(Logger, this))
					{
						DoIt = true;
					}
				}
				else
				{
					string s;
					// The confirmation text tells the user that one SMS message will be sent
					// before asking whether to continue.
					s = String.Format("{0} 1\r\n\r\n{1}", XiLogRes.GetResourceString("srTotalSMSMessages"), XiLogRes.GetResourceString("srDoYouWantToContinue"));
					DialogResult dr = MessageBox.Show(this, s, XiLogRes.GetTitle(), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
					if (dr == DialogResult.No) return;
					DoIt = true;
				}

				// The mode sent is taken only from the On button: if neither button is checked,
				// commissioning is set off.
				if (DoIt)
				{
					if (m_cbOn.Checked)
					{
						Logger.SetCommissioningMode(true);
						string sResult = XiLogRes.GetResourceString("srCommissioningModeOn");
					}
					else
					{
						Logger.SetCommissioningMode(false);
						string sResult = XiLogRes.GetResourceString("srCommissioningModeOff");
					}
				}
			}
			catch(Exception e)
			{
				XiLogLoggerPlugIn.LogError(this, e);
			}
			finally
			{
				XiLogLoggerPlugIn.Disconnect(Logger);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Commissioning));
			this.m_cbOn = new System.Windows.Forms.RadioButton();
			this.m_cbOff = new System.Windows.Forms.RadioButton();
			this.m_btnSet = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_cbOn
			// 
			resources.ApplyResources(this.m_cbOn, "m_cbOn");
			this.m_cbOn.Name = "m_cbOn";
			// 
			// m_cbOff
			// 
			resources.ApplyResources(this.m_cbOff, "m_cbOff");
			this.m_cbOff.Name = "m_cbOff";
			// 
			// m_btnSet
			// 
			resources.ApplyResources(this.m_btnSet, "m_btnSet");
			this.m_btnSet.Name = "m_btnSet";
			// 
			// Commissioning
			// 
			this.Controls.Add(this.m_btnSet);
			this.Controls.Add(this.m_cbOn);
			this.Controls.Add(this.m_cbOff);
			this.Name = "Commissioning";
			resources.ApplyResources(this, "$this");
			this.Load += new System.EventHandler(this.Commissioning_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Returns the logger's mode only for a serial connection; any other mode, or an error,
		/// returns false. In that case the buttons stay cleared until the response event sets them.
		/// </summary>
		public bool GetMode()
		{
			try
			{
				// Clearing both buttons first means an unanswered request leaves neither option
				// selected rather than showing a stale one.
				Invoke(new MethodInvoker(delegate { m_cbOn.Checked = false; m_cbOff.Checked = false; }));

				bool OnOff = Logger.GetCommissioningMode();
                if (ConnectionMode == XiLogLoggerPlugIn.ConnectionMode.Serial)
				{
					delSetCM d = new delSetCM(SetCommisioningMode);
					// Invoke blocks until the buttons are set, so they match the returned value
					// when the method returns.
					Invoke(d, new object[] {OnOff});
					return OnOff;
				}
			}
			catch(Exception e)
			{
				XiLogLoggerPlugIn.LogError(this, e);
			}
            return false;
		}

        /// <summary>
        /// Keeps the two buttons mutually exclusive and always leaves exactly one of them checked.
        /// </summary>
        private void SetCommisioningMode(bool bSet)
		{
			if(bSet)
			{
				m_cbOn.Checked = true;
				m_cbOff.Checked = false;
			}
			else
			{
				m_cbOn.Checked = false;
				m_cbOff.Checked = true;
			}
		}

		private void Commissioning_Load(object sender, System.EventArgs e)
		{

            try
            {
                // Serial replies come back from GetCommissioningMode directly, so the event is
                // needed only for other connection modes.
                if (ConnectionMode != XiLogLoggerPlugIn.ConnectionMode.Serial)
                {
                    if (!m_EventsSetup)
                    {
                        Logger.CommissioningModeResponseReceived += new CommissioningModeResponseReceivedHandler(Logger_CommissioningModeResponseReceived);
                    }

                    m_EventsSetup = true;
                }
            }
            catch (Exception f)
            {
                XiLogLoggerPlugIn.LogError(this, f);
            }

			// The Set button is wired here rather than in InitializeComponent, so clicks do
			// nothing until the control has loaded.
			m_btnSet.Click += new EventHandler(m_btnSet_Click);
		}

		private void Logger_CommissioningModeResponseReceived(object sender, BooleanResponseEventArgs e)
		{
			// The logger raises its replies on a pool thread, so the buttons are set on the UI thread.
			BeginInvoke(new delSetCM(SetCommisioningMode), new object[] { e.Value });
		}

		private void m_btnSet_Click(object sender, System.EventArgs e)
		{
			Run();
		}
    }
}
