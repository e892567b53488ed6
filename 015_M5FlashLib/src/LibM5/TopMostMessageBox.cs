using System.Threading;
using System.Windows.Forms;

namespace LibM5
{
    /// <summary>
    /// Message boxes that stay above every other window, also when shown from a worker thread.
    /// </summary>
    public static class TopMostMessageBox
    {
        /// <summary>
        /// Shows the message on top of all windows and waits for the answer.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (System.Windows.Forms.Form owner = new System.Windows.Forms.Form())
            {
                owner.TopMost = true;
                owner.ShowInTaskbar = false;
                owner.StartPosition = FormStartPosition.CenterScreen;
                owner.Size = new System.Drawing.Size(1, 1);
                owner.Show();
                owner.Activate();
                DialogResult result = MessageBox.Show(owner, text, caption, buttons, icon);
                owner.Close();
                return result;
            }
        }

        /// <summary>
        /// Shows the message on top of all windows on a thread of its own, so the caller goes on at once.
        /// </summary>
        public static void ShowNoBlock(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Thread th = new Thread(() => Show(text, caption, buttons, icon));
            th.IsBackground = true;
            th.SetApartmentState(ApartmentState.STA);
            th.Start();
        }
    }
}
