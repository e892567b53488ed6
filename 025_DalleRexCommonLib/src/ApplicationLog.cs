using System;
using System.Diagnostics;
using System.IO;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// The application's error log: one line per entry, with its time, appended to DalleRex.log in the
	/// folder of the settings file, and written to the trace listeners.
	/// </summary>
	public class ApplicationLog
	{
		//----------------------------------------------------------------
		private static readonly ApplicationLog m_objInstance = new ApplicationLog();
		private readonly object m_objLock = new object();

		//----------------------------------------------------------------
		public static ApplicationLog Instance
		{
			get { return m_objInstance; }
		}

		//----------------------------------------------------------------
		public string FilePath
		{
			get { return Path.Combine(Path.GetDirectoryName(Valmebex.Utilities.ConfigFile.FilePath), "DalleRex.log"); }
		}

		//----------------------------------------------------------------
		public void Error(string a_sMessage)
		{
			string sLine = string.Format("{0:yyyy-MM-dd HH:mm:ss} ERROR {1}", DateTime.Now, a_sMessage);
			Trace.WriteLine(sLine);
			lock (m_objLock)
			{
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
					File.AppendAllText(FilePath, sLine + Environment.NewLine);
				}
				catch (IOException)
				{
				}
			}
		}

		//----------------------------------------------------------------
		public void Error(Exception a_objException)
		{
			Error(a_objException.ToString());
		}
	}
}
