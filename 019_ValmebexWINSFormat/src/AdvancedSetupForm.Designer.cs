namespace Valmebex.WINSFormat
{
    partial class AdvancedSetupForm
    {
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cboExtension;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkDate;
        private System.Windows.Forms.CheckBox chkChannel;
        private System.Windows.Forms.CheckBox chkSiteName;
        private System.Windows.Forms.CheckBox chkSiteID;
        private System.Windows.Forms.NumericUpDown spnNumCharacters;
        private System.Windows.Forms.Label label4;
        private DalleRex.CommonLib.LabelEx lblFilename;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.ComboBox cbpSeparator;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cboDate;
        private System.Windows.Forms.ComboBox cboNoData;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblNoOfCharacters;
        private System.Windows.Forms.NumericUpDown spnNoOfDays;
        private System.Windows.Forms.Label lblNoOfDays;
        private System.Windows.Forms.CheckBox chkAlterChannel;
        private System.Windows.Forms.DateTimePicker timepicker;
        private System.Windows.Forms.RadioButton ExportAtSpecificTime;
        private System.Windows.Forms.RadioButton ExportOnNewData;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSetupForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.timepicker = new System.Windows.Forms.DateTimePicker();
            this.ExportAtSpecificTime = new System.Windows.Forms.RadioButton();
            this.ExportOnNewData = new System.Windows.Forms.RadioButton();
            this.chkAlterChannel = new System.Windows.Forms.CheckBox();
            this.spnNoOfDays = new System.Windows.Forms.NumericUpDown();
            this.lblNoOfDays = new System.Windows.Forms.Label();
            this.cbpSeparator = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lblFilename = new DalleRex.CommonLib.LabelEx();
            this.cboDate = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cboExtension = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.chkDate = new System.Windows.Forms.CheckBox();
            this.chkChannel = new System.Windows.Forms.CheckBox();
            this.chkSiteName = new System.Windows.Forms.CheckBox();
            this.chkSiteID = new System.Windows.Forms.CheckBox();
            this.lblNoOfCharacters = new System.Windows.Forms.Label();
            this.spnNumCharacters = new System.Windows.Forms.NumericUpDown();
            this.cboNoData = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spnNoOfDays)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spnNumCharacters)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.timepicker);
            this.groupBox1.Controls.Add(this.ExportAtSpecificTime);
            this.groupBox1.Controls.Add(this.ExportOnNewData);
            this.groupBox1.Controls.Add(this.chkAlterChannel);
            this.groupBox1.Controls.Add(this.spnNoOfDays);
            this.groupBox1.Controls.Add(this.lblNoOfDays);
            this.groupBox1.Controls.Add(this.cbpSeparator);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.lblFilename);
            this.groupBox1.Controls.Add(this.cboDate);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.cboExtension);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.chkDate);
            this.groupBox1.Controls.Add(this.chkChannel);
            this.groupBox1.Controls.Add(this.chkSiteName);
            this.groupBox1.Controls.Add(this.chkSiteID);
            this.groupBox1.Controls.Add(this.lblNoOfCharacters);
            this.groupBox1.Controls.Add(this.spnNumCharacters);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // timepicker
            // 
            resources.ApplyResources(this.timepicker, "timepicker");
            this.timepicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.timepicker.Name = "timepicker";
            this.timepicker.ShowUpDown = true;
            this.timepicker.ValueChanged += new System.EventHandler(this.timepicker_ValueChanged);
            // 
            // ExportAtSpecificTime
            // 
            resources.ApplyResources(this.ExportAtSpecificTime, "ExportAtSpecificTime");
            this.ExportAtSpecificTime.Name = "ExportAtSpecificTime";
            this.ExportAtSpecificTime.TabStop = true;
            this.ExportAtSpecificTime.UseVisualStyleBackColor = true;
            this.ExportAtSpecificTime.CheckedChanged += new System.EventHandler(this.ExportAtSpecificTime_CheckedChanged);
            // 
            // ExportOnNewData
            // 
            resources.ApplyResources(this.ExportOnNewData, "ExportOnNewData");
            this.ExportOnNewData.Name = "ExportOnNewData";
            this.ExportOnNewData.TabStop = true;
            this.ExportOnNewData.UseVisualStyleBackColor = true;
            this.ExportOnNewData.CheckedChanged += new System.EventHandler(this.CreateOnNewData_CheckedChanged);
            // 
            // chkAlterChannel
            // 
            resources.ApplyResources(this.chkAlterChannel, "chkAlterChannel");
            this.chkAlterChannel.Name = "chkAlterChannel";
            this.chkAlterChannel.UseVisualStyleBackColor = true;
            this.chkAlterChannel.CheckedChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // spnNoOfDays
            // 
            resources.ApplyResources(this.spnNoOfDays, "spnNoOfDays");
            this.spnNoOfDays.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
            this.spnNoOfDays.Name = "spnNoOfDays";
            this.spnNoOfDays.Value = new decimal(new int[] {
            14,
            0,
            0,
            0});
            // 
            // lblNoOfDays
            // 
            resources.ApplyResources(this.lblNoOfDays, "lblNoOfDays");
            this.lblNoOfDays.Name = "lblNoOfDays";
            // 
            // cbpSeparator
            // 
            resources.ApplyResources(this.cbpSeparator, "cbpSeparator");
            this.cbpSeparator.Items.AddRange(new object[] {
            resources.GetString("cbpSeparator.Items"),
            resources.GetString("cbpSeparator.Items1"),
            resources.GetString("cbpSeparator.Items2"),
            resources.GetString("cbpSeparator.Items3")});
            this.cbpSeparator.Name = "cbpSeparator";
            this.cbpSeparator.Sorted = true;
            this.cbpSeparator.TextChanged += new System.EventHandler(this.UpdateExampleFilename);
            this.cbpSeparator.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateFileNameKeyPress);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // lblFilename
            // 
            resources.ApplyResources(this.lblFilename, "lblFilename");
            this.lblFilename.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.lblFilename.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblFilename.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.lblFilename.Name = "lblFilename";
            // 
            // cboDate
            // 
            this.cboDate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cboDate, "cboDate");
            this.cboDate.Items.AddRange(new object[] {
            resources.GetString("cboDate.Items"),
            resources.GetString("cboDate.Items1"),
            resources.GetString("cboDate.Items2")});
            this.cboDate.Name = "cboDate";
            this.cboDate.Sorted = true;
            this.cboDate.SelectedIndexChanged += new System.EventHandler(this.UpdateExampleFilename);
            this.cboDate.TextChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // cboExtension
            // 
            resources.ApplyResources(this.cboExtension, "cboExtension");
            this.cboExtension.Name = "cboExtension";
            this.cboExtension.Sorted = true;
            this.cboExtension.TextChanged += new System.EventHandler(this.UpdateExampleFilename);
            this.cboExtension.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.ValidateFileNameKeyPress);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // chkDate
            // 
            resources.ApplyResources(this.chkDate, "chkDate");
            this.chkDate.Name = "chkDate";
            this.chkDate.CheckedChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // chkChannel
            // 
            resources.ApplyResources(this.chkChannel, "chkChannel");
            this.chkChannel.Checked = true;
            this.chkChannel.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkChannel.Name = "chkChannel";
            this.chkChannel.CheckedChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // chkSiteName
            // 
            resources.ApplyResources(this.chkSiteName, "chkSiteName");
            this.chkSiteName.Checked = true;
            this.chkSiteName.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSiteName.Name = "chkSiteName";
            this.chkSiteName.CheckedChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // chkSiteID
            // 
            resources.ApplyResources(this.chkSiteID, "chkSiteID");
            this.chkSiteID.Name = "chkSiteID";
            this.chkSiteID.CheckedChanged += new System.EventHandler(this.chkSiteID_CheckedChanged);
            // 
            // lblNoOfCharacters
            // 
            resources.ApplyResources(this.lblNoOfCharacters, "lblNoOfCharacters");
            this.lblNoOfCharacters.Name = "lblNoOfCharacters";
            // 
            // spnNumCharacters
            // 
            resources.ApplyResources(this.spnNumCharacters, "spnNumCharacters");
            this.spnNumCharacters.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.spnNumCharacters.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.spnNumCharacters.Name = "spnNumCharacters";
            this.spnNumCharacters.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.spnNumCharacters.ValueChanged += new System.EventHandler(this.UpdateExampleFilename);
            // 
            // cboNoData
            // 
            resources.ApplyResources(this.cboNoData, "cboNoData");
            this.cboNoData.Items.AddRange(new object[] {
            resources.GetString("cboNoData.Items"),
            resources.GetString("cboNoData.Items1"),
            resources.GetString("cboNoData.Items2")});
            this.cboNoData.Name = "cboNoData";
            this.cboNoData.Sorted = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Name = "btnClose";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // AdvancedSetupForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.cboNoData);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "AdvancedSetupForm";
            this.ShowInTaskbar = false;
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.spnNoOfDays)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spnNumCharacters)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
