using System;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;

namespace DalleRex.Logger.XiLog.UI.Program
{
    /// <summary>
    /// The logger's clock as last read, and how it is to be set by the next download: left alone, set to the PC's
    /// time or to a given time, or moved on or back by some minutes. Over SMS the PC's time would be out by the
    /// message's delay, so only the moves are offered there.
    /// </summary>
    public class ClockSerial : ProgramPage
    {
        private TextBox m_tbLoggerTime;
        private RadioButton m_rbLeave;
        private RadioButton m_rbPCTime;
        private RadioButton m_rbSetTime;
        private DateTimePicker m_dtpSetTime;
        private RadioButton m_rbAdvance;
        private RadioButton m_rbRetard;
        private NumericUpDown m_nudMinutes;

        public ClockSerial(XiLogLoggerPlugIn.ConnectionMode a_enMode)
            : base("srClock")
        {
            ConnectionMode = a_enMode;
            m_tbLoggerTime = AddRow("srLoggerTime", NewTextBox(true));
            m_rbLeave = AddWide(NewRadio("srClockLeave"));
            m_rbPCTime = AddWide(NewRadio("srClockPC"));
            m_rbSetTime = AddWide(NewRadio("srClockSet"));
            m_dtpSetTime = AddRow("srTime", new DateTimePicker());
            m_dtpSetTime.Format = DateTimePickerFormat.Custom;
            m_dtpSetTime.CustomFormat = "dd/MM/yyyy HH:mm:ss";
            m_dtpSetTime.Width = 160;
            m_rbAdvance = AddWide(NewRadio("srClockAdvance"));
            m_rbRetard = AddWide(NewRadio("srClockRetard"));
            m_nudMinutes = AddRow("srMinutes", NewNumber(1, 1440, 0));
            m_rbLeave.Checked = true;

            bool blnLocal = (a_enMode == XiLogLoggerPlugIn.ConnectionMode.Local);
            m_rbPCTime.Enabled = blnLocal;
            m_rbSetTime.Enabled = blnLocal;
            m_dtpSetTime.Enabled = blnLocal;
        }

        private static RadioButton NewRadio(string a_strTextID)
        {
            RadioButton rb = new RadioButton();
            rb.Text = XiLogRes.GetResourceString(a_strTextID);
            rb.Width = 300;
            return rb;
        }

        protected override void ShowValues()
        {
            m_tbLoggerTime.Text = Properties.Clock.Time.ToString("dd/MM/yyyy HH:mm:ss");
            m_dtpSetTime.Value = DateTime.Now;
        }

        /// <summary>
        /// Puts the chosen setting of the clock into the properties, to be sent by the next download.
        /// </summary>
        public void SetLoggerProperties()
        {
            if (m_rbPCTime.Checked)
            {
                Properties.Clock.SetPC();
            }
            else if (m_rbSetTime.Checked)
            {
                Properties.Clock.SetTime(m_dtpSetTime.Value);
            }
            else if (m_rbAdvance.Checked)
            {
                Properties.Clock.SetAdvance((int)m_nudMinutes.Value);
            }
            else if (m_rbRetard.Checked)
            {
                Properties.Clock.SetRetard((int)m_nudMinutes.Value);
            }
        }
    }
}
