/*
 * Argument types and handler signatures for events about the object tree: a removed object, a
 * renamed object with its former name, and an object whose data was stored. The rename and update
 * arguments extend the base argument, so code written for the base can read the object of any of
 * them.
 */
using System;
using DalleRex.CommonData;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// The three delegates share the sender-and-arguments shape of .NET events; only the argument
	/// type differs, and each handler receives the object through the PWObject property of the
	/// base.
	/// </summary>
	public delegate void RemovePWObjectEventHandler(object sender, PWObjectEventArgs e);
	public delegate void RenamePWObjectEventHandler(object sender, RenamePWObjectEventArgs e);
	public delegate void ExportDataPostPWObjectCreationEventHandler(object sender, UpdatePWObjectEventArgs e);

	/// <summary>
	/// The object of the tree that a database event is about.
	/// </summary>
	public class PWObjectEventArgs : EventArgs
	{
		//----------------------------------------------------------------
		private PWObject m_objPWObject;

		//----------------------------------------------------------------
		public PWObjectEventArgs(PWObject a_objPWObject)
		{
			m_objPWObject = a_objPWObject;
		}

		//----------------------------------------------------------------
		public PWObject PWObject { get { return m_objPWObject; } }
	}

	/// <summary>
	/// A renamed object and its name before.
	/// </summary>
	public class RenamePWObjectEventArgs : PWObjectEventArgs
	{
		//----------------------------------------------------------------
		private string m_sOldName;

		//----------------------------------------------------------------
		public RenamePWObjectEventArgs(PWObject a_objPWObject, string a_sOldName)
			: base(a_objPWObject)
		{
			m_sOldName = a_sOldName;
		}

		//----------------------------------------------------------------
		public string OldName { get { return m_sOldName; } }
	}

	/// <summary>
	/// An object whose data was stored.
	/// </summary>
	public class UpdatePWObjectEventArgs : PWObjectEventArgs
	{
		//----------------------------------------------------------------
		public UpdatePWObjectEventArgs(PWObject a_objPWObject)
			: base(a_objPWObject)
		{
		}
	}
}
