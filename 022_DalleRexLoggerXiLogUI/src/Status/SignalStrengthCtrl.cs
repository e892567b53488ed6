/*
 * A user control that shows the logger modem's signal strength as five bars of rising height
 * between a title label at the top and a value label and Read button at the bottom. Assigning
 * Logger enables the button. Clicking it connects through XiLogLoggerPlugIn, reads the strength
 * into SignalStrength and then disconnects. The SignalStrength setter clamps the value, updates
 * the label and invalidates the control, so OnPaint redraws the bars from the stored value. Both
 * setters re-run themselves on the UI thread when called from another thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;

namespace DalleRex.Logger.XiLog.UI.Status
{
    /// <summary>
    /// The strength of the logger modem's GSM signal (0 to 31, as the modem gives it) as bars, and a button that
    /// reads it from the logger again.
    /// </summary>
    public class SignalStrengthCtrl : UserControl
    {
        private const int MAX_SIGNAL_STRENGTH = 31;
        private const int BARS = 5;

        private XiLogLogger m_objLogger;
        private int m_intSignalStrength;
        private Label m_lblTitle = new Label();
        private Label m_lblValue = new Label();
        private Button m_btnRead = new Button();

        public SignalStrengthCtrl()
        {
            m_lblTitle.Text = XiLogRes.GetResourceString("srSignalStrength");
            m_lblTitle.Dock = DockStyle.Top;
            m_lblValue.Dock = DockStyle.Bottom;
            m_lblValue.TextAlign = ContentAlignment.MiddleCenter;
            m_btnRead.Text = XiLogRes.GetResourceString("srRead");
            m_btnRead.Dock = DockStyle.Bottom;
            m_btnRead.Enabled = false;
            m_btnRead.Click += new EventHandler(m_btnRead_Click);
            Controls.Add(m_lblTitle);
            Controls.Add(m_lblValue);
            Controls.Add(m_btnRead);
            // ResizeRedraw makes the whole control repaint on resize, so the bars rescale with it;
            // double buffering avoids flicker while they are drawn.
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            // Goes through the setter so the value label reads "0 (0%)" from the start.
            SignalStrength = 0;
        }

        /// <summary>
        /// The logger the strength is read from; with none, it can only be shown.
        /// </summary>
        public XiLogLogger Logger
        {
            set
            {
                if (InvokeRequired)
                {
                    // The delegate calls this setter again on the UI thread; the return keeps the
                    // rest from also running on the calling thread.
                    Invoke(new MethodInvoker(delegate { Logger = value; }));
                    return;
                }
                m_objLogger = value;
                // With no logger, the click handler would have nothing to connect to, so the
                // button stays disabled.
                m_btnRead.Enabled = (value != null);
            }
        }

        public int SignalStrength
        {
            get { return m_intSignalStrength; }
            set
            {
                if (InvokeRequired)
                {
                    // the status form's upload sets it from its worker thread
                    Invoke(new MethodInvoker(delegate { SignalStrength = value; }));
                    return;
                }
                // Out-of-range readings are clamped, e.g. 40 gives 31 and -5 gives 0.
                m_intSignalStrength = Math.Max(0, Math.Min(MAX_SIGNAL_STRENGTH, value));
                // Integer percentage rounds down: 15 gives 15 * 100 / 31 = 48, so the label shows
                // "15 (48%)".
                m_lblValue.Text = string.Format("{0} ({1}%)", m_intSignalStrength, m_intSignalStrength * 100 / MAX_SIGNAL_STRENGTH);
                Invalidate();
            }
        }

        /// <summary>
        /// The number of bars lit: one more for each fifth of the range.
        /// </summary>
        private int Bars
        {
            // Divides rounding up, so any nonzero strength lights at least one bar: 1 gives (5 +
            // 30) / 31 = 1, 7 gives 65 / 31 = 2, 24 gives 150 / 31 = 4, and 25 to 31 give 5.
            get { return (m_intSignalStrength * BARS + MAX_SIGNAL_STRENGTH - 1) / MAX_SIGNAL_STRENGTH; }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The bars fill the space between the two labels, with a 4-pixel gap to each.
            int intTop = m_lblTitle.Bottom + 4;
            int intBottom = m_lblValue.Top - 4;
            int intWidth = Math.Max(1, (ClientSize.Width - 8) / BARS);
            for (int i = 0; i < BARS; i++)
            {
                // Bar i gets (i + 1) fifths of the height, e.g. 50 pixels gives 10, 20, 30, 40 and
                // 50.
                int intHeight = (intBottom - intTop) * (i + 1) / BARS;
                Rectangle rect = new Rectangle(4 + i * intWidth, intBottom - intHeight, intWidth - 3, intHeight);
                // When the labels leave no room between them, the heights come out zero or
                // negative, and those bars are not drawn.
                if (rect.Height <= 0)
                {
                    continue;
                }
                using (Brush brush = new SolidBrush(i < Bars ? Color.ForestGreen : Color.LightGray))
                {
                    e.Graphics.FillRectangle(brush, rect);
                }
            }
        }

        private void m_btnRead_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The strength is read only when Connect reports success.
                if (XiLogLoggerPlugIn.Connect(m_objLogger, this))
                {
                    SignalStrength = m_objLogger.GetSignalStrength();
                }
            }
            catch (Exception ex)
            {
                XiLogLoggerPlugIn.LogError(this, ex);
            }
            finally
            {
                // Runs whether Connect failed or the read threw, so every attempt ends with a
                // disconnect and the normal cursor.
                XiLogLoggerPlugIn.Disconnect(m_objLogger);
                Cursor.Current = Cursors.Default;
            }
        }
    }
}
