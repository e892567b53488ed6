using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LibM5Display.Ini
{
    public class IniFile
    {

        #region declare funz api
        [DllImport("kernel32")]
		private static extern long WritePrivateProfileString(string section,string key,string val, string filePath);
        
        [DllImport("kernel32")]
		private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size,string filePath);
        #endregion

        public string path;


		/// <summary>
		/// The path is passed unchanged to the Win32 profile functions, which treat a relative path
		/// as relative to the Windows directory, not to the working directory.
		/// </summary>
		public IniFile(String INIPath)
		{
			path=INIPath;
		}

		/// <summary>
		/// Scrive in file INI 
		/// </summary>
		/// <param name="Section">Sezione INI</param>
		/// <param name="Key">Chiave INI</param>
		/// <param name="Value">Valore INI</param>
		public void IniWriteValue(string Section, string Key, string Value)
		{

			// The return value is ignored, so a failed write is never reported to the caller.
			WritePrivateProfileString(Section,Key, Value,path);
		}
   
		/// <summary>
		/// legge da file INI
		/// </summary>
		/// <param name="Section">Sezione INI</param>
		/// <param name="Key">Chiave INI</param>
		public string IniReadValue(string Section, string Key)
		{
			// A value longer than 254 characters is cut off, because one of the 255 characters is
			// taken by the terminating null. A missing key returns an empty string.
			var temp = new StringBuilder(255);
			GetPrivateProfileString(Section,Key,"",temp, 255, path);
			return temp.ToString();
		}
	}
}
