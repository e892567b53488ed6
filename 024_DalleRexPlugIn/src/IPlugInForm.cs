using System;

namespace DalleRex.PlugIn
{
	/// <summary>
	/// A form of a plug-in shown by the host (IHostBI.CreatePlugInForm).
	/// </summary>
	public interface IPlugInForm
	{
		void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
		IPlugBI SourcePlugIn { get; }
		/// <summary>True when the form has done its work in its creation and the host closes it at once.</summary>
		bool CloseAfterCreate { get; }
		PWStatusBarPanel[] StatusBarPanels { get; }
		PWToolBar[] ToolBars { get; }
		PWTabPage[] PropertyPages { get; }
	}
}
