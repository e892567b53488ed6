using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Valmebex.Diagnostics{

	/// <summary>
	/// The traffic window of a serial port: sent, received, echoed and description text in their own colours,
	/// each kind shown only while its check box is ticked. Closing the window hides it, so it can be shown again.
	/// </summary>
	public class DiagnosticsForm:Form
		{
		#region Controls
		private RichTextBox rtbTraffic;
		private Panel pnlOptions;
		private Button btnClear;
		public CheckBox cbTX;
		public CheckBox cbRX;
		public CheckBox cbDuplex;
		public CheckBox cbDescription;
		#endregion

		/// <summary>
		/// Show each CR that is not followed by LF as the end of a line
		/// </summary>
		public bool CR2CRLF=false;

		private List<KeyValuePair<string,Color>> m_listPending=new List<KeyValuePair<string,Color>>();

		public DiagnosticsForm()
			{
			InitializeComponent();
			}

		private void InitializeComponent()
			{
			this.rtbTraffic=new RichTextBox();
			this.pnlOptions=new Panel();
			this.cbTX=new CheckBox();
			this.cbRX=new CheckBox();
			this.cbDuplex=new CheckBox();
			this.cbDescription=new CheckBox();
			this.btnClear=new Button();
			this.pnlOptions.SuspendLayout();
			this.SuspendLayout();
			//
			// rtbTraffic
			//
			this.rtbTraffic.Dock=DockStyle.Fill;
			this.rtbTraffic.Font=new Font(FontFamily.GenericMonospace,9F);
			this.rtbTraffic.ReadOnly=true;
			this.rtbTraffic.BackColor=Color.White;
			this.rtbTraffic.WordWrap=false;
			this.rtbTraffic.Name="rtbTraffic";
			//
			// cbTX, cbRX, cbDuplex, cbDescription
			//
			InitializeCheckBox(this.cbTX,"cbTX","Transmit",8);
			InitializeCheckBox(this.cbRX,"cbRX","Receive",98);
			InitializeCheckBox(this.cbDuplex,"cbDuplex","Echo",188);
			InitializeCheckBox(this.cbDescription,"cbDescription","Description",278);
			//
			// btnClear
			//
			this.btnClear.Location=new Point(388,6);
			this.btnClear.Size=new Size(75,23);
			this.btnClear.Name="btnClear";
			this.btnClear.Text="Clear";
			this.btnClear.Click+=new EventHandler(this.btnClear_Click);
			//
			// pnlOptions
			//
			this.pnlOptions.Dock=DockStyle.Bottom;
			this.pnlOptions.Height=36;
			this.pnlOptions.Name="pnlOptions";
			this.pnlOptions.Controls.Add(this.cbTX);
			this.pnlOptions.Controls.Add(this.cbRX);
			this.pnlOptions.Controls.Add(this.cbDuplex);
			this.pnlOptions.Controls.Add(this.cbDescription);
			this.pnlOptions.Controls.Add(this.btnClear);
			//
			// DiagnosticsForm
			//
			this.ClientSize=new Size(480,320);
			this.Controls.Add(this.rtbTraffic);
			this.Controls.Add(this.pnlOptions);
			this.Name="DiagnosticsForm";
			this.Text="Serial Port Diagnostics";
			this.ShowInTaskbar=false;
			this.pnlOptions.ResumeLayout(false);
			this.ResumeLayout(false);
			}

		private void InitializeCheckBox(CheckBox objCheckBox,string strName,string strText,int iLeft)
			{
			objCheckBox.Location=new Point(iLeft,8);
			objCheckBox.Size=new Size(88,20);
			objCheckBox.Name=strName;
			objCheckBox.Text=strText;
			objCheckBox.Checked=true;
			}

		/// <summary>
		/// Add text in the given colour at the end of the traffic. It may be called from any thread. Until the
		/// window has been shown the text is kept aside, because the text box only keeps colours once it exists.
		/// </summary>
		public void AddString(string strValue,Color objColor)
			{
			// The text box ends lines with LF; a CR on its own ends the line only when CR2CRLF is set.
			strValue=strValue.Replace("\r\n","\n").Replace("\r",CR2CRLF?"\n":"");
			lock(m_listPending)
				{
				if(!rtbTraffic.IsHandleCreated)
					{
					m_listPending.Add(new KeyValuePair<string,Color>(strValue,objColor));
					return;
					}
				}
			if(this.InvokeRequired)
				{
				this.BeginInvoke(new Action<string,Color>(AppendString),new object[]{strValue,objColor});
				}
			else
				{
				AppendString(strValue,objColor);
				}
			}

		private void AppendString(string strValue,Color objColor)
			{
			if(!rtbTraffic.IsDisposed)
				{
				rtbTraffic.SelectionStart=rtbTraffic.TextLength;
				rtbTraffic.SelectionLength=0;
				rtbTraffic.SelectionColor=objColor;
				rtbTraffic.AppendText(strValue);
				rtbTraffic.ScrollToCaret();
				}
			}

		/// <summary>
		/// Add the text kept aside before the window was first shown
		/// </summary>
		protected override void OnLoad(EventArgs e)
			{
			lock(m_listPending)
				{
				foreach(KeyValuePair<string,Color> objPending in m_listPending)
					{
					AppendString(objPending.Key,objPending.Value);
					}
				m_listPending.Clear();
				}
			base.OnLoad(e);
			}

		/// <summary>
		/// Closing a shown window only hides it, so that Ctrl+Alt+F8 can show it again. (Mono reports the port's own
		/// Close as a user's close too, so there the window is hidden and goes with its port.)
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
			{
			if(e.CloseReason==CloseReason.UserClosing&&this.Visible)
				{
				e.Cancel=true;
				this.Hide();
				}
			base.OnFormClosing(e);
			}

		private void btnClear_Click(object sender,EventArgs e)
			{
			rtbTraffic.Clear();
			}
		}
}
