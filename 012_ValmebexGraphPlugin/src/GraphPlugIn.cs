using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;

namespace Valmebex.GraphPlugin
{
    /// <summary>
    /// The graph plug-in: an item "Graph" on the context menu of the objects that hold logged data or contain it opens
    /// a window with a GraphHost showing them.
    /// </summary>
    public class GraphPlugIn : IPlugBI
    {
        public const int FORM_GRAPH = 1;

        /// <summary>
        /// The objects that can be graphed: those whose meters and events GraphHost.AddPWObject collects.
        /// </summary>
        private static readonly ObjectType[] GRAPHABLE_TYPES =
        {
            ObjectType.Site, ObjectType.Folder, ObjectType.Front, ObjectType.Submain,
            ObjectType.Logger, ObjectType.Event, ObjectType.Meter, ObjectType.UserData
        };

        private IHostBI m_Host;

        #region IPlugBI Members
        public string PlugID { get { return "GraphPlugin"; } }
        public string Name { get { return Resources.strGraph; } }
        public string Version { get { return "1.0"; } }
        public IHostBI Host
        {
            get { return m_Host; }
            set { m_Host = value; }
        }
        public bool Exec(PlugCmd a_PlugCommand)
        {
            return false;
        }
        public bool Support(string a_Action)
        {
            return false;
        }
        public void Init()
        {
        }
        public void Term()
        {
        }
        /// <summary>
        /// A graph window of the object (a_Data, a PWObject) and what it contains.
        /// </summary>
        public IPlugInForm CreateForm(int a_PlugInFormID, object a_Data)
        {
            return new GraphForm(this, (DataBase)m_Host.GetAppInfo().Database, (PWObject)a_Data);
        }
        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
        }
        public PWStatusBarPanel[] StatusBarPanels { get { return null; } }
        public PWToolBar[] ToolBars { get { return null; } }
        public PWMenuItem[] MenuItems { get { return null; } }
        public PWTabPage[] PropertyPages { get { return null; } }
        public PWContextMenuItem[] ContextMenuItems(string a_LoggerFamily, PWObject a_PWObject)
        {
            PWContextMenuItem[] items = new PWContextMenuItem[GRAPHABLE_TYPES.Length];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new PWContextMenuItem(Resources.strGraph, GRAPHABLE_TYPES[i], this, ContextMenuItem_Clicked);
            }
            return items;
        }
        #endregion

        private void ContextMenuItem_Clicked(object sender, PWContextMenuClickedEventArgs e)
        {
            m_Host.CreatePlugInForm(this, FORM_GRAPH, e.PWObject);
        }
    }

    /// <summary>
    /// The window of a graph: a GraphHost in an ElementHost. Closing it saves the traces whose labels changed.
    /// </summary>
    public class GraphForm : Form, IPlugInForm
    {
        private IPlugBI m_SourcePlugIn;
        private GraphHost m_GraphHost;

        public GraphForm(IPlugBI a_SourcePlugIn, DataBase a_Database, PWObject a_PWObject)
        {
            m_SourcePlugIn = a_SourcePlugIn;
            m_GraphHost = new GraphHost(a_Database);
            Text = Resources.strGraph + " - " + a_PWObject.FullName;
            Size = new System.Drawing.Size(900, 600);
            ElementHost elementHost = new ElementHost();
            elementHost.Dock = DockStyle.Fill;
            elementHost.Child = m_GraphHost;
            Controls.Add(elementHost);
            m_GraphHost.AddPWObject(a_PWObject);
            FormClosing += delegate { m_GraphHost.SaveAll(); };
        }

        public GraphHost GraphHost { get { return m_GraphHost; } }

        #region IPlugInForm Members
        public void ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
        }
        public IPlugBI SourcePlugIn { get { return m_SourcePlugIn; } }
        public bool CloseAfterCreate { get { return false; } }
        public PWStatusBarPanel[] StatusBarPanels { get { return null; } }
        public PWToolBar[] ToolBars { get { return null; } }
        public PWTabPage[] PropertyPages { get { return null; } }
        #endregion
    }
}
