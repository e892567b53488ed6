/*
 * Loads the settings object passed to the constructor into the dialog's controls and redraws a
 * sample file name each time a naming control changes. The sample comes from the static
 * CreateFileName, which builds a name from bit flags, a separator, a date format and an extension.
 * The caller can use it too, since it is public. When the dialog closes with OK, btnClose_Click
 * copies the control values back into the same settings field. A space in the separator is shown
 * as a localized word from the language resources, so the code converts it both ways.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.PlugIn;

namespace Valmebex.WINSFormat
{
    /// <summary>
    ///    Dialog to allow user to configure custom WINS format settings
    /// </summary>
    public partial class AdvancedSetupForm : Form
    {
        #region Member variables
        /// <summary>
        /// Settings object that the constructor reads and btnClose_Click writes on OK;
        /// timepicker_ValueChanged can also write its trigger time.
        /// </summary>
        private CustomWINSSettings m_objCustomWINSSettings;

        /// <summary>
        ///    Language resource
        /// </summary>
        private static ResourceManager resourceManager = 
            new ResourceManager("Valmebex.WINSFormat.Language", 
                Assembly.GetExecutingAssembly());
        #endregion

        #region Constructors
        /// <summary>
        ///    Initializes a new instance of <see cref="AdvancedSetupForm"/>    
        /// </summary>
        public AdvancedSetupForm(IPlugInFileFormat objPlugInFileFormat,
            ref CustomWINSSettings objCustomWINSSettings,bool a_bAutoExport)
        {
            // Stored before InitializeComponent, so any handler that runs while the controls are
            // being built already has a settings object to use.
            m_objCustomWINSSettings = objCustomWINSSettings;

            // Must run before any control is touched below, because the control fields are null
            // until it creates them.
            InitializeComponent();

            // Replaces the extension list from the designer with the plug-in's own FileExtensions.
            cboExtension.Items.Clear();

            //add possible extensions
            foreach (string strExtension in objPlugInFileFormat.FileExtensions)
            {
                cboExtension.Items.Add(strExtension);
            }

            //set default configurations
            cboExtension.Text = m_objCustomWINSSettings.DefaultExtension;
            // NumericUpDown throws ArgumentOutOfRangeException if the stored length is outside the
            // designer range of 2 to 10.
            spnNumCharacters.Value = m_objCustomWINSSettings.SiteIDLength;

            // A stored separator of " " is shown as the localized space word, so it can match one
            // of the fixed list entries.
            string strSeparator = 
                m_objCustomWINSSettings.FileNameSeparator.Replace(" ",
                    resourceManager.GetString("sr[Space]"));

            // FindStringExact returns -1 when nothing matches, which leaves no item selected.
            cbpSeparator.SelectedIndex = cbpSeparator.FindStringExact(strSeparator);

            // A custom separator that isn't in the list is still shown as typed text; an empty
            // separator leaves the box blank.
            if ((cbpSeparator.SelectedIndex == -1) && (strSeparator.Length > 0))
            {   
                cbpSeparator.Text = strSeparator;
            }

            // cboDate is a DropDownList, so a stored format not found in its items leaves the
            // selection at -1 and the text empty.
            cboDate.SelectedIndex = cboDate.FindStringExact(
                m_objCustomWINSSettings.DateFormat);

            // NoDataValue is free text, so any stored value is shown even if it isn't one of the
            // listed items.
            cboNoData.Text = m_objCustomWINSSettings.NoDataValue;

            //set defaults for checkboxes
            chkSiteName.Checked = 
                (m_objCustomWINSSettings.FormatFlags &
                 CustomWINSSettings.FileFormatFlags.SiteName) == 
                 CustomWINSSettings.FileFormatFlags.SiteName;
            // Each check box mirrors one bit of FormatFlags. Setting Checked raises CheckedChanged
            // only when the value changes, which refreshes the sample name; for chkSiteID it also
            // enables or disables its length controls.
            chkSiteID.Checked =
                (m_objCustomWINSSettings.FormatFlags &
                 CustomWINSSettings.FileFormatFlags.SiteID) ==
                 CustomWINSSettings.FileFormatFlags.SiteID;
            chkChannel.Checked =
                (m_objCustomWINSSettings.FormatFlags &
                 CustomWINSSettings.FileFormatFlags.Channel) == 
                 CustomWINSSettings.FileFormatFlags.Channel;
            chkDate.Checked =
                (m_objCustomWINSSettings.FormatFlags &
                 CustomWINSSettings.FileFormatFlags.Date) ==
                 CustomWINSSettings.FileFormatFlags.Date;

            // Days can be edited only when the caller passes a_bAutoExport; otherwise the spinner
            // keeps its designer value of 14 and btnClose_Click doesn't save it.
            spnNoOfDays.Enabled = lblNoOfDays.Enabled = a_bAutoExport;
            if (spnNoOfDays.Enabled)
            {
                // Throws if NumberOfDays is outside the spinner's range of 0 to 365.
                spnNoOfDays.Value = (decimal) m_objCustomWINSSettings.NumberOfDays;
            }
            chkAlterChannel.Checked = m_objCustomWINSSettings.AlterChannel;

            // Checking a radio button raises its CheckedChanged handler, which sets
            // timepicker.Enabled; btnClose_Click later saves ExportAtTime from that Enabled state.
            if (m_objCustomWINSSettings.ExportAtTime == true)
            {
                ExportAtSpecificTime.Checked = true;
            }
            else
            {
                ExportOnNewData.Checked = true;
            }

            // And this line for our time constraint setting
            if (m_objCustomWINSSettings.ExportTriggerTime != null)
            {
                // The stored value is written by TimeOfDay.ToString(), for example "14:30:00".
                // Parsing it gives today's date at that time, and text that can't be parsed throws
                // FormatException.
                timepicker.Value = DateTime.Parse(m_objCustomWINSSettings.ExportTriggerTime);
            }
        }
        #endregion

        #region Event handlers
        /// <summary>
        ///    Store settings in <see cref="m_objCustomWINSSettings"/>
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Both buttons use this handler. A WinForms button with a DialogResult sets the form's
            // DialogResult before raising Click, so only the OK button reaches this branch.
            if (DialogResult == DialogResult.OK)
            {
                // A null SelectedItem, meaning no date format chosen, keeps the earlier format.
                m_objCustomWINSSettings.DateFormat = (cboDate.SelectedItem as
                    string) ?? m_objCustomWINSSettings.DateFormat;
                m_objCustomWINSSettings.DefaultExtension = cboExtension.Text;

                // Flags are rebuilt from zero, so a box that was unchecked clears its bit instead
                // of leaving an old bit set.
                m_objCustomWINSSettings.FormatFlags = 0;
                if (chkSiteName.Checked)
                {
                    m_objCustomWINSSettings.FormatFlags |= 
                        CustomWINSSettings.FileFormatFlags.SiteName;
                }
                if (chkSiteID.Checked)
                {
                    m_objCustomWINSSettings.FormatFlags |=
                        CustomWINSSettings.FileFormatFlags.SiteID;
                }
                if (chkChannel.Checked)
                {
                    m_objCustomWINSSettings.FormatFlags |=
                        CustomWINSSettings.FileFormatFlags.Channel;
                }
                if (chkDate.Checked)
                {
                    m_objCustomWINSSettings.FormatFlags |=
                        CustomWINSSettings.FileFormatFlags.Date;
                }

                //word around for space character that cannot be typed as
                //combobox is dropdownlist.
                m_objCustomWINSSettings.FileNameSeparator =
                    cbpSeparator.Text.Replace(
                        resourceManager.GetString("sr[Space]"), " ");
                // Saved as raw text, whether it was picked from the list or typed.
                m_objCustomWINSSettings.NoDataValue = cboNoData.Text;
                if (spnNoOfDays.Enabled)
                {
                    m_objCustomWINSSettings.NumberOfDays = (int)spnNoOfDays.Value;
                }
                m_objCustomWINSSettings.SiteIDLength = (int)spnNumCharacters.Value;
                // ExportAtTime, set next, is read from timepicker.Enabled, which the two radio
                // handlers keep in step with the selected option.
                m_objCustomWINSSettings.AlterChannel = chkAlterChannel.Checked;
                // Now mapping in the additions we have made to our settings
                m_objCustomWINSSettings.ExportAtTime = timepicker.Enabled;
                // Saved in the same time-of-day text form that the constructor parses back with
                // DateTime.Parse.
                m_objCustomWINSSettings.ExportTriggerTime = timepicker.Value.TimeOfDay.ToString();
            }

            // Runs for both buttons, so Cancel closes without writing anything.
            this.Close();
        }

        /// <summary>
        ///    Filter for invalid keystroke, handles KeyPress event of extension
        ///    and separator combobox.
        /// </summary>
        private void ValidateFileNameKeyPress(object sender, KeyPressEventArgs e)
        {
            // These are the characters that Windows file names can't contain.
            char []chInvalidKeyStrike = {'\\', '/', ':', '*', '?', '"', '<', 
                '>', '|'};

            bool bValid = true;
            
            foreach (char chInvalidKey in chInvalidKeyStrike)
            {
                if (chInvalidKey == e.KeyChar)
                {
                    bValid = false;
                    break;
                }
            }

            // Setting Handled to true drops the keystroke, so none of these characters can be
            // typed into the extension or separator box.
            e.Handled = !bValid;
        }

        /// <summary>
        ///    On siteID checked changed, enable / disable siteID controls
        /// </summary>
        private void chkSiteID_CheckedChanged(object sender, EventArgs e)
        {
            // Number of characters matters only when the site ID is part of the name, so its
            // controls follow the check box.
            lblNoOfCharacters.Enabled = chkSiteID.Checked;
            spnNumCharacters.Enabled = chkSiteID.Checked;

            UpdateExampleFilename(sender, e);
        }
        #endregion

        #region Functions
        /// <summary>
        ///    Create filename, shared amoung PlugIn and UI
        /// </summary>
        /// <returns>Filename with extension.</returns>
        public static string CreateFileName(DateTime FinishTime, 
            LoggingFunction objLoggingFunction, 
            CustomWINSSettings.FileFormatFlags FormatFlags, string strSiteID, string strSeparator, 
            string strDateFormat, string strExtension, bool alterchannel)
        {
            // Appends each enabled part in a fixed order: site name, site ID, channel, date. A
            // separator goes only before a part that follows another one. For example, SiteName
            // and SiteID with "_", site "Alpha", ID "ID12" and ".txt" give "Alpha_ID12.txt". With
            // no flags set, the result is just the extension.
            StringBuilder stb;

            stb = new StringBuilder();

            if ((FormatFlags & CustomWINSSettings.FileFormatFlags.SiteName) ==
                CustomWINSSettings.FileFormatFlags.SiteName)
            {
                stb.Append(string.Format("{0}{1}", (stb.Length > 0) ? strSeparator : "",
                    objLoggingFunction.SiteName));
            }

            if ((FormatFlags & CustomWINSSettings.FileFormatFlags.SiteID) ==
                CustomWINSSettings.FileFormatFlags.SiteID)
            {
                stb.Append(string.Format("{0}{1}", (stb.Length > 0) ? strSeparator : "",
                    strSiteID));
            }

            if ((FormatFlags & CustomWINSSettings.FileFormatFlags.Channel) ==
                CustomWINSSettings.FileFormatFlags.Channel)
            {
                string channelname = objLoggingFunction.FullDescription;
                // With alterchannel, "D1a" becomes "1" and "D1b" becomes "2", so "D1a Level"
                // becomes "1 Level".
                if (alterchannel)
                {
                    // change friendly channel names to numbered channel names
                    channelname = channelname.Replace("D1a", "1");
                    channelname = channelname.Replace("D1b", "2");
                }
                stb.Append(string.Format("{0}{1}", (stb.Length > 0) ? strSeparator : "",
                    channelname));
            }

            if ((FormatFlags & CustomWINSSettings.FileFormatFlags.Date) ==
                CustomWINSSettings.FileFormatFlags.Date)
            {
                // strDateFormat holds a display label that is compared with the localized resource
                // labels. If it matches none of them, the label text itself is appended.
                string strFormattedDate = strDateFormat;

                if (strFormattedDate.Equals(resourceManager.GetString(
                    "srDDMMYY")))
                {
                    strFormattedDate = FinishTime.ToString("ddMMyy");
                }
                else if (strFormattedDate.Equals(resourceManager.GetString(
                    "srMMDDYY")))
                {
                    strFormattedDate = FinishTime.ToString("MMddyy");
                    
                }
                else if (strFormattedDate.Equals(resourceManager.GetString(
                    "srYYMMDD")))
                {
                    strFormattedDate = FinishTime.ToString("yyMMdd");
                }

                stb.Append(string.Format("{0}{1}", (stb.Length > 0) ? strSeparator : "",
                    strFormattedDate));
            }

            // Appended with no separator, so the caller must supply the leading dot;
            // UpdateExampleFilename adds one if it is missing.
            stb.Append(strExtension);

            return stb.ToString();
        }

        /// <summary>
        ///    Update example filename to user following the changes done
        /// </summary>        
        private void UpdateExampleFilename(object sender, EventArgs e)
        {
            //Space is not available for dropdownlist, typing hack is applied
            //this is the work around
            string strSeparator = cbpSeparator.Text.ToUpper().Replace(
                resourceManager.GetString("sr[Space]").ToUpper()," ");

            // Builds the flags from the check boxes in the same way as btnClose_Click, but only
            // for the preview; the settings are not changed here.
            CustomWINSSettings.FileFormatFlags FormatFlags = 0;

            if (chkSiteName.Checked)
            {
                FormatFlags |= CustomWINSSettings.FileFormatFlags.SiteName;
            }
            if (chkSiteID.Checked)
            {
                FormatFlags |= CustomWINSSettings.FileFormatFlags.SiteID;
            }
            if (chkChannel.Checked)
            {
                FormatFlags |= CustomWINSSettings.FileFormatFlags.Channel;
            }
            if (chkDate.Checked)
            {
                FormatFlags |= CustomWINSSettings.FileFormatFlags.Date;
            }

            // A throwaway logging function with a localized sample site name, used only to feed
            // CreateFileName.
            LoggingFunction objLoggingFunction = new LoggingFunction();

            string strSiteName = resourceManager.GetString(
                "srSiteName");

            objLoggingFunction.SiteName = strSiteName;
            objLoggingFunction.Name = "D1a";
            
            // Pads "ID" with X up to the chosen length, so a length of 5 gives "IDXXX", while a
            // length of 2 leaves "ID".
            string strSiteID = "ID";

            while (strSiteID.Length < spnNumCharacters.Value)
            {
                strSiteID += "X";
            }

            // The caret position is saved only while the user is typing in the extension box, so
            // that rewriting Text below doesn't move it to an unexpected place.
            int intSelectionStart = -1;
            
            if (cboExtension.Focused)
            {
                intSelectionStart = cboExtension.SelectionStart;
            }

            bool bFirstRemove = true;

            // Cuts extra leading dots down to one. For "..csv" with the caret at 3 the text
            // becomes ".csv" and the caret becomes 2; the caret moves back by only one even if
            // several dots are removed.
            while (cboExtension.Text.StartsWith(".."))
            {
                cboExtension.Text = cboExtension.Text.Remove(0, 1);

                if (bFirstRemove)
                {
                    intSelectionStart--;
                    bFirstRemove = false;
                }                    
            }

            // Setting Text here raises TextChanged, which calls this method again. The nested call
            // finds the text already starting with a dot, so it doesn't repeat the change.
            if (!cboExtension.Text.StartsWith("."))
            {
                cboExtension.Text = "." + cboExtension.Text;
            }

            // A value of -1 means the box had no focus, so the caret is left alone.
            if (intSelectionStart >= 0)
            {
                cboExtension.SelectionStart = intSelectionStart;
            }

            // Uses the current time, so the date part of the preview shows today in the selected
            // format.
            lblFilename.Text = CreateFileName(System.DateTime.Now, 
                                              objLoggingFunction,
                                              FormatFlags, 
                                              strSiteID, 
                                              strSeparator,
                                              cboDate.Text, 
                                              cboExtension.Text, 
                                              chkAlterChannel.Checked);
        }
        #endregion

        /// <summary>
        /// Runs both when this button becomes checked and when it becomes unchecked, because it
        /// doesn't read Checked.
        /// </summary>
        private void CreateOnNewData_CheckedChanged(object sender, EventArgs e)
        {
            timepicker.Enabled = false;
        }

        /// <summary>
        /// Like the handler above, this ignores whether the button was checked or unchecked and
        /// always enables the picker.
        /// </summary>
        private void ExportAtSpecificTime_CheckedChanged(object sender, EventArgs e)
        {
            timepicker.Enabled = true;
        }

        private void timepicker_ValueChanged(object sender, EventArgs e)
        {
            // The form's DialogResult is normally None while the dialog is open, so this write
            // happens only once OK has been set.
            if (DialogResult == DialogResult.OK)
            {
                m_objCustomWINSSettings.ExportTriggerTime = timepicker.Value.TimeOfDay.ToString();
            }
        }
    }
}
