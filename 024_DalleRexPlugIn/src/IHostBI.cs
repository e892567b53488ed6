using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;

namespace DalleRex.PlugIn
{
	/// <summary>
	/// The host program as its plug-ins see it.
	/// </summary>
	public interface IHostBI
	{
		AppInfo GetAppInfo();
		Form MainForm { get; }
		/// <summary>
		/// Asks the plug-in for its form (IPlugBI.CreateForm) and shows it in the main window; the form, or null.
		/// </summary>
		IPlugInForm CreatePlugInForm(IPlugBI a_objPlugIn, int a_iFormID, object a_objData, PlugInFormFlags a_eFlags = PlugInFormFlags.None);
		/// <summary>The open form of that plug-in and form ID, or null.</summary>
		IPlugInForm GetPlugInForm(IPlugBI a_objPlugIn, int a_iFormID);
		/// <summary>
		/// Sends a command to its target: a plug-in by PlugID, "DataBase", or every plug-in when the target is empty.
		/// </summary>
		bool Execute(PlugCmd a_objPlugCmd);
		/// <summary>As Execute; gathers one PlugCmd for every plug-in that handled the command, holding its ArgOut.</summary>
		bool ExecuteReturn(PlugCmd a_objPlugCmd, out ArrayList a_objArgsOut);
		void Message(string a_sMessage);
		void WarningMessage(string a_sMessage);
		void ErrorMessage(string a_sMessage);
		void ErrorMessage(bool a_bShow, string a_sMessage);
		SynchronizationContext GetSynchronizationContext();
	}

	/// <summary>
	/// What the host tells its plug-ins about the application.
	/// </summary>
	public class AppInfo
	{
		/// <summary>The open database (a DalleRex.DataBaseLibrary.DataBase).</summary>
		public object Database;
		/// <summary>The data folder of the database.</summary>
		public string DataFolder;
	}

	/// <summary>How the host shows a plug-in's form.</summary>
	[Flags]
	public enum PlugInFormFlags
	{
		None = 0,
		/// <summary>Shown as a dialog rather than a child window.</summary>
		Modal = 1
	}
}
