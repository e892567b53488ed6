/*
 * Edits the one channel object given to the constructor; nothing is shown or written until
 * Properties is set, because the base class checks it. The constructor picks the calibration rows
 * by the channel's runtime type, digital or analogue. ShowValues repeats the same type tests, so
 * it only touches the number boxes that were created. Two nested trigger editors on a tab control
 * hold the channel's daily and windowed event triggers. They send their writes through this page's
 * Edited, so the same suppression while showing values applies to them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;

using Valmebex.Logger.XiLog.HW.Properties;
using DalleRex.Logger.XiLog.UI.Custom;

namespace DalleRex.Logger.XiLog.UI.Program
{
    /// <summary>
    /// One channel of the logger: whether it logs and reports, its calibration (flow meter factor and total of a
    /// digital channel, range and zero of an analogue one), and its daily and windowed event triggers.
    /// </summary>
    public class Channel : ProgramPage
    {
        /// <summary>
        /// Fixed at construction: this page reads and writes this object, and the trigger editors
        /// get its Events.
        /// </summary>
        private ChannelProperties m_objChannel;
        private CheckBox m_cbEnabled;
        private CheckBox m_cbDailyReports;
        private TextBox m_tbSensor;
        /// <summary>
        /// m_nudFCal and m_nudFlowTotal exist only for a digital channel, and the three analogue
        /// boxes below only for an analogue one; the others stay null.
        /// </summary>
        private NumericUpDown m_nudFCal;
        private NumericUpDown m_nudFlowTotal;
        private NumericUpDown m_nudBaseValue;
        private NumericUpDown m_nudSpan;
        private NumericUpDown m_nudZeroOffset;
        private TriggersCtrl m_objDailyEvents;
        private TriggersCtrl m_objWindowedEvents;

        public Channel(ChannelProperties a_objChannel)
            : base("srChannels")
        {
            m_objChannel = a_objChannel;
            // The page title is the channel's own text, replacing the one the base constructor set
            // from the resource.
            Text = a_objChannel.Text;
            m_cbEnabled = AddWide(NewCheckBox("srChannelEnabled"));
            m_cbDailyReports = AddWide(NewCheckBox("srDailyReports"));
            // The box is read-only and has no change handler, so the sensor name is shown but
            // never written back.
            m_tbSensor = AddRow("srSensor", NewTextBox(true));

            // The as casts give null for the other type, so each block below runs only for a
            // channel of its own type.
            DigitalChannelProperties objDigital = a_objChannel as DigitalChannelProperties;
            AnalogueChannelProperties objAnalogue = a_objChannel as AnalogueChannelProperties;
            if (objDigital != null)
            {
                m_nudFCal = AddRow("srFCAL", NewNumber(0, 100000, 4));
                // The maximum is int.MaxValue, so the (int) cast in the handler cannot overflow;
                // with no decimals the value is always whole.
                m_nudFlowTotal = AddRow("srFlowTotal", NewNumber(0, int.MaxValue, 0));
                // The handlers capture objDigital, which is the same object as m_objChannel; the
                // float cast may round a four-decimal value to float precision.
                m_nudFCal.ValueChanged += delegate { Edited(delegate { objDigital.FCAL_A = (float)m_nudFCal.Value; }); };
                m_nudFlowTotal.ValueChanged += delegate { Edited(delegate { objDigital.FlowTotal = (int)m_nudFlowTotal.Value; }); };
            }
            if (objAnalogue != null)
            {
                // Base value, span and zero offset share the range minus 100000 to plus 100000
                // with three decimals, and each is written back as a float.
                m_nudBaseValue = AddRow("srBaseValue", NewNumber(-100000, 100000, 3));
                m_nudSpan = AddRow("srSpan", NewNumber(-100000, 100000, 3));
                m_nudZeroOffset = AddRow("srACAL", NewNumber(-100000, 100000, 3));
                m_nudBaseValue.ValueChanged += delegate { Edited(delegate { objAnalogue.BaseValue = (float)m_nudBaseValue.Value; }); };
                m_nudSpan.ValueChanged += delegate { Edited(delegate { objAnalogue.Span = (float)m_nudSpan.Value; }); };
                m_nudZeroOffset.ValueChanged += delegate { Edited(delegate { objAnalogue.ZeroOffset = (float)m_nudZeroOffset.Value; }); };
            }

            TabControlEx tabEvents = new TabControlEx();
            // AddWide advances the next row by the larger of ROW_HEIGHT and the height plus 6, so
            // this 10 by 10 size costs a row of Max(26, 16) = 26 pixels.
            tabEvents.Size = new Size(10, 10);
            // Each editor keeps this page, so its edits pass through the page's Edited and its
            // guards.
            m_objDailyEvents = new TriggersCtrl(this, "srDailyEvents");
            m_objWindowedEvents = new TriggersCtrl(this, "srWindowedEvents");
            AddWide(tabEvents);
            tabEvents.AddTab(m_objDailyEvents);
            tabEvents.AddTab(m_objWindowedEvents);

            m_cbEnabled.CheckedChanged += delegate { Edited(delegate { m_objChannel.Enabled = m_cbEnabled.Checked; }); };
            m_cbDailyReports.CheckedChanged += delegate { Edited(delegate { m_objChannel.DailyReports = m_cbDailyReports.Checked; }); };
        }

        protected override void ShowValues()
        {
            m_cbEnabled.Checked = m_objChannel.Enabled;
            m_cbDailyReports.Checked = m_objChannel.DailyReports;
            m_tbSensor.Text = m_objChannel.SensorName;
            DigitalChannelProperties objDigital = m_objChannel as DigitalChannelProperties;
            AnalogueChannelProperties objAnalogue = m_objChannel as AnalogueChannelProperties;
            if (objDigital != null)
            {
                // InRange clamps into the box's range; an outside value shows clamped, but the
                // channel keeps it, since changes raised here are not written back.
                m_nudFCal.Value = InRange(m_nudFCal, objDigital.FCAL_A);
                m_nudFlowTotal.Value = InRange(m_nudFlowTotal, objDigital.FlowTotal);
            }
            if (objAnalogue != null)
            {
                m_nudBaseValue.Value = InRange(m_nudBaseValue, objAnalogue.BaseValue);
                m_nudSpan.Value = InRange(m_nudSpan, objAnalogue.Span);
                m_nudZeroOffset.Value = InRange(m_nudZeroOffset, objAnalogue.ZeroOffset);
            }
            // Each trigger editor gets its Triggers object here; until then it ignores its own
            // control events.
            m_objDailyEvents.ShowValues(m_objChannel.Events.DailyEvents);
            m_objWindowedEvents.ShowValues(m_objChannel.Events.WindowedEvents);
        }

        /// <summary>
        /// The triggers of one kind of event: a high and a low threshold, each with its alarm and alarm-cleared
        /// messages, and the deadband and debounce that keep a value near a threshold from raising events.
        /// </summary>
        private class TriggersCtrl : UserControl
        {
            /// <summary>
            /// The page whose Edited gates and logs every write made by this control.
            /// </summary>
            private Channel m_objPage;
            /// <summary>
            /// Null until ShowValues hands over a Triggers object; while it is null,
            /// Triggers_Edited returns at once.
            /// </summary>
            private Triggers m_objTriggers;
            private CheckBox m_cbHigh;
            private NumericUpDown m_nudHigh;
            private CheckBox m_cbAlarmHigh;
            private CheckBox m_cbAlarmClearHigh;
            private CheckBox m_cbLow;
            private NumericUpDown m_nudLow;
            private CheckBox m_cbAlarmLow;
            private CheckBox m_cbAlarmClearLow;
            private NumericUpDown m_nudDeadband;
            private NumericUpDown m_nudDebounce;

            public TriggersCtrl(Channel a_objPage, string a_strTextID)
            {
                m_objPage = a_objPage;
                Text = XiLogRes.GetResourceString(a_strTextID);
                // Fixed size; the controls below are placed at absolute pixel positions within it.
                Size = new Size(400, 150);
                m_cbHigh = Add(NewCheckBox("srHighThreshold"), 4, 4);
                m_nudHigh = Add(NewNumber(-100000, 100000, 3), 200, 4);
                m_cbAlarmHigh = Add(NewCheckBox("srSendAlarm"), 20, 28);
                m_cbAlarmClearHigh = Add(NewCheckBox("srSendAlarmCleared"), 200, 28);
                m_cbLow = Add(NewCheckBox("srLowThreshold"), 4, 56);
                m_nudLow = Add(NewNumber(-100000, 100000, 3), 200, 56);
                m_cbAlarmLow = Add(NewCheckBox("srSendAlarm"), 20, 80);
                m_cbAlarmClearLow = Add(NewCheckBox("srSendAlarmCleared"), 200, 80);
                Add(NewLabel("srDeadband"), 4, 110);
                m_nudDeadband = Add(NewNumber(0, 100000, 3), 80, 108);
                Add(NewLabel("srDebounce"), 200, 110);
                // The maximum is short.MaxValue, so the (short) cast when writing back cannot
                // overflow.
                m_nudDebounce = Add(NewNumber(0, short.MaxValue, 0), 280, 108);
                // Subscribes every check box and number box added above to one handler and skips
                // the labels; a control added after this loop would not be subscribed.
                foreach (Control ctrl in Controls)
                {
                    if (ctrl is CheckBox)
                    {
                        ((CheckBox)ctrl).CheckedChanged += new EventHandler(Triggers_Edited);
                    }
                    else if (ctrl is NumericUpDown)
                    {
                        ((NumericUpDown)ctrl).ValueChanged += new EventHandler(Triggers_Edited);
                    }
                }
            }

            /// <summary>
            /// Places a control at the given point and widens check boxes to 175 and number boxes
            /// to 90 pixels. It returns the control typed, so the constructor can keep it in a
            /// field.
            /// </summary>
            private T Add<T>(T a_objControl, int a_intX, int a_intY) where T : Control
            {
                a_objControl.Location = new Point(a_intX, a_intY);
                if (a_objControl is CheckBox)
                {
                    a_objControl.Width = 175;
                }
                if (a_objControl is NumericUpDown)
                {
                    a_objControl.Width = 90;
                }
                Controls.Add(a_objControl);
                return a_objControl;
            }

            private static Label NewLabel(string a_strTextID)
            {
                Label lbl = new Label();
                lbl.Text = XiLogRes.GetResourceString(a_strTextID);
                lbl.Width = 75;
                return lbl;
            }

            /// <summary>
            /// Clearing m_objTriggers first makes Triggers_Edited ignore the change events raised
            /// by the assignments below. This keeps a half-updated set of control values from being
            /// written to any Triggers object.
            /// </summary>
            public void ShowValues(Triggers a_objTriggers)
            {
                m_objTriggers = null;
                m_cbHigh.Checked = a_objTriggers.HighEnabled;
                m_nudHigh.Value = InRange(m_nudHigh, a_objTriggers.HighThreshold);
                m_cbAlarmHigh.Checked = a_objTriggers.SendAlarmHigh;
                m_cbAlarmClearHigh.Checked = a_objTriggers.SendAlarmClearHigh;
                m_cbLow.Checked = a_objTriggers.LowEnabled;
                m_nudLow.Value = InRange(m_nudLow, a_objTriggers.LowThreshold);
                m_cbAlarmLow.Checked = a_objTriggers.SendAlarmLow;
                m_cbAlarmClearLow.Checked = a_objTriggers.SendAlarmClearLow;
                m_nudDeadband.Value = InRange(m_nudDeadband, a_objTriggers.Deadband);
                m_nudDebounce.Value = InRange(m_nudDebounce, a_objTriggers.Debounce);
                // Set last, so only edits made after all ten controls show the new values are
                // written to it.
                m_objTriggers = a_objTriggers;
            }

            /// <summary>
            /// Any edit rewrites all the triggers, which are sent to the logger together.
            /// </summary>
            private void Triggers_Edited(object sender, EventArgs e)
            {
                if (m_objTriggers == null)
                {
                    return;
                }
                // The write runs through the page's Edited, so it is skipped while the page shows
                // values, and its exceptions are logged rather than thrown.
                m_objPage.Edited(delegate
                {
                    m_objTriggers.HighEnabled = m_cbHigh.Checked;
                    m_objTriggers.HighThreshold = (float)m_nudHigh.Value;
                    m_objTriggers.SendAlarmHigh = m_cbAlarmHigh.Checked;
                    m_objTriggers.SendAlarmClearHigh = m_cbAlarmClearHigh.Checked;
                    m_objTriggers.LowEnabled = m_cbLow.Checked;
                    m_objTriggers.LowThreshold = (float)m_nudLow.Value;
                    m_objTriggers.SendAlarmLow = m_cbAlarmLow.Checked;
                    m_objTriggers.SendAlarmClearLow = m_cbAlarmClearLow.Checked;
                    m_objTriggers.Deadband = (float)m_nudDeadband.Value;
                    m_objTriggers.Debounce = (short)m_nudDebounce.Value;
                    // IsDirty is set inside the write, so it is set only when Edited actually runs
                    // it.
                    m_objTriggers.IsDirty = true;
                });
            }
        }
    }
}
