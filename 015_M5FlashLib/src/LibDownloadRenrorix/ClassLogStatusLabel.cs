using System.Windows.Forms;

namespace LibDownloadRenrorix
{
    /// <summary>
    /// Shows progress messages in a label of the status bar.
    /// </summary>
    public class ClassLogStatusLabel
    {
        private ToolStripStatusLabel m_Label;

        public ClassLogStatusLabel(ToolStripStatusLabel label)
        {
            m_Label = label;
        }

        /// <summary>
        /// Puts the message in the label, on the thread that owns the status bar.
        /// </summary>
        public void print(string s)
        {
            StatusStrip strip = m_Label.Owner as StatusStrip;
            if (strip != null && strip.InvokeRequired)
            {
                strip.BeginInvoke((MethodInvoker)(() => m_Label.Text = s));
            }
            else
            {
                m_Label.Text = s;
            }
        }
    }
}
