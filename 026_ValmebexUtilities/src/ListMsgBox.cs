using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valmebex.Utilities
{
	/// <summary>
	/// A message of many lines (such as the results of an import), shown as a list with an OK button.
	/// </summary>
	public class ListMsgBox : Form
	{
		//----------------------------------------------------------------
		private ListBox m_lstLines = new ListBox();

		//----------------------------------------------------------------
		public ListMsgBox(string[] a_sLines, string a_sTitle)
		{
			Text = a_sTitle;
			ClientSize = new Size(480, 320);
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			Button btnOK = new Button();
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Dock = DockStyle.Bottom;
			m_lstLines.Dock = DockStyle.Fill;
			m_lstLines.IntegralHeight = false;
			m_lstLines.HorizontalScrollbar = true;
			foreach (string sLine in a_sLines)
			{
				// a tab stands for the indent of a list under its heading
				m_lstLines.Items.Add(sLine.Replace("\t", "    "));
			}
			Controls.Add(m_lstLines);
			Controls.Add(btnOK);
			AcceptButton = btnOK;
			CancelButton = btnOK;
		}
	}
}
