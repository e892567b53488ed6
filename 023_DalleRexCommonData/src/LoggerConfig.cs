using System;
using System.Collections;
using System.Xml;

namespace DalleRex.CommonData
{
	/// <summary>
	/// The configuration of the logger at a site, kept by the database as an XML document. The base holds what
	/// every logger has; a derived class keeps its own section (GetCustomSectionName) through
	/// SaveXMLLoggerConfigSection and LoadXMLLoggerConfigSection.
	/// </summary>
	public abstract class LoggerConfig
	{
		//----------------------------------------------------------------
		private const string ROOT_ELEMENT = "LoggerConfig";
		private const string NOTES_ELEMENT = "Notes";

		public string SiteName = "";
		public string SoftwareVersion = "";
		public string LoggerFamily = "";
		public string Notes = "";
		public string SerialNumber = "";
		public string PhoneNumber = "";
		private string m_sLoggerDescription = "";
		private string m_sFileName = "";
		private XmlDocument m_objXMLDocument = new XmlDocument();

		//----------------------------------------------------------------
		protected LoggerConfig()
		{
		}

		//----------------------------------------------------------------
		protected LoggerConfig(string a_sSiteName)
		{
			SiteName = a_sSiteName;
		}

		//----------------------------------------------------------------
		/// <summary>The document the configuration was last written to or read from.</summary>
		public XmlDocument XMLDocument
		{
			get { return m_objXMLDocument; }
		}

		//----------------------------------------------------------------
		/// <summary>The file the database keeps the configuration in.</summary>
		public string FileName
		{
			get { return m_sFileName; }
			set { m_sFileName = value; }
		}

		//----------------------------------------------------------------
		public string LoggerDescription
		{
			get { return m_sLoggerDescription; }
			set { SetLoggerDescription(value); }
		}

		//----------------------------------------------------------------
		protected virtual void SetLoggerDescription(string a_sDescription)
		{
			m_sLoggerDescription = a_sDescription;
		}

		//----------------------------------------------------------------
		/// <summary>The name of the derived class's own section.</summary>
		public virtual string GetCustomSectionName()
		{
			return "Custom";
		}

		//----------------------------------------------------------------
		/// <summary>Answers a question of the program about the logger; false when it has no answer.</summary>
		public virtual bool GetCustomLoggerInfo(string a_sMessage, ref ArrayList a_objData)
		{
			return false;
		}

		//----------------------------------------------------------------
		protected virtual void SaveXMLLoggerConfigSection(XmlElement a_objElement)
		{
		}

		//----------------------------------------------------------------
		protected virtual void LoadXMLLoggerConfigSection(XmlElement a_objElement)
		{
		}

		//----------------------------------------------------------------
		/// <summary>Writes the configuration into a new document, which it also keeps as XMLDocument.</summary>
		public XmlDocument CreateXmlDoc()
		{
			m_objXMLDocument = new XmlDocument();
			XmlElement objRoot = (XmlElement)m_objXMLDocument.AppendChild(m_objXMLDocument.CreateElement(ROOT_ELEMENT));
			objRoot.SetAttribute("SiteName", SiteName);
			objRoot.SetAttribute("LoggerFamily", LoggerFamily);
			objRoot.SetAttribute("LoggerDescription", m_sLoggerDescription);
			objRoot.SetAttribute("SoftwareVersion", SoftwareVersion);
			objRoot.SetAttribute("SerialNumber", SerialNumber);
			objRoot.SetAttribute("PhoneNumber", PhoneNumber);
			objRoot.AppendChild(m_objXMLDocument.CreateElement(NOTES_ELEMENT)).InnerText = Notes;
			SaveXMLLoggerConfigSection((XmlElement)objRoot.AppendChild(m_objXMLDocument.CreateElement(GetCustomSectionName())));
			return m_objXMLDocument;
		}

		//----------------------------------------------------------------
		/// <summary>Reads the configuration from a document written by CreateXmlDoc.</summary>
		public void LoadXMLData(XmlDocument a_objDocument)
		{
			m_objXMLDocument = a_objDocument;
			XmlElement objRoot = a_objDocument.DocumentElement;
			SiteName = GetXMLAttributeString(objRoot, "SiteName", SiteName);
			LoggerFamily = GetXMLAttributeString(objRoot, "LoggerFamily", LoggerFamily);
			m_sLoggerDescription = GetXMLAttributeString(objRoot, "LoggerDescription", m_sLoggerDescription);
			SoftwareVersion = GetXMLAttributeString(objRoot, "SoftwareVersion", SoftwareVersion);
			SerialNumber = GetXMLAttributeString(objRoot, "SerialNumber", SerialNumber);
			PhoneNumber = GetXMLAttributeString(objRoot, "PhoneNumber", PhoneNumber);
			XmlElement objNotes = objRoot[NOTES_ELEMENT];
			Notes = objNotes == null ? Notes : objNotes.InnerText;
			XmlElement objSection = objRoot[GetCustomSectionName()];
			if (objSection != null)
			{
				LoadXMLLoggerConfigSection(objSection);
			}
		}

		//----------------------------------------------------------------
		/// <summary>The attribute's value, or the default when the element lacks it.</summary>
		public string GetXMLAttributeString(XmlElement a_objElement, string a_sName, string a_sDefault)
		{
			return a_objElement != null && a_objElement.HasAttribute(a_sName) ? a_objElement.GetAttribute(a_sName) : a_sDefault;
		}
	}
}
