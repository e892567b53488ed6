/*
 * A dialog that edits a GALNOZOFormatPluginSettings object in place. The constructor fills both
 * unit lists with convertible units, stores the settings and copies their values into the
 * controls. OK writes the control values back into that same object, while Cancel returns without
 * changing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DalleRex.CommonData;

namespace TelbeNo
{
    public partial class GALNOZOOptionsForm : Form
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private GALNOZOFormatPluginSettings m_Settings;
        public GALNOZOFormatPluginSettings Settings
        {
            get { return m_Settings; }
            private set
            {
                m_Settings = value;
                if (PropertyChanged != null)
                {
                    // Raised when the constructor assigns Settings; the setter is private, so
                    // nothing outside the form raises it.
                    PropertyChanged(this, new PropertyChangedEventArgs("Settings"));
                }
            }
        }

        public GALNOZOOptionsForm(GALNOZOFormatPluginSettings settings)
        {
            InitializeComponent();
            var flowUnits = DalleRex.CommonData.DataUnitsType.GetConvertableUnits(LoggingFunctionEnum.Flow, DataUnitsEnum.Volume);
            comboBox_FlowUnits.Items.AddRange(flowUnits);
            var pressureUnits = DalleRex.CommonData.DataUnitsType.GetConvertableUnits(LoggingFunctionEnum.Pressure, DataUnitsEnum.Derived_Pressure_1);
            comboBox_PressureUnits.Items.AddRange(pressureUnits);
            // Settings must be assigned before SetControls, which reads it.
            Settings = settings;
            SetControls();
        }

        private void ApplySettings()
        {
            // This changes the caller's own object, since the form keeps a reference rather than a
            // copy.
            Settings.DayCount = Convert.ToInt32(numeric_DaysCount.Value);
            // If no unit is selected, the "as" cast stores null.
            Settings.FlowUnit = comboBox_FlowUnits.SelectedItem as DataUnitsType;
            Settings.PressureUnit = comboBox_PressureUnits.SelectedItem as DataUnitsType;
            Settings.IsFilenameTimestamp = checkBox_IsTimestamped.Checked;
        }

        private void SetControls()
        {
            // DayCount is clamped to the control's range, so 90 shows as 60 and a negative value
            // as the minimum.
            numeric_DaysCount.Value = Convert.ToInt32(Math.Max(numeric_DaysCount.Minimum, Math.Min(numeric_DaysCount.Maximum, Settings.DayCount)));
            comboBox_FlowUnits.SelectedItem = Settings.FlowUnit;
            comboBox_PressureUnits.SelectedItem = Settings.PressureUnit;
            checkBox_IsTimestamped.Checked = Settings.IsFilenameTimestamp;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // Values are applied before the dialog closes with OK.
            ApplySettings();
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
