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
		private const string CHANNELS_ELEMENT = "Channels";
		private const string CHANNEL_ELEMENT = "Channel";

		public string SiteName = "";
		public string SoftwareVersion = "";
		public string LoggerFamily = "";
		public string Notes = "";
		public string SerialNumber = "";
		public string PhoneNumber = "";
		private string m_sLoggerDescription = "";
		private string m_sFileName = "";
		private XmlDocument m_objXMLDocument = new XmlDocument();
		private ArrayList m_objChannels = new ArrayList();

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
		/// <summary>
		/// Whether configurations go to the remote database server when the program works with one (settings file
		/// DalleRex/SaveRemote); they do unless it is set off.
		/// </summary>
		public static bool SaveRemote()
		{
			return new Valmebex.Utilities.ConfigFile().GetBoolean("DalleRex", "SaveRemote", true);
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
		/// <summary>The configurations of the logger's channels (ChannelConfig), kept in the document.</summary>
		public ArrayList Channels
		{
			get { return m_objChannels; }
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
		/// <summary>
		/// The class of the channel configurations (a ChannelConfig with a parameterless constructor, set up with
		/// Init(GetChannelArgs(element))); null when the logger keeps none.
		/// </summary>
		public virtual Type GetChannelConfigType()
		{
			return null;
		}

		//----------------------------------------------------------------
		/// <summary>The arguments ChannelConfig.Init takes for the stored channel element: this configuration.</summary>
		public virtual object[] GetChannelArgs(XmlElement a_objElement)
		{
			return new object[] { this };
		}

		//----------------------------------------------------------------
		/// <summary>Takes the current values as the configuration's document (XMLDocument).</summary>
		public void AcceptChanges()
		{
			CreateXmlDoc();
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
			if (m_objChannels.Count > 0)
			{
				XmlElement objChannels = (XmlElement)objRoot.AppendChild(m_objXMLDocument.CreateElement(CHANNELS_ELEMENT));
				foreach (ChannelConfig objChannel in m_objChannels)
				{
					objChannel.SaveXML((XmlElement)objChannels.AppendChild(m_objXMLDocument.CreateElement(CHANNEL_ELEMENT)));
				}
			}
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
			// Through the property, so that a derived class can set itself up for the logger type before its section is read.
			LoggerDescription = GetXMLAttributeString(objRoot, "LoggerDescription", m_sLoggerDescription);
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
			m_objChannels.Clear();
			XmlElement objChannels = objRoot[CHANNELS_ELEMENT];
			Type objChannelType = GetChannelConfigType();
			if (objChannels != null && objChannelType != null)
			{
				foreach (XmlNode objNode in objChannels.ChildNodes)
				{
					XmlElement objElement = objNode as XmlElement;
					if (objElement != null && objElement.Name == CHANNEL_ELEMENT)
					{
						ChannelConfig objChannel = (ChannelConfig)Activator.CreateInstance(objChannelType);
						objChannel.Init(GetChannelArgs(objElement));
						objChannel.LoadXML(objElement);
						m_objChannels.Add(objChannel);
					}
				}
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
