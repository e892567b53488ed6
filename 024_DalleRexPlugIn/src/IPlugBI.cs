using System;
using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
	/// <summary>
	/// A plug-in of the host program. The host creates one instance of each plug-in class, sets Host, calls Init,
	/// puts its menu items, tool bars, status panels, context menus and property pages on the main window and
	/// routes commands to it through Exec.
	/// </summary>
	public interface IPlugBI
	{
		string PlugID { get; }
		string Name { get; }
		string Version { get; }
		IHostBI Host { get; set; }
		/// <summary>Answers a command; true when the plug-in handled it.</summary>
		bool Exec(PlugCmd a_objPlugCommand);
		/// <summary>True when the plug-in supports the action, such as "$nativeimport".</summary>
		bool Support(string a_sAction);
		void Init();
		void Term();
		IPlugInForm CreateForm(int a_iPlugInFormID, object a_objData);
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWMenuItem[] MenuItems { get; }
		PWContextMenuItem[] ContextMenuItems(string a_sLoggerFamily, PWObject a_objPWObject);
		PWTabPage[] PropertyPages { get; }
	}
}
