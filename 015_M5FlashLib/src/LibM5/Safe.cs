using System.Windows.Forms;

// Part of the LibM5 library: thread-safe setters for controls, usable from worker threads.
namespace Safe
{
    /// <summary>
    /// Sets a control property on the thread that owns the control (Invoke when called from another thread).
    /// </summary>
    public static class Control
    {
        public static void Text(string text, System.Windows.Forms.Control ctrl)
        {
            Run(ctrl, () => ctrl.Text = text);
        }

        public static void Enabled(bool enabled, System.Windows.Forms.Control ctrl)
        {
            Run(ctrl, () => ctrl.Enabled = enabled);
        }

        public static void Visible(bool visible, System.Windows.Forms.Control ctrl)
        {
            Run(ctrl, () => ctrl.Visible = visible);
        }

        private static void Run(System.Windows.Forms.Control ctrl, MethodInvoker action)
        {
            if (ctrl.InvokeRequired)
            {
                ctrl.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
