/*
 * Lays out a start and an end time picker and a row of seven day check boxes, then shows and edits
 * one daily period of the shared properties; each subclass only picks which period, the standby or
 * the event window. Every control's change handler goes through Edited, so the values ShowValues
 * puts into the controls are not written back. A real edit changes the period's times or its
 * DaysMask, where a day that actually changes marks the mask dirty.
 */
using System;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW.Args;

namespace DalleRex.Logger.XiLog.UI.Program
{
    /// <summary>
    /// A daily period of the logger (start and end time) and the days of the week it applies to.
    /// </summary>
    public abstract class StartEndDaysPage : ProgramPage
    {
        private DateTimePicker m_dtpStart;
        private DateTimePicker m_dtpEnd;
        private CheckBox[] m_arDays = new CheckBox[7];

        protected StartEndDaysPage(string a_strTextID)
            : base(a_strTextID)
        {
            m_dtpStart = AddRow("srStart", NewTimePicker());
            m_dtpEnd = AddRow("srEnd", NewTimePicker());
            string[] arDayIDs = { "srMondayShort", "srTuesdayShort", "srWednesdayShort", "srThursdayShort", "srFridayShort", "srSaturdayShort", "srSundayShort" };
            FlowLayoutPanel pnlDays = new FlowLayoutPanel();
            pnlDays.Width = 280;
            pnlDays.Height = 26;
            for (int i = 0; i < 7; i++)
            {
                m_arDays[i] = NewCheckBox(arDayIDs[i]);
                m_arDays[i].Width = 38;
                // The delegate captures a variable, and the loop's i is one variable shared by all
                // passes that ends at 7; without this copy every handler would see 7 and index
                // past the array.
                int intDay = i;
                m_arDays[i].CheckedChanged += delegate { Edited(delegate { SetDay(Period.Days, intDay, m_arDays[intDay].Checked); }); };
                pnlDays.Controls.Add(m_arDays[i]);
            }
            AddRow("srDays", pnlDays);

            // TimeOn keeps the date of the current start and replaces only its hours and minutes,
            // with seconds zero: a start of 22:10:45 on some day and a picker at 06:30 give
            // 06:30:00 on that same day.
            m_dtpStart.ValueChanged += delegate { Edited(delegate { Period.Start = TimeOn(Period.Start, m_dtpStart); }); };
            m_dtpEnd.ValueChanged += delegate { Edited(delegate { Period.End = TimeOn(Period.End, m_dtpEnd); }); };
        }

        /// <summary>
        /// The period this page edits.
        /// </summary>
        protected abstract StartEndDaysArgs Period { get; }

        protected override void ShowValues()
        {
            // Setting the pickers and boxes fires their change handlers; the flag set around
            // ShowValues makes Edited ignore them, so showing the page does not mark the period
            // dirty.
            ShowTime(m_dtpStart, Period.Start);
            ShowTime(m_dtpEnd, Period.End);
            bool[] arDays = { Period.Days.Monday, Period.Days.Tuesday, Period.Days.Wednesday, Period.Days.Thursday, Period.Days.Friday, Period.Days.Saturday, Period.Days.Sunday };
            for (int i = 0; i < 7; i++)
            {
                m_arDays[i].Checked = arDays[i];
            }
        }

        private static void SetDay(Valmebex.Logger.XiLog.HW.Properties.DaysMask a_objDays, int a_intDay, bool a_blnOn)
        {
            // Index 0 to 6 is Monday to Sunday, the same order as arDayIDs and the mask; any other
            // index changes nothing.
            switch (a_intDay)
            {
                case 0: a_objDays.Monday = a_blnOn; break;
                case 1: a_objDays.Tuesday = a_blnOn; break;
                case 2: a_objDays.Wednesday = a_blnOn; break;
                case 3: a_objDays.Thursday = a_blnOn; break;
                case 4: a_objDays.Friday = a_blnOn; break;
                case 5: a_objDays.Saturday = a_blnOn; break;
                case 6: a_objDays.Sunday = a_blnOn; break;
            }
        }
    }

    /// <summary>
    /// The logger's standby: the daily period in which it does not log, on the chosen days.
    /// </summary>
    public class Standby : StartEndDaysPage
    {
        public Standby()
            : base("srStandby")
        {
        }

        protected override StartEndDaysArgs Period
        {
            // Read on every call rather than kept, so the page edits whatever properties object
            // the form last assigned; Edited and the visibility handler return while Properties is
            // null, so this is not read then.
            get { return Properties.Standby; }
        }
    }

    /// <summary>
    /// The logger's event window: the daily period in which windowed events are raised, on the chosen days.
    /// </summary>
    public class Events : StartEndDaysPage
    {
        public Events()
            : base("srEventWindow")
        {
        }

        protected override StartEndDaysArgs Period
        {
            get { return Properties.EventWindow; }
        }
    }
}
