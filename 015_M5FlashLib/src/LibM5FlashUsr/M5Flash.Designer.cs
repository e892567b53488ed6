using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using M5FlashLib;
using static M5FlashLib.Board;
using static M5FlashLib.FSMFlash;
using SmoothProgressBar;


namespace LibM5FlashUsr
{
	[global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
	public partial class M5Flash : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox _PB_Download;
		private System.Windows.Forms.PictureBox _PB_Browse;
		private System.Windows.Forms.Button _btnRestartCom;

		[System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try {
				if (disposing && components != null) {
					components.Dispose();
				}
			} finally {
				base.Dispose(disposing);
			}
		}

		//NOTE: The following procedure is required by the Component Designer
		//It can be modified using the Component Designer. 
		//Do not modify it using the code editor.
		[System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(M5Flash));
			this.GB_Upload = new System.Windows.Forms.GroupBox();
			this.lblVer = new System.Windows.Forms.Label();
			this.btnRestartCom = new System.Windows.Forms.Button();
			this.Label1 = new System.Windows.Forms.Label();
			this.TxtLog = new System.Windows.Forms.RichTextBox();
			this.ProgressBar1 = new SmoothProgressBar.SmoothProgressBar();
			this.UploadLabel = new System.Windows.Forms.Label();
			this.Label3 = new System.Windows.Forms.Label();
			this.GB_Configuration = new System.Windows.Forms.GroupBox();
			this.txtComPortName = new System.Windows.Forms.TextBox();
			this.Label4 = new System.Windows.Forms.Label();
			this.PB_Download = new System.Windows.Forms.PictureBox();
			this.TxtFileDirectory = new System.Windows.Forms.TextBox();
			this.Label2 = new System.Windows.Forms.Label();
			this.PB_Browse = new System.Windows.Forms.PictureBox();
			this.lblAdvise = new System.Windows.Forms.Label();
			this.TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.lblProgCaller = new System.Windows.Forms.Label();
			this.GB_Upload.SuspendLayout();
			this.GB_Configuration.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.PB_Download).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.PB_Browse).BeginInit();
			this.TableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			//
			//GB_Upload
			//
			this.GB_Upload.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
			this.GB_Upload.Controls.Add(this.lblVer);
			this.GB_Upload.Controls.Add(this.btnRestartCom);
			this.GB_Upload.Controls.Add(this.Label1);
			this.GB_Upload.Controls.Add(this.TxtLog);
			this.GB_Upload.Controls.Add(this.ProgressBar1);
			this.GB_Upload.Controls.Add(this.UploadLabel);
			this.GB_Upload.Controls.Add(this.Label3);
			this.GB_Upload.ForeColor = System.Drawing.SystemColors.Highlight;
			this.GB_Upload.Location = new System.Drawing.Point(3, 198);
			this.GB_Upload.Name = "GB_Upload";
			this.GB_Upload.Size = new System.Drawing.Size(526, 304);
			this.GB_Upload.TabIndex = 18;
			this.GB_Upload.TabStop = false;
			this.GB_Upload.Text = "Upload Status";
			//
			//lblVer
			//
			this.lblVer.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblVer.AutoSize = true;
			this.lblVer.Location = new System.Drawing.Point(7, 285);
			this.lblVer.Name = "lblVer";
			this.lblVer.Size = new System.Drawing.Size(33, 13);
			this.lblVer.TabIndex = 22;
			this.lblVer.Text = "lblVer";
			//
			//btnRestartCom
			//
			this.btnRestartCom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRestartCom.FlatAppearance.BorderSize = 0;
			this.btnRestartCom.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.btnRestartCom.Image = My.Resources.Resources.refresh;
			this.btnRestartCom.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.btnRestartCom.Location = new System.Drawing.Point(443, 123);
			this.btnRestartCom.Name = "btnRestartCom";
			this.btnRestartCom.Size = new System.Drawing.Size(61, 60);
			this.btnRestartCom.TabIndex = 21;
			this.btnRestartCom.UseVisualStyleBackColor = true;
			//
			//Label1
			//
			this.Label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.Label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.Label1.Location = new System.Drawing.Point(440, 86);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(69, 34);
			this.Label1.TabIndex = 19;
			this.Label1.Text = "RESTART COMM.";
			this.Label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			//TxtLog
			//
			this.TxtLog.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right))));
			this.TxtLog.BackColor = System.Drawing.Color.White;
			this.TxtLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.TxtLog.Font = new System.Drawing.Font("Courier New", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.TxtLog.Location = new System.Drawing.Point(101, 85);
			this.TxtLog.Name = "TxtLog";
			this.TxtLog.ReadOnly = true;
			this.TxtLog.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.TxtLog.Size = new System.Drawing.Size(325, 192);
			this.TxtLog.TabIndex = 0;
			this.TxtLog.TabStop = false;
			this.TxtLog.Text = "";
			//
			//ProgressBar1
			//
			this.ProgressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.ProgressBar1.Location = new System.Drawing.Point(101, 38);
			this.ProgressBar1.Maximum = 100;
			this.ProgressBar1.Minimum = 0;
			this.ProgressBar1.Name = "ProgressBar1";
			this.ProgressBar1.ProgressBarColor = System.Drawing.Color.Blue;
			this.ProgressBar1.Size = new System.Drawing.Size(325, 22);
			this.ProgressBar1.TabIndex = 14;
			this.ProgressBar1.TabStop = false;
			this.ProgressBar1.Value = 0;
			//
			//UploadLabel
			//
			this.UploadLabel.AutoSize = true;
			this.UploadLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.25f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.UploadLabel.ForeColor = System.Drawing.Color.Red;
			this.UploadLabel.Location = new System.Drawing.Point(103, 65);
			this.UploadLabel.Name = "UploadLabel";
			this.UploadLabel.Size = new System.Drawing.Size(19, 13);
			this.UploadLabel.TabIndex = 12;
			this.UploadLabel.Tag = "Text";
			this.UploadLabel.Text = "...";
			this.UploadLabel.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			//
			//Label3
			//
			this.Label3.AutoSize = true;
			this.Label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.Label3.Location = new System.Drawing.Point(34, 85);
			this.Label3.Name = "Label3";
			this.Label3.Size = new System.Drawing.Size(28, 13);
			this.Label3.TabIndex = 8;
			this.Label3.Text = "Log:";
			this.Label3.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			//
			//GB_Configuration
			//
			this.GB_Configuration.Controls.Add(this.lblProgCaller);
			this.GB_Configuration.Controls.Add(this.txtComPortName);
			this.GB_Configuration.Controls.Add(this.Label4);
			this.GB_Configuration.Controls.Add(this.PB_Download);
			this.GB_Configuration.Controls.Add(this.TxtFileDirectory);
			this.GB_Configuration.Controls.Add(this.Label2);
			this.GB_Configuration.Controls.Add(this.PB_Browse);
			this.GB_Configuration.Dock = DockStyle.Fill;
			this.GB_Configuration.Font = new System.Drawing.Font("Tahoma", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.GB_Configuration.ForeColor = System.Drawing.SystemColors.Highlight;
			this.GB_Configuration.Location = new System.Drawing.Point(3, 3);
			this.GB_Configuration.Name = "GB_Configuration";
			this.GB_Configuration.Size = new System.Drawing.Size(526, 147);
			this.GB_Configuration.TabIndex = 17;
			this.GB_Configuration.TabStop = false;
			this.GB_Configuration.Text = "Configurations";
			//
			//txtComPortName
			//
			this.txtComPortName.Location = new System.Drawing.Point(100, 30);
			this.txtComPortName.Name = "txtComPortName";
			this.txtComPortName.ReadOnly = true;
			this.txtComPortName.Size = new System.Drawing.Size(78, 22);
			this.txtComPortName.TabIndex = 20;
			this.txtComPortName.TabStop = false;
			this.txtComPortName.TextAlign = HorizontalAlignment.Center;
			//
			//Label4
			//
			this.Label4.AutoSize = true;
			this.Label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.Label4.Location = new System.Drawing.Point(56, 34);
			this.Label4.Name = "Label4";
			this.Label4.Size = new System.Drawing.Size(34, 13);
			this.Label4.TabIndex = 19;
			this.Label4.Text = "COM:";
			this.Label4.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			//
			//PB_Download
			//
			this.PB_Download.Image = (Image)resources.GetObject("PB_Download.Image");
			this.PB_Download.Location = new System.Drawing.Point(100, 96);
			this.PB_Download.Name = "PB_Download";
			this.PB_Download.Size = new System.Drawing.Size(34, 34);
			this.PB_Download.TabIndex = 13;
			this.PB_Download.TabStop = false;
			this.PB_Download.Visible = false;
			//
			//TxtFileDirectory
			//
			this.TxtFileDirectory.Anchor = ((AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.TxtFileDirectory.Location = new System.Drawing.Point(98, 63);
			this.TxtFileDirectory.Name = "TxtFileDirectory";
			this.TxtFileDirectory.Size = new System.Drawing.Size(350, 22);
			this.TxtFileDirectory.TabIndex = 2;
			//
			//Label2
			//
			this.Label2.AutoSize = true;
			this.Label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.Label2.Location = new System.Drawing.Point(34, 67);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(56, 13);
			this.Label2.TabIndex = 6;
			this.Label2.Text = "Select file:";
			this.Label2.TextAlign = System.Drawing.ContentAlignment.BottomRight;
			//
			//PB_Browse
			//
			this.PB_Browse.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.PB_Browse.Image = (Image)resources.GetObject("PB_Browse.Image");
			this.PB_Browse.Location = new System.Drawing.Point(461, 54);
			this.PB_Browse.Name = "PB_Browse";
			this.PB_Browse.Size = new System.Drawing.Size(34, 34);
			this.PB_Browse.TabIndex = 9;
			this.PB_Browse.TabStop = false;
			//
			//lblAdvise
			//
			this.lblAdvise.AutoSize = true;
			this.lblAdvise.BackColor = System.Drawing.Color.FromArgb(255, 192, 192);
			this.lblAdvise.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblAdvise.Font = new System.Drawing.Font("Lucida Console", 15.75f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			this.lblAdvise.ForeColor = System.Drawing.Color.Red;
			this.lblAdvise.Location = new System.Drawing.Point(3, 153);
			this.lblAdvise.Name = "lblAdvise";
			this.lblAdvise.Size = new System.Drawing.Size(526, 42);
			this.lblAdvise.TabIndex = 22;
			this.lblAdvise.Text = "Do not turn off the electronic while the program is updating !";
			this.lblAdvise.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblAdvise.Visible = false;
			//
			//TableLayoutPanel1
			//
			this.TableLayoutPanel1.ColumnCount = 1;
			this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
			this.TableLayoutPanel1.Controls.Add(this.lblAdvise, 0, 1);
			this.TableLayoutPanel1.Controls.Add(this.GB_Configuration, 0, 0);
			this.TableLayoutPanel1.Controls.Add(this.GB_Upload, 0, 2);
			this.TableLayoutPanel1.Location = new System.Drawing.Point(16, 21);
			this.TableLayoutPanel1.Name = "TableLayoutPanel1";
			this.TableLayoutPanel1.RowCount = 3;
			this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100.0f));
			this.TableLayoutPanel1.Size = new System.Drawing.Size(532, 505);
			this.TableLayoutPanel1.TabIndex = 23;
			//
			//lblProgCaller
			//
			this.lblProgCaller.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblProgCaller.AutoSize = true;
			this.lblProgCaller.ForeColor = System.Drawing.Color.Gray;
			this.lblProgCaller.Location = new System.Drawing.Point(449, 18);
			this.lblProgCaller.Name = "lblProgCaller";
			this.lblProgCaller.Size = new System.Drawing.Size(71, 14);
			this.lblProgCaller.TabIndex = 21;
			this.lblProgCaller.Text = "lblProgCaller";
			this.lblProgCaller.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//M5Flash
			//
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.TableLayoutPanel1);
			this.Name = "M5Flash";
			this.Size = new System.Drawing.Size(565, 538);
			this.GB_Upload.ResumeLayout(false);
			this.GB_Upload.PerformLayout();
			this.GB_Configuration.ResumeLayout(false);
			this.GB_Configuration.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.PB_Download).EndInit();
			((System.ComponentModel.ISupportInitialize)this.PB_Browse).EndInit();
			this.TableLayoutPanel1.ResumeLayout(false);
			this.TableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
		}

		internal virtual System.Windows.Forms.GroupBox GB_Upload { get; set; }
		internal virtual System.Windows.Forms.RichTextBox TxtLog { get; set; }
		internal virtual System.Windows.Forms.Label UploadLabel { get; set; }
		internal virtual System.Windows.Forms.Label Label3 { get; set; }
		internal virtual System.Windows.Forms.GroupBox GB_Configuration { get; set; }
		internal virtual System.Windows.Forms.Label Label4 { get; set; }
		internal virtual System.Windows.Forms.PictureBox PB_Download {
			get { return _PB_Download; }
			set {
				if (_PB_Download != null)
					_PB_Download.Click -= PB_Download_Click;
				_PB_Download = value;
				if (_PB_Download != null)
					_PB_Download.Click += PB_Download_Click;
			}
		}
		internal virtual System.Windows.Forms.TextBox TxtFileDirectory { get; set; }
		internal virtual System.Windows.Forms.Label Label2 { get; set; }
		internal virtual System.Windows.Forms.PictureBox PB_Browse {
			get { return _PB_Browse; }
			set {
				if (_PB_Browse != null)
					_PB_Browse.Click -= PB_Browse_Click;
				_PB_Browse = value;
				if (_PB_Browse != null)
					_PB_Browse.Click += PB_Browse_Click;
			}
		}
		internal virtual SmoothProgressBar.SmoothProgressBar ProgressBar1 { get; set; }
		internal virtual System.Windows.Forms.TextBox txtComPortName { get; set; }
		internal virtual System.Windows.Forms.Button btnRestartCom {
			get { return _btnRestartCom; }
			set {
				if (_btnRestartCom != null)
					_btnRestartCom.Click -= btnRestartCom_Click;
				_btnRestartCom = value;
				if (_btnRestartCom != null)
					_btnRestartCom.Click += btnRestartCom_Click;
			}
		}
		internal virtual System.Windows.Forms.Label Label1 { get; set; }
		internal virtual System.Windows.Forms.Label lblAdvise { get; set; }
		internal virtual System.Windows.Forms.TableLayoutPanel TableLayoutPanel1 { get; set; }
		internal virtual System.Windows.Forms.Label lblVer { get; set; }
		internal virtual System.Windows.Forms.Label lblProgCaller { get; set; }
	}
}
