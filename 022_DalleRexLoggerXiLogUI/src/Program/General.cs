/*
 * Edits the site's name, phone and host numbers, notes and commissioning flag in the shared
 * properties, and shows the logger type, serial number and versions read-only. ShowValues fills
 * every control whenever the page becomes visible. The five editable controls write their own
 * values back through Edited, which ignores the changes ShowValues raises.
 */
using System;
using System.Windows.Forms;

using Valmebex.Logger.XiLog.HW;

using DalleRex.Logger.XiLog.UI.Custom;

namespace DalleRex.Logger.XiLog.UI.Program
{
    /// <summary>
    /// The site's name, notes and phone numbers, commissioning mode, and what the logger says it is.
    /// </summary>
    public class General : ProgramPage
    {
        private TextBox m_tbName;
        private PhoneNumberCtrl m_tbPhoneNumber;
        private PhoneNumberCtrl m_tbHostNumber;
        private TextBox m_tbNotes;
        private CheckBox m_cbCommissioning;
        private TextBox m_tbLoggerType;
        private TextBox m_tbSerialNumber;
        private TextBox m_tbVersions;

        public General()
            : base("srGeneral")
        {
            m_tbName = AddRow("srName", NewTextBox(false));
            m_tbPhoneNumber = AddRow("srPhoneNumber", new PhoneNumberCtrl());
            m_tbHostNumber = AddRow("srHostNumber", new PhoneNumberCtrl());
            // The notes box is made multiline and 60 pixels high before AddRow. AddRow then
            // advances the next row by 66 pixels, the larger of 26 and 60 plus 6, instead of 26.
            m_tbNotes = NewTextBox(false);
            m_tbNotes.Multiline = true;
            m_tbNotes.Height = 60;
            AddRow("srNotes", m_tbNotes);
            m_cbCommissioning = AddRow("srCommisioning", NewCheckBox("srOn"));
            // The last three boxes are read-only and have no change handlers, so their values are
            // never written back.
            m_tbLoggerType = AddRow("srLoggerType", NewTextBox(true));
            m_tbSerialNumber = AddRow("srSerialNumber", NewTextBox(true));
            m_tbVersions = AddRow("srVersions", NewTextBox(true));

            m_tbName.TextChanged += delegate { Edited(delegate { Properties.Name = m_tbName.Text; }); };
            m_tbPhoneNumber.TextChanged += delegate { Edited(delegate { Properties.PhoneNumber = m_tbPhoneNumber.Text; }); };
            // The host number box edits only HostNumber1.
            m_tbHostNumber.TextChanged += delegate { Edited(delegate { Properties.HostNumber1 = m_tbHostNumber.Text; }); };
            m_tbNotes.TextChanged += delegate { Edited(delegate { Properties.Notes = m_tbNotes.Text; }); };
            m_cbCommissioning.CheckedChanged += delegate { Edited(delegate { Properties.Commissioning = m_cbCommissioning.Checked; }); };
        }

        protected override void ShowValues()
        {
            m_tbName.Text = Properties.Name;
            m_tbPhoneNumber.Text = Properties.PhoneNumber;
            m_tbHostNumber.Text = Properties.HostNumber1;
            m_tbNotes.Text = Properties.Notes;
            m_cbCommissioning.Checked = Properties.Commissioning;
            m_tbLoggerType.Text = Properties.LoggerTypeName;
            m_tbSerialNumber.Text = Properties.SerialNumber;
            // Joins the two resource labels with their values as software label and version, a
            // comma, then hardware label and version.
            m_tbVersions.Text = string.Format("{0} {1}, {2} {3}", XiLogRes.GetResourceString("srSWVer"), Properties.SoftwareVersionText, 
                XiLogRes.GetResourceString("srHWVer"), Properties.HardwareVersion);
        }
    }
}
