using System;
using System.Windows.Forms;
using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
	public delegate void PWContextMenuClickedEventHandler(object sender, PWContextMenuClickedEventArgs e);

	/// <summary>
	/// The tree object that a context menu item was clicked on.
	/// </summary>
	public class PWContextMenuClickedEventArgs : EventArgs
	{
		//----------------------------------------------------------------
		private PWObject m_objPWObject;

		//----------------------------------------------------------------
		public PWContextMenuClickedEventArgs(PWObject a_objPWObject)
		{
			m_objPWObject = a_objPWObject;
		}

		//----------------------------------------------------------------
		public PWObject PWObject { get { return m_objPWObject; } }
	}

	/// <summary>
	/// A plug-in's item of the context menu of the host's object tree, shown for objects of ObjectType. The host
	/// sets SelectedObject before it shows the menu; a click raises the handler with that object.
	/// </summary>
	public class PWContextMenuItem : MenuItem
	{
		//----------------------------------------------------------------
		private ObjectType m_eObjectType;
		private IPlugBI m_objOwner;
		private PWContextMenuClickedEventHandler m_objHandler;
		private PWObject m_objSelectedObject;

		//----------------------------------------------------------------
		public PWContextMenuItem(string a_sText, ObjectType a_eObjectType, IPlugBI a_objOwner)
			: this(a_sText, a_eObjectType, a_objOwner, null)
		{
		}

		//----------------------------------------------------------------
		public PWContextMenuItem(string a_sText, ObjectType a_eObjectType, IPlugBI a_objOwner, PWContextMenuClickedEventHandler a_objHandler)
			: base(a_sText)
		{
			m_eObjectType = a_eObjectType;
			m_objOwner = a_objOwner;
			m_objHandler = a_objHandler;
		}

		//----------------------------------------------------------------
		public ObjectType ObjectType { get { return m_eObjectType; } }
		public IPlugBI Owner { get { return m_objOwner; } }

		//----------------------------------------------------------------
		/// <summary>The tree object the menu is shown for; set on this item and its sub-items.</summary>
		public PWObject SelectedObject
		{
			get { return m_objSelectedObject; }
			set
			{
				m_objSelectedObject = value;
				foreach (MenuItem objItem in MenuItems)
				{
					PWContextMenuItem objContextItem = objItem as PWContextMenuItem;
					if (objContextItem != null)
					{
						objContextItem.SelectedObject = value;
					}
				}
			}
		}

		//----------------------------------------------------------------
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (m_objHandler != null)
			{
				m_objHandler(this, new PWContextMenuClickedEventArgs(m_objSelectedObject));
			}
		}
	}
}
