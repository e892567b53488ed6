/*
 * A fixed-size dialog that lists each model from LoggerTypes except Unknown. It closes with OK
 * only when an entry is selected, and LoggerType then gives that entry's text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;

namespace DalleRex.Logger.XiLog.UI
{
    /// <summary>
    /// Asks which model of XiLog a new site is, so that its pages show the right channels before it is read.
    /// </summary>
    public class LoggerTypesFrm : Form
    {
        private ListBox m_lstTypes = new ListBox();

        public LoggerTypesFrm()
        {
            Text = XiLogRes.GetResourceString("srLoggerType");
            ClientSize = new Size(260, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            m_lstTypes.SetBounds(12, 12, 236, 240);
            m_lstTypes.IntegralHeight = false;
            // The list holds the LoggerType objects themselves, so both the text shown and
            // LoggerType come from their ToString.
            foreach (Valmebex.Logger.XiLog.HW.LoggerType type in new LoggerTypes())
            {
                if (type.XiLogType != Valmebex.Logger.XiLog.HW.LoggerType.LoggerTypeEnum.Unknown)
                {
                    m_lstTypes.Items.Add(type);
                }
            }
            // Double-click shares the OK handler, so it too closes the dialog only when an item is
            // selected.
            m_lstTypes.DoubleClick += new EventHandler(m_btnOK_Click);
            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.SetBounds(92, 262, 75, 26);
            btnOK.Click += new EventHandler(m_btnOK_Click);
            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(173, 262, 75, 26);
            // Cancel closes through its DialogResult alone; CancelButton also maps Escape to it.
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { m_lstTypes, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// The name of the model chosen ("XiLog 4").
        /// </summary>
        public string LoggerType
        {
            // Empty string when no item is selected.
            get { return m_lstTypes.SelectedItem == null ? "" : m_lstTypes.SelectedItem.ToString(); }
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            // With no selection the dialog stays open; setting DialogResult on a modal form closes
            // it.
            if (m_lstTypes.SelectedItem != null)
            {
                DialogResult = DialogResult.OK;
            }
        }
    }
}
