/*
 * Keeps settings in an XML file of sections and keys. The constructor loads the file into memory
 * once, or starts with an empty Configuration root when there is no file. The Get methods read
 * only from that in-memory copy. Each Set method changes the copy through SetString and then saves
 * the whole document at once.
 */
using System;
using System.IO;
using System.Xml;

namespace Valmebex.Utilities
{
	/// <summary>
	/// The application's settings file: an XML document with one element per section and one child element per key.
	/// Its path is the environment variable DALLEREX_CONFIG, else DalleRex\DalleRex.config under the user's
	/// application data folder. Every Set writes the file at once.
	/// </summary>
	public class ConfigFile
	{
		//----------------------------------------------------------------
		private const string ROOT = "Configuration";
		/// <summary>
		/// Each ConfigFile has its own copy, so a value saved through one instance shows up in
		/// another only if that one is created after the save.
		/// </summary>
		private XmlDocument m_objDocument = new XmlDocument();

		//----------------------------------------------------------------
		public ConfigFile()
		{
			if (File.Exists(FilePath))
			{
				m_objDocument.Load(FilePath);
			}
			else
			{
				// With no file, every Get returns its default, and the first Set creates the file.
				m_objDocument.AppendChild(m_objDocument.CreateElement(ROOT));
			}
		}

		//----------------------------------------------------------------
		public static string FilePath
		{
			get
			{
				string sPath = Environment.GetEnvironmentVariable("DALLEREX_CONFIG");
				// An empty variable is treated the same as a missing one.
				if (sPath == null || sPath.Length == 0)
				{
					sPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalleRex"), "DalleRex.config");
				}
				return sPath;
			}
		}

		//----------------------------------------------------------------
		public XmlElement GetXMLElement(string a_sName)
		{
			// The indexer returns the first child element with exactly this name, or null if there
			// is none.
			return m_objDocument.DocumentElement[a_sName];
		}

		//----------------------------------------------------------------
		public XmlElement CreateElement(string a_sName)
		{
			return (XmlElement)m_objDocument.DocumentElement.AppendChild(m_objDocument.CreateElement(a_sName));
		}

		//----------------------------------------------------------------
		public void Save()
		{
			string sFolder = Path.GetDirectoryName(FilePath);
			if (sFolder.Length > 0 && !Directory.Exists(sFolder))
			{
				Directory.CreateDirectory(sFolder);
			}
			m_objDocument.Save(FilePath);
		}

		//----------------------------------------------------------------
		public string GetString(string a_sSection, string a_sKey, string a_sDefault)
		{
			XmlElement objSection = GetXMLElement(a_sSection);
			// A missing section and a missing key both lead to the default.
			XmlElement objKey = objSection == null ? null : objSection[a_sKey];
			return objKey == null ? a_sDefault : objKey.InnerText;
		}

		//----------------------------------------------------------------
		public int GetInteger(string a_sSection, string a_sKey, int a_nDefault)
		{
			int nValue;
			// A missing key passes null to TryParse, which fails and gives the default; unparsable
			// text such as "abc" or "3000000000" also gives the default.
			return int.TryParse(GetString(a_sSection, a_sKey, null), out nValue) ? nValue : a_nDefault;
		}

		//----------------------------------------------------------------
		public byte GetByte(string a_sSection, string a_sKey, byte a_byDefault)
		{
			byte byValue;
			// A value outside 0–255, such as "300", falls back to the default.
			return byte.TryParse(GetString(a_sSection, a_sKey, null), out byValue) ? byValue : a_byDefault;
		}

		//----------------------------------------------------------------
		public bool GetBoolean(string a_sSection, string a_sKey, bool a_bDefault)
		{
			bool bValue;
			// Only "true" or "false", in any letter case, parse; "1" or "yes" give the default.
			return bool.TryParse(GetString(a_sSection, a_sKey, null), out bValue) ? bValue : a_bDefault;
		}

		//----------------------------------------------------------------
		public void SetString(string a_sSection, string a_sKey, string a_sValue)
		{
			XmlElement objSection = GetXMLElement(a_sSection) ?? CreateElement(a_sSection);
			// An existing key element is reused, so repeated Sets overwrite the value instead of
			// adding duplicates.
			XmlElement objKey = objSection[a_sKey] ?? (XmlElement)objSection.AppendChild(m_objDocument.CreateElement(a_sKey));
			objKey.InnerText = a_sValue;
			Save();
		}

		//----------------------------------------------------------------
		public void SetInteger(string a_sSection, string a_sKey, int a_nValue)
		{
			SetString(a_sSection, a_sKey, a_nValue.ToString());
		}

		//----------------------------------------------------------------
		public void SetByte(string a_sSection, string a_sKey, byte a_byValue)
		{
			SetString(a_sSection, a_sKey, a_byValue.ToString());
		}

		//----------------------------------------------------------------
		public void SetBoolean(string a_sSection, string a_sKey, bool a_bValue)
		{
			// bool.ToString writes "True" or "False", which GetBoolean reads back.
			SetString(a_sSection, a_sKey, a_bValue.ToString());
		}
	}
}
