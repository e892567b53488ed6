using System;
using System.IO;
using System.Windows.Forms;
using Valmebex.Utilities;

namespace DalleRex
{
	/// <summary>
	/// The start of the program.
	/// </summary>
	public static class Program
	{
		//----------------------------------------------------------------
		/// <summary>
		/// Opens the data folder named by the first argument, else by the setting DalleRex/DataFolder, else the
		/// folder Data beside the settings file, and shows the main window over it.
		/// </summary>
		[STAThread]
		public static void Main(string[] a_sArgs)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new AppMainForm(GetDataFolder(a_sArgs)));
		}

		//----------------------------------------------------------------
		public static string GetDataFolder(string[] a_sArgs)
		{
			if (a_sArgs.Length > 0)
			{
				return a_sArgs[0];
			}
			return new ConfigFile().GetString("DalleRex", "DataFolder", Path.Combine(Path.GetDirectoryName(ConfigFile.FilePath), "Data"));
		}
	}
}
