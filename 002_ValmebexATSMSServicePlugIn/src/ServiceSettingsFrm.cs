using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valmebex.ATSMSServicePlugIn
{
    /// <summary>
    /// The settings of the SMS service plug-in: the server and port of the SMS service, and, while connected, the
    /// serial port of the service's modem, chosen from the service machine's ports.
    /// </summary>
    public class ServiceSettingsFrm : Form
    {
        private TextBox m_txtServer = new TextBox();
        private TextBox m_txtPort = new TextBox();
        private ComboBox m_cmbModemPort = new ComboBox();

        public ServiceSettingsFrm(bool connected, string server, string port, string modemPort, string[] portNames)
        {
            Text = DalleRex.PlugIn.Language.srSettings;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 150);

            m_txtServer.Text = server;
            m_txtPort.Text = port;
            m_cmbModemPort.DropDownStyle = ComboBoxStyle.DropDownList;
            if (portNames != null)
            {
                m_cmbModemPort.Items.AddRange(portNames);
            }
            if (!string.IsNullOrEmpty(modemPort) && !m_cmbModemPort.Items.Contains(modemPort))
            {
                m_cmbModemPort.Items.Add(modemPort);
            }
            m_cmbModemPort.SelectedItem = modemPort;
            // The modem port belongs to the service, so it can be changed only while connected.
            m_cmbModemPort.Enabled = connected;

            AddRow(0, Language.srServer, m_txtServer);
            AddRow(1, Language.srPort, m_txtPort);
            AddRow(2, Language.srModemPort, m_cmbModemPort);

            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.DialogResult = DialogResult.OK;
            btnOK.Location = new Point(150, 115);
            Button btnCancel = new Button();
            btnCancel.Text = Language.srCancel;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(235, 115);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private void AddRow(int row, string label, Control control)
        {
            Label lbl = new Label();
            lbl.Text = label;
            lbl.Location = new Point(10, 15 + row * 30);
            lbl.Size = new Size(100, 20);
            control.Location = new Point(115, 12 + row * 30);
            control.Size = new Size(195, 20);
            Controls.Add(lbl);
            Controls.Add(control);
        }

        /// <summary>
        /// The name or address of the SMS service's machine.
        /// </summary>
        public string Server
        {
            get { return m_txtServer.Text.Trim(); }
        }

        /// <summary>
        /// The TCP port of the SMS service.
        /// </summary>
        public string Port
        {
            get { return m_txtPort.Text.Trim(); }
        }

        /// <summary>
        /// The serial port of the service's modem.
        /// </summary>
        public string ModemPort
        {
            get { return m_cmbModemPort.SelectedItem as string ?? ""; }
        }
    }
}
