using System;
using System.Collections;
using System.IO;
using System.Xml;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// The stored configuration of a derived site: its name and group, its source flows, whether it has a
	/// cumulative flow, and how the gaps of its flow are filled. The configuration is the file "derivedsite.xml"
	/// in the folder of the site.
	/// </summary>
	public class DerivedSiteSkeleton
	{
		//----------------------------------------------------------------
		public const string CONFIG_FILE = "derivedsite.xml";

		protected bool m_bIncludeCumulative;
		protected string m_Name = "";
		protected DataBase m_DataBase;
		protected PWObject m_PWObjectSite;
		protected PWObject m_PWObjectGroup;
		protected ArrayList m_SourceLoggingFunctionSkeletons = new ArrayList();
		protected GapFillMethod m_GapFillMethod = new GapFillMethod(GapFillMethod.eType.eNone);

		//----------------------------------------------------------------
		protected DerivedSiteSkeleton()
		{
		}

		//----------------------------------------------------------------
		/// <summary>
		/// A new derived site in the group a_objPWObject (the root when null), or the stored derived site
		/// a_objPWObject, whose configuration is loaded.
		/// </summary>
		public DerivedSiteSkeleton(DataBase a_objDataBase, PWObject a_objPWObject, bool a_bNew)
		{
			m_DataBase = a_objDataBase;
			if (a_bNew)
			{
				m_PWObjectGroup = a_objPWObject;
			}
			else
			{
				m_PWObjectSite = a_objPWObject;
				m_PWObjectGroup = a_objPWObject.Parent;
				m_Name = a_objPWObject.Name;
				LoadConfig();
			}
		}

		//----------------------------------------------------------------
		public string Name
		{
			get { return m_Name; }
		}

		//----------------------------------------------------------------
		public bool IncludeCumulative
		{
			get { return m_bIncludeCumulative; }
		}

		//----------------------------------------------------------------
		public GapFillMethod GetGapFillMethod()
		{
			return m_GapFillMethod;
		}

		//----------------------------------------------------------------
		/// <summary>Reads the stored configuration of the site; a site without one has no sources.</summary>
		protected virtual void LoadConfig()
		{
			m_SourceLoggingFunctionSkeletons.Clear();
			string sFile = Path.Combine(m_DataBase.GetDirectoryPath(m_PWObjectSite), CONFIG_FILE);
			if (!File.Exists(sFile))
			{
				return;
			}
			XmlDocument objDocument = new XmlDocument();
			objDocument.Load(sFile);
			XmlElement objRoot = objDocument.DocumentElement;
			m_bIncludeCumulative = bool.Parse(objRoot.GetAttribute("IncludeCumulative"));
			XmlElement objGapFill = objRoot["GapFill"];
			if (objGapFill != null)
			{
				m_GapFillMethod = GapFillMethod.Load(objGapFill);
			}
			foreach (XmlElement objSource in objRoot.GetElementsByTagName("Source"))
			{
				m_SourceLoggingFunctionSkeletons.Add(new LoggingFunctionSkeleton(m_DataBase, objSource.GetAttribute("SiteName"), objSource.GetAttribute("Name"),
					(LoggingFunctionSkeleton.eType)Enum.Parse(typeof(LoggingFunctionSkeleton.eType), objSource.GetAttribute("Type"))));
			}
		}

		//----------------------------------------------------------------
		/// <summary>Writes the configuration into the folder of the site.</summary>
		public virtual void SaveConfig()
		{
			XmlDocument objDocument = new XmlDocument();
			XmlElement objRoot = (XmlElement)objDocument.AppendChild(objDocument.CreateElement("DerivedSite"));
			objRoot.SetAttribute("IncludeCumulative", m_bIncludeCumulative.ToString());
			m_GapFillMethod.Save((XmlElement)objRoot.AppendChild(objDocument.CreateElement("GapFill")));
			foreach (LoggingFunctionSkeleton objSkeleton in m_SourceLoggingFunctionSkeletons)
			{
				XmlElement objSource = (XmlElement)objRoot.AppendChild(objDocument.CreateElement("Source"));
				objSource.SetAttribute("SiteName", objSkeleton.m_SiteName);
				objSource.SetAttribute("Name", objSkeleton.m_Name);
				objSource.SetAttribute("Type", objSkeleton.m_eType.ToString());
			}
			objDocument.Save(Path.Combine(m_DataBase.GetDirectoryPath(m_PWObjectSite), CONFIG_FILE));
		}

		//----------------------------------------------------------------
		/// <summary>Removes the stored links of the site to its source flows (they are written again by SaveConfig).</summary>
		protected void RemoveLinks(PWObject a_objSite)
		{
			File.Delete(Path.Combine(m_DataBase.GetDirectoryPath(a_objSite), CONFIG_FILE));
		}
	}
}
