/*
 * Declares callback types for property changes (marked internal or not), text messages, a message
 * with an upload date, failures reported as exceptions, and plain upload notices.
 */
namespace Valmebex.Logger.XiLog.HW.Properties
{
	using System;
	
	using DalleRex.CommonData;
	using DalleRex.CommonLib;
	
	using Valmebex.Logger;
	using Valmebex.Logger.XiLog.HW.Properties;
	using Valmebex.Logger.Text;

	public delegate void PropertyChanged( bool InternalChange );
	public delegate void MessageEvent( string message );
	public delegate void UploadDate( string message, DateTime dt );
	public delegate void FailEvent( Exception ex );
	public delegate void UploadEvent();

}
