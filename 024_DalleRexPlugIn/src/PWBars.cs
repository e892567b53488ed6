using System;
using System.Windows.Forms;

namespace DalleRex.PlugIn
{
	/// <summary>A plug-in's tool bar, docked on the host's main window.</summary>
	public class PWToolBar : ToolStrip
	{
	}

	/// <summary>A plug-in's panel of the host's status bar.</summary>
	public class PWStatusBarPanel : ToolStripStatusLabel
	{
	}

	/// <summary>
	/// A plug-in's page of the host's settings dialog: a tab holding the plug-in's control.
	/// </summary>
	public class PWTabPage : TabPage
	{
		//----------------------------------------------------------------
		private IPlugBI m_objOwner;
		private Control m_objControl;

		//----------------------------------------------------------------
		public PWTabPage(string a_sText, IPlugBI a_objOwner, Control a_objControl)
			: base(a_sText)
		{
			m_objOwner = a_objOwner;
			m_objControl = a_objControl;
			if (a_objControl != null)
			{
				a_objControl.Dock = DockStyle.Fill;
				Controls.Add(a_objControl);
			}
		}

		//----------------------------------------------------------------
		public IPlugBI Owner { get { return m_objOwner; } }
		public Control Control { get { return m_objControl; } }
	}

	/// <summary>
	/// Passed to ApplyProperties when the user accepts the settings dialog.
	/// </summary>
	public class PlugInPropertiesEventArgs : EventArgs
	{
	}
}
