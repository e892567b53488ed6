/*
 * Tab control that wraps each added UserControl in a new page and enlarges itself, then its
 * parent, so that the widest and tallest control fits. Through IUpdate it forwards UpdateData and
 * ResetData to every control placed directly on its pages that also implements IUpdate.
 */
using System.Drawing;
using System.Windows.Forms;
using DalleRex.Logger.XiLog.UI.Interfaces;


namespace DalleRex.Logger.XiLog.UI.Custom
{
    public class TabControlEx : TabControl, IUpdate
    {
        public void AddTab(UserControl ctrl)
        {
            AddTab(this, ctrl);
        }
        public TabControlEx()
        {
        }

        /// <summary>
        /// The page takes the control's size and caption and is added to the tab control before the
        /// control is placed on it at (4,4); layout resumes without forcing a pass.
        /// </summary>
        private static void AddTab(TabControl tabCtrl, UserControl ctrl)
        {
            int offset = 10;
            TabPage tp = new TabPage();
            tp.SuspendLayout();
            tp.Location = new Point(0, 0);
            tp.Name = ctrl.Text;
            tp.Size = new Size(ctrl.Width, ctrl.Height);
            tp.TabIndex = 1;
            tp.Text = ctrl.Text;
            tabCtrl.TabPages.Add(tp);
            tp.Controls.Add(ctrl);
            ctrl.Location = new Point(4, 4);
            tp.ResumeLayout(false);
            // Sizes only grow: width becomes the control width plus 10 and height the control
            // height plus 20; e.g. a 300x200 control in a 250x250 tab control gives 310x250.
            if (tabCtrl.Size.Width < ctrl.Width)
            {
                tabCtrl.Size = new Size(ctrl.Width + offset, tabCtrl.Size.Height);
            }
            if (tabCtrl.Size.Height < ctrl.Height)
            {
                tabCtrl.Size = new Size(tabCtrl.Size.Width, ctrl.Height + offset * 2 );
            }
            // The parent is compared with the possibly enlarged tab control and grows with a 10
            // pixel margin; without a parent, only the tab control is resized.
            if (tabCtrl.Parent != null)
            {
                if (tabCtrl.Parent.Size.Width < tabCtrl.Size.Width)
                {
                    tabCtrl.Parent.Size = new Size(tabCtrl.Size.Width + offset, tabCtrl.Parent.Size.Height);
                }
                if (tabCtrl.Parent.Size.Height < tabCtrl.Size.Height)
                {
                    tabCtrl.Parent.Size = new Size(tabCtrl.Parent.Size.Width, tabCtrl.Size.Height + offset);
                }
            }
        }

        #region IUpdate Members

        public void UpdateData()
        {
            // Only direct children of each page are checked, page by page in order.
            foreach (TabPage tp in TabPages)
            {
                foreach (Control ctrl in tp.Controls)
                {
                    IUpdate update = ctrl as IUpdate;
                    if (update != null)
                    {
                        update.UpdateData();
                    }
                }
            }
        }
        public void ResetData()
        {
            foreach (TabPage tp in TabPages)
            {
                foreach (Control ctrl in tp.Controls)
                {
                    IUpdate update = ctrl as IUpdate;
                    if (update != null)
                    {
                        update.ResetData();
                    }
                }
            }
        }
        #endregion
    }
}
