using System;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;

namespace Valmebex.DerivedSite
{
	/// <summary>
	/// Joins the derived-site editor to the host: "New derived site" on the Tools menu and on the context menu of a
	/// group or site of the tree (the group of the new site), "Edit derived site" on the context menu of a derived
	/// site.
	/// </summary>
	public class DerivedSitePlugIn : IPlugBI
	{
		private IHostBI						m_Host;

		public string PlugID { get { return "DerivedSite"; } }
		public string Name { get { return DerivedSiteView.GetResourceManager().GetString("srDerivedSite"); } }
		public string Version { get { return "1.0"; } }
		public IHostBI Host { get { return m_Host; } set { m_Host = value; } }

		public PWMenuItem[] MenuItems
		{
			get
			{
				PWMenuItem menuItem = new PWMenuItem(DerivedSiteView.GetResourceManager().GetString("srNewDerivedSite"), "&Tools", this);
				menuItem.Click += delegate { ShowEditor(null, true); };
				return new PWMenuItem[] { menuItem };
			}
		}

		public PWContextMenuItem[] ContextMenuItems(string loggerFamily, PWObject pwObject)
		{
			if (pwObject.DataObjectType == ObjectType.ePWObject_DerivedSite)
			{
				return new PWContextMenuItem[] { new PWContextMenuItem(DerivedSiteView.GetResourceManager().GetString("srEditDerivedSite"), pwObject.DataObjectType, this, delegate(object sender, PWContextMenuClickedEventArgs e) { ShowEditor(e.PWObject, false); }) };
			}
			if (pwObject.DataObjectType == ObjectType.GROUP || pwObject.DataObjectType == ObjectType.SUBGROUP)
			{
				return new PWContextMenuItem[] { new PWContextMenuItem(DerivedSiteView.GetResourceManager().GetString("srNewDerivedSite"), pwObject.DataObjectType, this, delegate(object sender, PWContextMenuClickedEventArgs e) { ShowEditor(e.PWObject, true); }) };
			}
			return null;
		}

		/// <summary>
		/// Opens the editor on the derived site, or on a new derived site in the group (none when null).
		/// </summary>
		public void ShowEditor(PWObject pwObject, bool bNew)
		{
			// the editor opens as a child window of the main window of this host
			DerivedSite.M_AppMainForm = m_Host.MainForm;
			DerivedSiteView.ShowInstance((DataBase) m_Host.GetAppInfo().Database, pwObject, m_Host, bNew);
		}

		public bool Exec(PlugCmd plugCommand) { return false; }
		public bool Support(string action) { return false; }
		public void Init() { }
		public void Term() { }
		public IPlugInForm CreateForm(int plugInFormID, object data) { return null; }
		public void ApplyProperties(object sender, PlugInPropertiesEventArgs e) { }
		public PWStatusBarPanel[] StatusBarPanels { get { return null; } }
		public PWToolBar[] ToolBars { get { return null; } }
		public PWTabPage[] PropertyPages { get { return null; } }
	}
}
