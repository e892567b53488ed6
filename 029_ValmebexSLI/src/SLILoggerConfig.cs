using System;
using System.Xml;
using DalleRex.CommonData;

namespace Valmebex.SLI
{
	/// <summary>
	/// The Standard Logger Interface (SLI) settings of a site: the site ID that names its SLI files. The database
	/// keeps it as the "SLI" section of the site's logger configuration.
	/// </summary>
	public class SLILoggerConfig : LoggerConfig
	{
		//----------------------------------------------------------------
		private const string SECTION = "SLI";
		private string m_sSiteID = "";

		//----------------------------------------------------------------
		/// <summary>An empty configuration, which the database fills from its file.</summary>
		public SLILoggerConfig()
		{
		}

		//----------------------------------------------------------------
		/// <summary>A new configuration of the site, with no site ID.</summary>
		public SLILoggerConfig(PWObject a_objSite)
			: base(a_objSite.Name)
		{
		}

		//----------------------------------------------------------------
		/// <summary>The SLI site ID ("" when none is set).</summary>
		public string SiteID
		{
			get { return m_sSiteID; }
			set { m_sSiteID = value == null ? "" : value; }
		}

		//----------------------------------------------------------------
		public override string GetCustomSectionName()
		{
			return SECTION;
		}

		//----------------------------------------------------------------
		protected override void SaveXMLLoggerConfigSection(XmlElement a_objElement)
		{
			a_objElement.SetAttribute("SiteID", m_sSiteID);
		}

		//----------------------------------------------------------------
		protected override void LoadXMLLoggerConfigSection(XmlElement a_objElement)
		{
			m_sSiteID = GetXMLAttributeString(a_objElement, "SiteID", m_sSiteID);
		}
	}
}
