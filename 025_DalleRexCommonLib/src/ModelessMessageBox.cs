using System;
using System.Threading;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// A message box that does not hold up its caller: the plain forms show it on a thread of its own. The forms
	/// with buttons wait for the answer, which they return.
	/// </summary>
	public class ModelessMessageBox
	{
		//----------------------------------------------------------------
		public static void Show(string a_sText)
		{
			Show(a_sText, Application.ProductName);
		}

		//----------------------------------------------------------------
		public static void Show(string a_sText, string a_sCaption)
		{
			Thread objThread = new Thread(delegate() { MessageBox.Show(a_sText, a_sCaption); });
			objThread.IsBackground = true;
			objThread.Start();
		}

		//----------------------------------------------------------------
		public static DialogResult Show(string a_sText, string a_sCaption, MessageBoxButtons a_eButtons, MessageBoxIcon a_eIcon)
		{
			return MessageBox.Show(a_sText, a_sCaption, a_eButtons, a_eIcon);
		}

		//----------------------------------------------------------------
		public static DialogResult Show(string a_sText, string a_sCaption, MessageBoxButtons a_eButtons, MessageBoxIcon a_eIcon, MessageBoxDefaultButton a_eDefaultButton)
		{
			return MessageBox.Show(a_sText, a_sCaption, a_eButtons, a_eIcon, a_eDefaultButton);
		}
	}
}
