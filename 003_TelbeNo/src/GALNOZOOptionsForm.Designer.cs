namespace TelbeNo
{
    partial class GALNOZOOptionsForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.label_FlowUnits = new System.Windows.Forms.Label();
            this.label_PressureUnits = new System.Windows.Forms.Label();
            this.label_DaysToExport = new System.Windows.Forms.Label();
            this.numeric_DaysCount = new System.Windows.Forms.NumericUpDown();
            this.comboBox_PressureUnits = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBox_FlowUnits = new System.Windows.Forms.ComboBox();
            this.checkBox_IsTimestamped = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numeric_DaysCount)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button_OK
            // 
            this.button_OK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button_OK.Location = new System.Drawing.Point(99, 133);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 0;
            this.button_OK.Text = "OK";
            this.button_OK.UseVisualStyleBackColor = true;
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(180, 133);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 1;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            // 
            // label_FlowUnits
            // 
            this.label_FlowUnits.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label_FlowUnits.AutoSize = true;
            this.label_FlowUnits.Location = new System.Drawing.Point(92, 7);
            this.label_FlowUnits.Name = "label_FlowUnits";
            this.label_FlowUnits.Size = new System.Drawing.Size(56, 13);
            this.label_FlowUnits.TabIndex = 2;
            this.label_FlowUnits.Text = "Flow Units";
            // 
            // label_PressureUnits
            // 
            this.label_PressureUnits.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label_PressureUnits.AutoSize = true;
            this.label_PressureUnits.Location = new System.Drawing.Point(73, 34);
            this.label_PressureUnits.Name = "label_PressureUnits";
            this.label_PressureUnits.Size = new System.Drawing.Size(75, 13);
            this.label_PressureUnits.TabIndex = 3;
            this.label_PressureUnits.Text = "Pressure Units";
            // 
            // label_DaysToExport
            // 
            this.label_DaysToExport.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label_DaysToExport.AutoSize = true;
            this.label_DaysToExport.Location = new System.Drawing.Point(72, 60);
            this.label_DaysToExport.Name = "label_DaysToExport";
            this.label_DaysToExport.Size = new System.Drawing.Size(76, 13);
            this.label_DaysToExport.TabIndex = 5;
            this.label_DaysToExport.Text = "Days to Export";
            // 
            // numeric_DaysCount
            // 
            this.numeric_DaysCount.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.numeric_DaysCount.Location = new System.Drawing.Point(154, 57);
            this.numeric_DaysCount.Maximum = new decimal(new int[] {
            60,
            0,
            0,
            0});
            this.numeric_DaysCount.Name = "numeric_DaysCount";
            this.numeric_DaysCount.Size = new System.Drawing.Size(79, 20);
            this.numeric_DaysCount.TabIndex = 6;
            // 
            // comboBox_PressureUnits
            // 
            this.comboBox_PressureUnits.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_PressureUnits.DisplayMember = "Description";
            this.comboBox_PressureUnits.FormattingEnabled = true;
            this.comboBox_PressureUnits.Location = new System.Drawing.Point(154, 30);
            this.comboBox_PressureUnits.Name = "comboBox_PressureUnits";
            this.comboBox_PressureUnits.Size = new System.Drawing.Size(174, 21);
            this.comboBox_PressureUnits.TabIndex = 7;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.label_FlowUnits, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label_PressureUnits, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.numeric_DaysCount, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_PressureUnits, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.label_DaysToExport, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.comboBox_FlowUnits, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.checkBox_IsTimestamped, 1, 3);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 12);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 4;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(331, 115);
            this.tableLayoutPanel1.TabIndex = 8;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 91);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(145, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Include timestamp in filename";
            // 
            // comboBox_FlowUnits
            // 
            this.comboBox_FlowUnits.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBox_FlowUnits.FormattingEnabled = true;
            this.comboBox_FlowUnits.Location = new System.Drawing.Point(154, 3);
            this.comboBox_FlowUnits.Name = "comboBox_FlowUnits";
            this.comboBox_FlowUnits.Size = new System.Drawing.Size(174, 21);
            this.comboBox_FlowUnits.TabIndex = 4;
            // 
            // checkBox_IsTimestamped
            // 
            this.checkBox_IsTimestamped.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.checkBox_IsTimestamped.Location = new System.Drawing.Point(154, 89);
            this.checkBox_IsTimestamped.Name = "checkBox_IsTimestamped";
            this.checkBox_IsTimestamped.Size = new System.Drawing.Size(80, 17);
            this.checkBox_IsTimestamped.TabIndex = 0;
            this.checkBox_IsTimestamped.UseVisualStyleBackColor = true;
            // 
            // GALNOZOOptionsForm
            // 
            this.AcceptButton = this.button_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(355, 168);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_OK);
            this.Name = "GALNOZOOptionsForm";
            this.ShowIcon = false;
            this.Text = "Advanced Options";
            ((System.ComponentModel.ISupportInitialize)(this.numeric_DaysCount)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button button_OK;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.Label label_FlowUnits;
        private System.Windows.Forms.Label label_PressureUnits;
        private System.Windows.Forms.Label label_DaysToExport;
        private System.Windows.Forms.NumericUpDown numeric_DaysCount;
        private System.Windows.Forms.ComboBox comboBox_PressureUnits;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.ComboBox comboBox_FlowUnits;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkBox_IsTimestamped;
    }
}
