using System;
using System.Windows.Forms;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// Key handling shared by the program's text boxes.
	/// </summary>
	public class PWKeyPress
	{
		//----------------------------------------------------------------
		/// <summary>
		/// Does copy (Ctrl+C, Ctrl+Insert), cut (Ctrl+X, Shift+Delete) and paste (Ctrl+V, Shift+Insert) on the text box
		/// that sent the key. True when the key was one of those (the character it brings is then not to be typed).
		/// </summary>
		public static bool CopyPasteTextBox(object a_objSender, KeyEventArgs a_objArgs)
		{
			TextBoxBase objTextBox = a_objSender as TextBoxBase;
			if (objTextBox == null)
			{
				return false;
			}
			if ((a_objArgs.Control && a_objArgs.KeyCode == Keys.C) || (a_objArgs.Control && a_objArgs.KeyCode == Keys.Insert))
			{
				objTextBox.Copy();
			}
			else if ((a_objArgs.Control && a_objArgs.KeyCode == Keys.X) || (a_objArgs.Shift && a_objArgs.KeyCode == Keys.Delete))
			{
				objTextBox.Cut();
			}
			else if ((a_objArgs.Control && a_objArgs.KeyCode == Keys.V) || (a_objArgs.Shift && a_objArgs.KeyCode == Keys.Insert))
			{
				objTextBox.Paste();
			}
			else
			{
				return false;
			}
			a_objArgs.Handled = true;
			return true;
		}
	}
}
