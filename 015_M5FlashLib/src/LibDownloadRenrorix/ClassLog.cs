/*
 * Keeps log text in one shared static TextBox and saves it to a file in an app data download
 * folder. The txt field must be set before either method is used; Addtext silently ignores any
 * failure, while SaveLog reports one in a message box together with the target path.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Windows.Forms;
using Safe;
using LibDownloadRenrorix;

namespace LibDownloadRenrorix
{
	public class ClassLog
	{

		public static TextBox txt;

		public ClassLog()
		{
		}

		public static void Addtext(string s)
		{
			try
			{
				Safe.Textbox.AppendText(s, txt);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				ProjectData.ClearProjectError();
			}
		}

		public static bool SaveLog()
		{
			// Starts empty so the error message still has a value to show if the folder lookup
			// throws.
			string text = "";
			string text2;
			try
			{
				text2 = LibPaths.ClassPATH.CreaDirAppdataDownload();
				text = My.MyProject.Computer.FileSystem.CombinePath(text2, "LogDownloadRenrorix.txt");
				if (!My.MyProject.Computer.FileSystem.DirectoryExists(text2))
				{
					My.MyProject.Computer.FileSystem.CreateDirectory(text2);
				}
				// Passing false overwrites any earlier log file instead of appending to it.
				My.MyProject.Computer.FileSystem.WriteAllText(text, txt.Text, false);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception ex2 = ex;
				MessageBox.Show(ex2.Message + "\r\n\r\n" + text, "SaveLog", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				ProjectData.ClearProjectError();
			}
			return default;
		}
	}
}
