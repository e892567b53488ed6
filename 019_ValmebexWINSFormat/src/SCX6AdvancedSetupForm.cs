/*
 * Dialog that lets the user pick flow or volume units for flow channels in SCX6 exports. It fills
 * the list with the two unit descriptions and preselects the current setting. OK parses the chosen
 * text back into the settings object it was given, which the caller also holds, while Cancel
 * closes without changing it.
 */
using System;
using System.Windows.Forms;


namespace Valmebex.WINSFormat
{
    public partial class SCX6AdvancedSetupForm : Form
    {
        private SCX6Settings m_SCX6Settings;

        public SCX6AdvancedSetupForm(DalleRex.PlugIn.IPlugInFileFormat objPlugInFileFormat, ref SCX6Settings objSCX6Settings)
        {
            m_SCX6Settings = objSCX6Settings;
            InitializeComponent();

            cboFlowUnits.Items.Clear();
            cboFlowUnits.Items.Add(DalleRex.CommonData.DataUnitsType.GetDescription(DalleRex.CommonData.DataUnitsEnum.duFlow));
            cboFlowUnits.Items.Add(DalleRex.CommonData.DataUnitsType.GetDescription(DalleRex.CommonData.DataUnitsEnum.duVolume));
            cboFlowUnits.SelectedItem = DalleRex.CommonData.DataUnitsType.GetDescription(objSCX6Settings.FlowUnits);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            m_SCX6Settings.FlowUnits = DalleRex.CommonData.DataUnitsType.Parse(cboFlowUnits.SelectedItem.ToString());
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
