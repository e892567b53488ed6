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

        /// <summary>
        /// A null control (a caller without that control) is skipped.
        /// </summary>
        internal static void Run(System.Windows.Forms.Control ctrl, MethodInvoker action)
        {
            if (ctrl == null)
            {
                return;
            }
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

    /// <summary>
    /// Appends to a text box on the thread that owns it.
    /// </summary>
    public static class Textbox
    {
        public static void AppendText(string text, TextBox txt)
        {
            Control.Run(txt, () => txt.AppendText(text));
        }
    }

    /// <summary>
    /// Hides or closes a form on the thread that owns it.
    /// </summary>
    public static class Form
    {
        public static void Hide(System.Windows.Forms.Form form)
        {
            Control.Run(form, () => form.Hide());
        }

        public static void Close(System.Windows.Forms.Form form)
        {
            Control.Run(form, () => form.Close());
        }
    }
}
