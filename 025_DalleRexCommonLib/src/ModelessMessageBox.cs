using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// A message box that does not hold up its caller: the plain forms show it as a window of its own on the thread of
	/// the program's windows (Mono's forms and drawing work on one thread only), from any thread, or on a thread of
	/// its own where the program has no window. The forms with buttons wait for the answer, which they return.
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
			if (Application.OpenForms.Count > 0)
			{
				Form objOwner = Application.OpenForms[0];
				objOwner.BeginInvoke(new Action<Form, string, string>(ShowWindow), objOwner, a_sText, a_sCaption);
				return;
			}
			Thread objThread = new Thread(delegate() { MessageBox.Show(a_sText, a_sCaption); });
			objThread.IsBackground = true;
			objThread.Start();
		}

		//----------------------------------------------------------------
		/// <summary>The text and an OK button in a window over the owner, shown and left open.</summary>
		private static void ShowWindow(Form a_objOwner, string a_sText, string a_sCaption)
		{
			Form objForm = new Form();
			Label objText = new Label();
			Button objOK = new Button();
			objText.Text = a_sText;
			objText.Location = new Point(12, 12);
			objText.Size = TextRenderer.MeasureText(a_sText, objForm.Font, new Size(480, 0), TextFormatFlags.WordBreak);
			objOK.Text = "OK";
			objOK.Location = new Point(Math.Max(objText.Width + 24, 200) / 2 - objOK.Width / 2, objText.Bottom + 12);
			objOK.Click += delegate { objForm.Close(); };
			objForm.Text = a_sCaption;
			objForm.ClientSize = new Size(Math.Max(objText.Width + 24, 200), objOK.Bottom + 12);
			objForm.FormBorderStyle = FormBorderStyle.FixedDialog;
			objForm.MaximizeBox = false;
			objForm.MinimizeBox = false;
			objForm.ShowInTaskbar = false;
			objForm.StartPosition = FormStartPosition.CenterScreen;
			objForm.AcceptButton = objOK;
			objForm.Controls.Add(objText);
			objForm.Controls.Add(objOK);
			objForm.Show(a_objOwner);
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
