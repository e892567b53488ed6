/*
 * Keeps application settings as text in an XML document with the root element settings, stored in
 * a per-application folder under the common application data folder and shared through one lazily
 * created instance. The typed Get and Write overloads convert values to and from strings and pass
 * them to the string versions, which address nodes by an XPath relative to the root. Writes create
 * any missing elements along the path and save the file immediately. Setting AppName reloads the
 * document from that application's folder; otherwise the first Get or Write loads it under the
 * default name.
 */
using System;
using System.Xml;
using System.Drawing;
using System.IO;

namespace Valmebex.ATSMS.Remote.Common
{
    public class Settings
    {
        XmlDocument m_XMLDocument = new XmlDocument();
        /// <summary>
        /// Load replaces this with the folder-based path; it is used unchanged only if Load fails
        /// before that assignment.
        /// </summary>
        String m_DocumentPath = @"\Settings.xml";
        String m_AppName = "SMSService";
        /// <summary>
        /// Set only after a successful load, so after a failure the next Get or Write tries to load
        /// again.
        /// </summary>
        bool m_Loaded;


        private Settings()
        {
        }

        #region Simple Singleton Instance
        private static Settings m_Instance = null;
        private static object m_SyncRoot = new object();

        /// <summary>
        /// Double-checked locking creates the instance once, even under concurrent first access.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_Instance == null)
                            m_Instance = new Settings();
                    }
                }
                return m_Instance;
            }
        }
        #endregion

        public String AppName
        {
            get
            {
                return m_AppName;
            }
            set
            {
                // Every assignment reloads, so later reads and writes use the new application's
                // file.
                m_AppName = value;
                Load();
            }
        }

        /// <summary>
        /// Creates the folder if needed; a missing file starts an empty root in memory and is
        /// created on the first Write. On failure it falls back to an empty in-memory root and
        /// reports through ServerPortal.Instance.Error.
        /// </summary>
        private void Load()
        {
            try
            {
                string strFolderLocation = System.IO.Path.Combine(Environment.GetFolderPath(
                                    Environment.SpecialFolder.CommonApplicationData), "Valmebex\\" + m_AppName);

                if (!Directory.Exists(strFolderLocation))
                {
                    Directory.CreateDirectory(strFolderLocation);
                }

                m_DocumentPath = Path.Combine(strFolderLocation, "Settings.xml");

                if (File.Exists(m_DocumentPath))
                {
                    m_XMLDocument.Load(m_DocumentPath);
                }
                else
                {
                    m_XMLDocument.LoadXml("<settings></settings>");
                }

                m_Loaded = true;
            }
            catch(Exception ex)
            {
                m_XMLDocument.LoadXml("<settings></settings>");
                ServerPortal.Instance.Error(ServerMessage.SourceType.Remoting, ex);
            }

        }

        public void Write(String xPath, int value)
        {
            Write(xPath, System.Convert.ToString(value));
        }
        /// <summary>
        /// en-GB formatting writes '.' as the decimal separator, which Get(float) parses back; 2.5
        /// is stored as "2.5".
        /// </summary>
        public void Write(String xPath, float value)
        {
            Write(xPath, System.Convert.ToString(value, System.Globalization.CultureInfo.CreateSpecificCulture("en-GB")));
        }

        /// <summary>
        /// Stored as "width|height"; for example Size(800, 600) becomes "800|600".
        /// </summary>
        public void Write(String xPath, Size value)
        {
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-GB");
            String s = String.Format("{0}|{1}", value.Width.ToString(ci), value.Height.ToString(ci));
            Write(xPath, s);
        }

        public void Write(String xPath, Point value)
        {
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-GB");
            String s = String.Format("{0}|{1}", value.X.ToString(ci), value.Y.ToString(ci));
            Write(xPath, s);
        }

        /// <summary>
        /// Stored as "True" or "False", which Convert.ToBoolean reads back.
        /// </summary>
        public void Write(String xPath, bool value)
        {
            Write(xPath, System.Convert.ToString(value));
        }

        /// <summary>
        /// The path is prefixed with the root, so "SMSMessages/Send/PageSize" selects
        /// "settings/SMSMessages/Send/PageSize"; the whole document is saved after every write.
        /// </summary>
        public void Write(String xPath, String value)
        {
            if (!m_Loaded)
                Load();

            XmlNode node = m_XMLDocument.SelectSingleNode("settings/" + xPath);
            if (node == null)
            {
                node = CreateMissingNode("settings/" + xPath);
            }

            node.InnerText = value;
            m_XMLDocument.Save(m_DocumentPath);
        }

        public int Get(String xPath, int defaultValue)
        {
            // Stored text that is not an integer makes Convert.ToInt32 throw instead of returning
            // the default.
            return System.Convert.ToInt32(Get(xPath, System.Convert.ToString(defaultValue))); ;
        }

        /// <summary>
        /// An empty or missing value, a value without exactly two parts, or an unparsable number
        /// all return the default.
        /// </summary>
        public Size Get(String xPath, Size defaultValue)
        {
            String sSize = Get(xPath, "");
            if (sSize.Length == 0)
            {
                return defaultValue;
            }

            try
            {
                String[] parts = sSize.Split('|');
                if (parts.Length == 2)
                {
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-GB");
                    return new Size(int.Parse(parts[0], ci), int.Parse(parts[1], ci));
                }
            }
            catch
            {
            }
            return defaultValue;
        }

        public Point Get(String xPath, Point defaultValue)
        {
            String sSize = Get(xPath, "");
            if (sSize.Length == 0)
            {
                return defaultValue;
            }

            try
            {
                String[] parts = sSize.Split('|');
                if (parts.Length == 2)
                {
                    System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-GB");
                    return new Point(int.Parse(parts[0],ci), int.Parse(parts[1],ci));
                }
            }
            catch
            {
            }
            return defaultValue;
        }

        public bool Get(String xPath, bool defaultValue)
        {
            return System.Convert.ToBoolean(Get(xPath, System.Convert.ToString(defaultValue)));
        }

        public float Get(String xPath, float defaultValue)
        {
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CreateSpecificCulture("en-GB");
            return System.Convert.ToSingle(Get(xPath, System.Convert.ToString(defaultValue, ci)), ci);
        }

        /// <summary>
        /// Returns the inner text of the first matching node; an element that exists but is empty
        /// returns "" rather than the default.
        /// </summary>
        public String Get(String xPath, String defaultValue)
        {
            if (!m_Loaded)
                Load();


            XmlNode node = m_XMLDocument.SelectSingleNode("settings/" + xPath);
            if (node != null)
                return node.InnerText;
            else
                return defaultValue;

        }


        /// <summary>
        /// Receives the full "settings/..." path. For "settings/SMSMessages/Send/PageSize", the
        /// root already exists; each missing segment is appended to its parent's inner XML, and the
        /// deepest element is returned. Segments must be plain element names, since each one is
        /// written as a tag.
        /// </summary>
        private XmlNode CreateMissingNode(String xPath)
        {
            String[] Nodes = xPath.Split('/');

            String strCurPath = "";
            XmlNode cNode = m_XMLDocument.SelectSingleNode("settings");

            foreach (String node in Nodes)
            {
                strCurPath += node;

                if (m_XMLDocument.SelectSingleNode(strCurPath) == null)
                {
                    cNode.InnerXml = cNode.InnerXml + "<" + node + "></" + node + ">";
                }
                cNode = m_XMLDocument.SelectSingleNode(strCurPath);
                strCurPath += "/";
            }

            return cNode;
        }
    }
}
