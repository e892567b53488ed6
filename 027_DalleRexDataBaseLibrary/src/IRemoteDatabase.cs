using System;
using System.Xml;

namespace DalleRex.DataBaseLibrary
{
	/// <summary>
	/// A database server that keeps the sites of its clients' logger families and sends SMS for them (the XiLog
	/// server application). Plug-ins get it with the "remotedatabase" command and register with it.
	/// </summary>
	public interface IRemoteDatabaseServer
	{
		/// <summary>Registers the plug-in of a logger family; the server then asks it to program or read back its sites.</summary>
		void Register(IRemoteDatabaseClient a_objClient);
		/// <summary>Sends the text as an SMS to the phone number.</summary>
		void SendSMS(string a_sMessage, string a_sPhoneNumber);
		/// <summary>Keeps the site described by the document (a logger configuration); true when kept.</summary>
		bool SaveSite(XmlDocument a_objSite);
		bool SiteExists(string a_sName);
	}

	/// <summary>
	/// The plug-in of a logger family as a remote database server sees it.
	/// </summary>
	public interface IRemoteDatabaseClient
	{
		string LoggerFamily { get; }
		/// <summary>Opens the programming form for the site described by the document, over a local link or by SMS.</summary>
		bool Program(XmlDocument a_objSite, bool a_bLocal);
		/// <summary>Opens the status form for the site described by the document, over a local link or by SMS.</summary>
		bool Readback(XmlDocument a_objSite, bool a_bLocal);
	}
}
