using System;
using System.Windows.Forms;

namespace DalleRex.PlugIn
{
	/// <summary>
	/// A menu item that a plug-in puts on the host's main menu, under the menu named by ParentMenuText
	/// (made by the host when the main menu has none of that name).
	/// </summary>
	public class PWMenuItem : MenuItem
	{
		//----------------------------------------------------------------
		private string m_sParentMenuText;
		private IPlugBI m_objOwner;

		//----------------------------------------------------------------
		public PWMenuItem(string a_sText, string a_sParentMenuText, IPlugBI a_objOwner)
			: base(a_sText)
		{
			m_sParentMenuText = a_sParentMenuText;
			m_objOwner = a_objOwner;
			// an unnamed item's name is empty, as on .NET (Mono gives null)
			Name = "";
		}

		//----------------------------------------------------------------
		public string ParentMenuText { get { return m_sParentMenuText; } }
		public IPlugBI Owner { get { return m_objOwner; } }
	}
}
