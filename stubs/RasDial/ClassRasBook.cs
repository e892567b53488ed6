// Stand-in for LibRasBook.ClassRasBook, the reader of the Windows RAS phonebook (rasphone.pbk): an INI-style
// file, one [entry] section each, whose Port= line names the COM port the entry dials through. The default
// phonebook is the file the setting RENRORIX_PHONEBOOK names, else Windows' own.
using System;
using System.Collections.Generic;
using System.IO;

namespace LibRasBook
{
	public class ClassRasBook
	{
		/// <summary>A phonebook entry and the COM port it dials through.</summary>
		public class classEntry
		{
			public string EntryName = "";
			public string ComPort = "";
		}

		/// <summary>The default phonebook: RENRORIX_PHONEBOOK, else %SystemRoot%\System32\ras\rasphone.pbk.</summary>
		public static string CreaPathPhonebook()
		{
			string path = Environment.GetEnvironmentVariable("RENRORIX_PHONEBOOK");
			if (!string.IsNullOrEmpty(path))
			{
				return path;
			}
			return Path.Combine(Path.Combine(Environment.SystemDirectory, "ras"), "rasphone.pbk");
		}

		/// <summary>The entries of the default phonebook.</summary>
		public List<classEntry> GetEntryList()
		{
			return GetFileEntryList(CreaPathPhonebook());
		}

		/// <summary>The entries of a phonebook file; none when the file is missing.</summary>
		public List<classEntry> GetFileEntryList(string phonebookFile)
		{
			List<classEntry> list = new List<classEntry>();
			if (string.IsNullOrEmpty(phonebookFile) || !File.Exists(phonebookFile))
			{
				return list;
			}
			classEntry entry = null;
			foreach (string raw in File.ReadAllLines(phonebookFile))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					entry = new classEntry();
					entry.EntryName = line.Substring(1, line.Length - 2);
					list.Add(entry);
				}
				else if (entry != null && entry.ComPort == "" && line.StartsWith("Port=", StringComparison.OrdinalIgnoreCase))
				{
					entry.ComPort = line.Substring(5).Trim();
				}
			}
			return list;
		}
	}
}
