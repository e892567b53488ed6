/*
 * Edits the on/off flags and the times of day for MTT and MRT in the shared properties. The
 * pickers hold hours and minutes only. ShowTime puts the stored time of day on today's date, and
 * TimeOn writes the picked hour and minute back on the stored value's own date.
 */
using System;
using System.Windows.Forms;

namespace DalleRex.Logger.XiLog.UI.Program
{
    /// <summary>
    /// When the logger sends its daily report messages (MTT) and when it listens for messages (MRT).
    /// </summary>
    public class Messages : ProgramPage
    {
        private CheckBox m_cbMTT;
        private DateTimePicker m_dtpMTT;
        private CheckBox m_cbMRT;
        private DateTimePicker m_dtpMRT;

        public Messages()
            : base("srMessageDetails")
        {
            m_cbMTT = AddWide(NewCheckBox("srMessageTransmitTime"));
            m_dtpMTT = AddRow("srMTT", NewTimePicker());
            m_cbMRT = AddWide(NewCheckBox("srMessageReceiveTime"));
            m_dtpMRT = AddRow("srMRT", NewTimePicker());

            m_cbMTT.CheckedChanged += delegate { Edited(delegate { Properties.FlagMTT = m_cbMTT.Checked; }); };
            // For example, a stored 07:30:15 with the picker at 08:45 becomes 08:45:00 on the same
            // date; the seconds are dropped.
            m_dtpMTT.ValueChanged += delegate { Edited(delegate { Properties.TimeMTT = TimeOn(Properties.TimeMTT, m_dtpMTT); }); };
            m_cbMRT.CheckedChanged += delegate { Edited(delegate { Properties.FlagMRT = m_cbMRT.Checked; }); };
            m_dtpMRT.ValueChanged += delegate { Edited(delegate { Properties.TimeMRT = TimeOn(Properties.TimeMRT, m_dtpMRT); }); };
        }

        protected override void ShowValues()
        {
            m_cbMTT.Checked = Properties.FlagMTT;
            ShowTime(m_dtpMTT, Properties.TimeMTT);
            m_cbMRT.Checked = Properties.FlagMRT;
            ShowTime(m_dtpMRT, Properties.TimeMRT);
        }
    }
}
