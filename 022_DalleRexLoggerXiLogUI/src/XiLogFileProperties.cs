/*
 * A settings page that lays out one row per setting, each a label and an input control placed by
 * hand, top to bottom. Assigning Settings loads the settings file and copies each value into its
 * control, clamping numbers into the spinner ranges. SaveCfg copies the controls back and saves.
 * It writes into the object given to Settings, so it must follow that assignment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;

namespace DalleRex.Logger.XiLog.UI
{
    /// <summary>
    /// The XiLog page of the program's settings: the serial port of the cable and its timing, where PSS files are
    /// imported from, and where SMS data (WINS files) and alarms are exported to.
    /// </summary>
    public class XiLogFileProperties : UserControl
    {
        private XiLogSettings m_objSettings;
        /// <summary>
        /// Port spinner accepts 1 to 255, which stays within the byte SaveCfg casts it to.
        /// </summary>
        private NumericUpDown m_nudPort = NewNumber(1, 255);
        private NumericUpDown m_nudTimeout = NewNumber(1, 600);
        private NumericUpDown m_nudSendDelay = NewNumber(0, 10000);
        private NumericUpDown m_nudReceiveDelay = NewNumber(0, 10000);
        private TextBox m_tbImportPSSDir = new TextBox();
        private CheckBox m_cbWINSExport = new CheckBox();
        private TextBox m_tbWINSExportPath = new TextBox();
        private CheckBox m_cbExportAlarms = new CheckBox();
        private TextBox m_tbAlarmsExportLocation = new TextBox();
        /// <summary>
        /// Y coordinate of the next row; AddRow advances it by 26 after each row.
        /// </summary>
        private int m_intNextRow = 8;

        public XiLogFileProperties()
        {
            Text = XiLogRes.GetResourceString("srXiLogLogger");
            Size = new Size(460, 300);
            AddRow("srSerialPort", m_nudPort);
            AddRow("srTimeoutSeconds", m_nudTimeout);
            AddRow("srSendDelay", m_nudSendDelay);
            AddRow("srReceiveDelay", m_nudReceiveDelay);
            AddRow("srImportPSSFolder", m_tbImportPSSDir);
            m_cbWINSExport.Text = XiLogRes.GetResourceString("srWINSExport");
            // An empty label ID adds no label, since the check box shows its own text.
            AddRow("", m_cbWINSExport);
            AddRow("srWINSExportFolder", m_tbWINSExportPath);
            m_cbExportAlarms.Text = XiLogRes.GetResourceString("srExportAlarms");
            AddRow("", m_cbExportAlarms);
            AddRow("srAlarmsExportFolder", m_tbAlarmsExportLocation);
        }

        private static NumericUpDown NewNumber(int a_intMin, int a_intMax)
        {
            NumericUpDown nud = new NumericUpDown();
            nud.Minimum = a_intMin;
            nud.Maximum = a_intMax;
            nud.Width = 80;
            return nud;
        }

        private void AddRow(string a_strLabelID, Control a_objControl)
        {
            if (a_strLabelID.Length > 0)
            {
                Label lbl = new Label();
                lbl.Text = XiLogRes.GetResourceString(a_strLabelID);
                // Placed 3 pixels below the control's top to line the text up with it, and 172
                // wide so it ends where the control starts at x 180.
                lbl.SetBounds(8, m_intNextRow + 3, 172, 18);
                Controls.Add(lbl);
            }
            a_objControl.Location = new Point(180, m_intNextRow);
            // Text boxes and check boxes are widened to 260, reaching x 440 on the 460-wide page;
            // spinners keep the width of 80 from NewNumber.
            if (a_objControl is TextBox || a_objControl is CheckBox)
            {
                a_objControl.Width = 260;
            }
            Controls.Add(a_objControl);
            // The nine rows start at y 8, 34, 60 and so on, so the last starts at y 216.
            m_intNextRow += 26;
        }

        /// <summary>
        /// The settings the page shows and edits.
        /// </summary>
        public XiLogSettings Settings
        {
            get { return m_objSettings; }
            set
            {
                m_objSettings = value;
                // Loads before reading, so the controls show the values from the settings file.
                m_objSettings.Load();
                // NumericUpDown.Value throws outside Minimum..Maximum, so stored values are
                // brought into range first; for the port only the lower bound is applied, so 0
                // shows as 1.
                m_nudPort.Value = Math.Max(m_nudPort.Minimum, m_objSettings.Port);
                // E.g. a stored timeout of 0 shows as 1 and 900 shows as 600.
                m_nudTimeout.Value = Math.Min(m_nudTimeout.Maximum, Math.Max(m_nudTimeout.Minimum, m_objSettings.Timeout));
                // Negative delays show as 0, and those over 10000 as 10000.
                m_nudSendDelay.Value = Math.Min(m_nudSendDelay.Maximum, Math.Max(0, m_objSettings.SendDelay));
                m_nudReceiveDelay.Value = Math.Min(m_nudReceiveDelay.Maximum, Math.Max(0, m_objSettings.ReceiveDelay));
                m_tbImportPSSDir.Text = m_objSettings.ImportPSSDir;
                m_cbWINSExport.Checked = m_objSettings.WINSExportEnabled;
                m_tbWINSExportPath.Text = m_objSettings.WINSExportPath;
                m_cbExportAlarms.Checked = m_objSettings.ExportAlarms;
                m_tbAlarmsExportLocation.Text = m_objSettings.AlarmsExportLocation;
            }
        }

        /// <summary>
        /// Takes the page's values into the settings and saves them in the settings file.
        /// </summary>
        public void SaveCfg()
        {
            // Spinner values are decimals; the casts are exact because the spinners have no
            // decimal places.
            m_objSettings.Port = (byte)m_nudPort.Value;
            m_objSettings.Timeout = (int)m_nudTimeout.Value;
            m_objSettings.SendDelay = (int)m_nudSendDelay.Value;
            m_objSettings.ReceiveDelay = (int)m_nudReceiveDelay.Value;
            m_objSettings.ImportPSSDir = m_tbImportPSSDir.Text;
            m_objSettings.WINSExportEnabled = m_cbWINSExport.Checked;
            m_objSettings.WINSExportPath = m_tbWINSExportPath.Text;
            m_objSettings.ExportAlarms = m_cbExportAlarms.Checked;
            m_objSettings.AlarmsExportLocation = m_tbAlarmsExportLocation.Text;
            // Written to the settings file only after every field has been taken from the page.
            m_objSettings.Save();
        }
    }
}
