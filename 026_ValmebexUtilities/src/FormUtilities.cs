using System;
using System.Reflection;
using System.Windows.Forms;

namespace Valmebex.Utilities
{
	/// <summary>
	/// Helpers for forms and their controls.
	/// </summary>
	public class FormUtilities
	{
		//----------------------------------------------------------------
		/// <summary>
		/// Attaches a handler to the named event of a control and of every control inside it, so that, for example,
		/// a KeyDown handler hears keys wherever the focus is. A null control or a control without that event is
		/// passed over.
		/// </summary>
		public static void RecursiveEventAssign(Control a_objControl, string a_sEventName, Delegate a_objHandler)
		{
			if (a_objControl != null)
			{
				EventInfo objEvent = a_objControl.GetType().GetEvent(a_sEventName);
				if (objEvent != null)
				{
					objEvent.AddEventHandler(a_objControl, a_objHandler);
				}
				foreach (Control objChild in a_objControl.Controls)
				{
					RecursiveEventAssign(objChild, a_sEventName, a_objHandler);
				}
			}
		}
	}
}
