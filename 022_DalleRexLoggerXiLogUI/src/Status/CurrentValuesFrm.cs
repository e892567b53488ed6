using System;
using System.Drawing;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;

using Valmebex.Logger.XiLog.HW.Properties;

using DalleRex.Logger.XiLog.UI.Interfaces;

namespace DalleRex.Logger.XiLog.UI.Status
{
    /// <summary>
    /// The values last read from the logger: its information (bit 1 of ShowValues), its clock (bit 4), and per
    /// board the present flow and pressure (bit 2) and flow total (bit 8).
    /// </summary>
    public class CurrentValuesFrm : Form, IUpdate
    {
        private XiLogProperties m_objProperties;
        private int m_intShowValues = 0;
        private Label m_lblLoggerInfo = new Label();
        private Label m_lblClock = new Label();
        private FlowLayoutPanel m_pnlBoards = new FlowLayoutPanel();

        public CurrentValuesFrm()
        {
            Text = XiLogRes.GetResourceString("srCurrentValues");
            ClientSize = new Size(460, 320);
            ShowInTaskbar = false;
            MinimizeBox = false;
            m_lblLoggerInfo.Dock = DockStyle.Top;
            m_lblLoggerInfo.Height = 70;
            m_lblClock.Dock = DockStyle.Top;
            m_lblClock.Height = 22;
            m_pnlBoards.Dock = DockStyle.Fill;
            m_pnlBoards.FlowDirection = FlowDirection.TopDown;
            m_pnlBoards.AutoScroll = true;
            Controls.Add(m_pnlBoards);
            Controls.Add(m_lblClock);
            Controls.Add(m_lblLoggerInfo);
        }

        /// <summary>
        /// Shows the values of this logger: one panel per board.
        /// </summary>
        public void Init(XiLogProperties a_objProperties)
        {
            m_objProperties = a_objProperties;
            m_pnlBoards.Controls.Clear();
            foreach (BoardProperties board in a_objProperties.Boards)
            {
                m_pnlBoards.Controls.Add(new ChannelLoggerInfo(board, a_objProperties));
            }
            UpdateData();
        }

        /// <summary>
        /// Which values are shown, as bits: 1 logger information, 2 present values, 4 clock, 8 flow total.
        /// </summary>
        public int ShowValues
        {
            set
            {
                m_intShowValues = value;
                UpdateData();
            }
        }

        #region IUpdate Members

        public void UpdateData()
        {
            if (m_objProperties == null)
            {
                return;
            }
            m_lblLoggerInfo.Visible = (m_intShowValues & 1) > 0;
            m_lblLoggerInfo.Text = string.Format("{0}\r\n{1} {2}   {3} {4}\r\n{5} {6}", m_objProperties.LoggerDescription,
                XiLogRes.GetResourceString("srSerialNumber"), m_objProperties.SerialNumber,
                XiLogRes.GetResourceString("srSWVer"), m_objProperties.SoftwareVersionText,
                XiLogRes.GetResourceString("srSignalStrength"), m_objProperties.SignalStrength);
            m_lblClock.Visible = (m_intShowValues & 4) > 0;
            m_lblClock.Text = string.Format("{0}: {1:dd/MM/yyyy HH:mm:ss}", XiLogRes.GetResourceString("srClock"), m_objProperties.Clock.Time);
            foreach (ChannelLoggerInfo info in m_pnlBoards.Controls)
            {
                info.ShowValues = m_intShowValues;
                info.UpdateData();
            }
        }

        public void ResetData()
        {
            foreach (ChannelLoggerInfo info in m_pnlBoards.Controls)
            {
                info.ResetData();
            }
        }

        #endregion IUpdate Members

        /// <summary>
        /// Closing only hides the window, which the current values page shows again on its next run.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
