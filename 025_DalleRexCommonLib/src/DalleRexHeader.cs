using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// The banner at the top of the program's forms: a coloured strip holding the form's heading.
	/// </summary>
	public class DalleRexHeader : UserControl
	{
		//----------------------------------------------------------------
		private Label m_lblText = new Label();

		//----------------------------------------------------------------
		public DalleRexHeader()
		{
			BackColor = SystemColors.ActiveCaption;
			m_lblText.Dock = DockStyle.Fill;
			m_lblText.ForeColor = SystemColors.ActiveCaptionText;
			m_lblText.Font = new Font(SystemFonts.DefaultFont.FontFamily, 12f, FontStyle.Bold);
			m_lblText.Padding = new Padding(6, 0, 6, 0);
			Controls.Add(m_lblText);
		}

		//----------------------------------------------------------------
		/// <summary>The heading shown in the banner.</summary>
		public string LabelText
		{
			get { return m_lblText.Text; }
			set { m_lblText.Text = value; }
		}

		//----------------------------------------------------------------
		public ContentAlignment TextAlign
		{
			get { return m_lblText.TextAlign; }
			set { m_lblText.TextAlign = value; }
		}
	}
}
