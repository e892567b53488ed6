/*
 * Tab page hosting one UserControl at a fixed position and size, titled with the control's caption
 * or, when built without a control, with a resource string.
 */
using System.Windows.Forms;
using System.Drawing;
using DalleRex.Logger.XiLog.UI.Custom;
using Valmebex.Logger.XiLog.HW;

namespace DalleRex.Logger.XiLog.UI.Custom
{
    public class TabPageEx : TabPage
    {
        UserControl m_Ctrl;
        //*******************************************************************************
        public TabPageEx()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Stores the control, takes its caption and adds it to the page's Controls.
        /// </summary>
        public TabPageEx(UserControl ctrl)
        {
            InitializeComponent();
            m_Ctrl = ctrl;
            // Replaces the resource caption set by InitializeComponent; the control's fixed
            // 384x360 size exceeds the page's 376x238 default.
            this.Text = m_Ctrl.Text;
            m_Ctrl.Location = new Point(17, 17);
            m_Ctrl.Size = new System.Drawing.Size(384, 360);
            m_Ctrl.TabIndex = 0;
            this.Controls.Add(m_Ctrl);

        }

        private void InitializeComponent()
        {
            this.Location = new System.Drawing.Point(4, 22);
            this.Size = new System.Drawing.Size(376, 238);
            this.Text = XiLogRes.GetResourceString("srChannels");
        }
    }
}
