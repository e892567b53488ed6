/*
 * Edits the logger's two alarm numbers and its alarm standby minutes in the shared properties.
 * Each time the page becomes visible, ProgramPage calls ShowValues to fill the three controls.
 * Each control's change event then writes its one value back through Edited, which drops the
 * events that ShowValues itself raises.
 */
using System;
using System.Windows.Forms;

using DalleRex.Logger.XiLog.UI.Custom;

namespace DalleRex.Logger.XiLog.UI.Program
{
    /// <summary>
    /// Where the logger sends its alarms, and for how long it keeps quiet after one.
    /// </summary>
    public class Alarms : ProgramPage
    {
        private PhoneNumberCtrl m_tbAlarmNumber1;
        private PhoneNumberCtrl m_tbAlarmNumber2;
        private NumericUpDown m_nudAlarmStandby;

        public Alarms()
            : base("srAlarms")
        {
            m_tbAlarmNumber1 = AddRow("srAlarmPhoneNumber1", new PhoneNumberCtrl());
            m_tbAlarmNumber2 = AddRow("srAlarmPhoneNumber2", new PhoneNumberCtrl());
            m_nudAlarmStandby = AddRow("srAlarmStandbyMinutes", NewNumber(0, 1440, 0));

            m_tbAlarmNumber1.TextChanged += delegate { Edited(delegate { Properties.AlarmNumber1 = m_tbAlarmNumber1.Text; }); };
            m_tbAlarmNumber2.TextChanged += delegate { Edited(delegate { Properties.AlarmNumber2 = m_tbAlarmNumber2.Text; }); };
            m_nudAlarmStandby.ValueChanged += delegate { Edited(delegate { Properties.AlarmStandby = (int)m_nudAlarmStandby.Value; }); };
        }

        protected override void ShowValues()
        {
            m_tbAlarmNumber1.Text = Properties.AlarmNumber1;
            m_tbAlarmNumber2.Text = Properties.AlarmNumber2;
            // InRange clamps the stored value into 0 to 1440, so a stored 2000 shows as 1440. The
            // property keeps 2000 until the user edits the box, because this change is not written
            // back.
            m_nudAlarmStandby.Value = InRange(m_nudAlarmStandby, Properties.AlarmStandby);
        }
    }
}
