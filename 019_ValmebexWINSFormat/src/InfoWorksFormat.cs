/*
 * Exports logged data as WINS-style text files, one per logging function, and offers no import.
 * The tree-level ExportObject switches the thread culture to en-GB and packs the database, the
 * selected time window and a success counter into an ExportInfo. It then walks the object tree,
 * where the private handler loads logged data for each logging-function node and passes it to the
 * per-function ExportObject. That method builds a WINSFile, names it from the site and
 * description, and writes it into OutputPath. The counter in the shared ExportInfo is what the
 * tree-level call returns.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Threading;
using System.Data.OleDb;
using System.Resources;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;

using DalleRex;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;

namespace Valmebex.WINSFormat
{
	public class InfoWorksFormat : IPlugInFileFormat
	{
		/// <summary>
		/// Shared by all instances; supplies the localized display name and file type description
		/// from the Language resources of this assembly.
		/// </summary>
		private static ResourceManager resourceManager = new ResourceManager("Valmebex.WINSFormat.Language", Assembly.GetExecutingAssembly());
		private bool	m_bDateStamp;						//must date sored be added to file name
		/// <summary>
		/// Default export folder, replaced through OutputPath and combined with every generated
		/// file name.
		/// </summary>
		private string	m_strOutputPath = @"C:\DalleRex\Export";
		public static string DefaultExtension = ("prn");
		private FileAction m_enFileAction;
		
		/// <summary>
		/// Encoding.Default is handed to each WINSFile this instance creates unless a caller
		/// changes TextEncoding.
		/// </summary>
		public InfoWorksFormat()
		{
			((IPlugInFileFormat)this).TextEncoding	=	System.Text.Encoding.Default;
		}

		#region IPlugInFileFormat Members

		System.Text.Encoding IPlugInFileFormat.TextEncoding
		{
			set; get;
		}
		string IPlugInFileFormat.FormatID
		{
			get {return "InfoWorks";}
		}
		string IPlugInFileFormat.DisplayName
		{
			get {return (resourceManager.GetString("srInfoWorksFileFormat"));}
		}
		string[] IPlugInFileFormat.FileExtensions
		{
			// The first entry, ".prn", is the extension appended to exported file names.
			get {return new string[]{	".prn",
										".wins",
										".csv"	};}
		}
		string IPlugInFileFormat.FileTypeDescription
		{
			get { return resourceManager.GetString("srInfoWorksFiles"); }
		}
		ObjectType IPlugInFileFormat.SupportedObjectTypes
		{
			get { return ObjectType.LoggingFunction;}
		}
		void IPlugInFileFormat.GetSettings(XmlElement objXmlElement)
		{
		}
		void IPlugInFileFormat.SaveSettings(XmlElement objXmlNode)
		{
		}
		string IPlugInFileFormat.OutputPath
		{
			set{ m_strOutputPath = value;}
			get {return (m_strOutputPath);}
		}
		bool IPlugInFileFormat.ImportSupport
		{
			get {return (false);}
		}
		LoggingFunction[] IPlugInFileFormat.ImportFile(String strFilename)
		{
			return (null);
		}
		bool IPlugInFileFormat.ExportSupport
		{
			get { return true;}
		}
		bool IPlugInFileFormat.EnableAdvancedExportOptions
		{
			get {return false;}
		}
		bool IPlugInFileFormat.EnableMinuteOfDayExportOption
		{
			get {return true;}
		}
		bool IPlugInFileFormat.EnableSelectedLocationExportOption
		{
			get {return true;}
		}
		bool IPlugInFileFormat.EnableFrequencyExportOption
		{
			get {return true;}
		}
		bool IPlugInFileFormat.CanExportAll
		{
			get {return false;}
		}
		void IPlugInFileFormat.ExportAll(PWObject a_PWRoot, IPlugBI objExportPlugIn)
		{
		}
		bool IPlugInFileFormat.CanExport(PWObject a_PWObject)
		{
			return true;
		}
		bool IPlugInFileFormat.UseTimer
		{
			get {return true;}
		}
		string IPlugInFileFormat.ExportTime
		{
			get {return "";}
		}
		FileAction IPlugInFileFormat.FileActionProperty
		{
			get {return m_enFileAction;}
			set {m_enFileAction = value;}
		}
		DialogResult IPlugInFileFormat.ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport)
		{
			return DialogResult.OK;
		}
		int IPlugInFileFormat.ExportObject(PWObject a_objPWObject, IPlugBI a_objExportPlugIn)
		{
			int iSuccessfulExports = 0;
			// The caller's culture is captured so the finally block can put it back even if the
			// walk throws; meanwhile culture-sensitive formatting on this thread follows en-GB
			// conventions.
			CultureInfo objCI = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture	= new System.Globalization.CultureInfo("en-GB");

                ExportInfo objExportInfo = new ExportInfo();
				objExportInfo.Database	= a_objExportPlugIn.Host.GetAppInfo().Database	as DataBase;
				objExportInfo.StartTime	= a_objPWObject.SelectedDataStart;
				objExportInfo.FinishTime= a_objPWObject.SelectedDataEnd;
				objExportInfo.SuccessfulExportCount = 0;
				
				// Every node in the subtree reaches the private handler with the same ExportInfo,
				// so all files add to one counter.
				a_objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(this.ExportObject), objExportInfo);

				iSuccessfulExports+= objExportInfo.SuccessfulExportCount;
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = objCI;
			}
			return iSuccessfulExports;
		}
		void IPlugInFileFormat.ExportObject(DalleRex.CommonData.EventData evt, object data)
		{
		}
		void IPlugInFileFormat.ExportObject(DalleRex.CommonData.LoggingFunction lfexistingdata, DalleRex.CommonData.LoggingFunction lfnewdata, object data)
		{
			// New data wins when present; otherwise the existing data is exported.
			DalleRex.CommonData.LoggingFunction lf	= (lfnewdata == null) ? lfexistingdata : lfnewdata;

			ExportInfo objExportInfo	= data as ExportInfo;
			// Without an ExportInfo the window falls back to the function's own data start and
			// finish, and the success count lands on this local object, so no caller sees it.
			if(objExportInfo == null)
			{
				objExportInfo	= new ExportInfo();
				objExportInfo.StartTime	= lf.DataStart;
				objExportInfo.FinishTime= lf.DataFinish;
			}
			WINSFile objWINS = new WINSFile(((IPlugInFileFormat)this).TextEncoding);

            objWINS.FromLoggingFunction(lf, objExportInfo.StartTime, objExportInfo.FinishTime);
			objWINS.Flags	=			WINSFileDataFlags.Title 
									|	WINSFileDataFlags.Site 
									|	WINSFileDataFlags.ChannelDesc 
									|	WINSFileDataFlags.TimeInfo;
			
			// Yields a space followed by the readings start as a four-digit year and two-digit
			// month, day, hour, minute and second; for example, month 3 gives "03".
			string strDate= string.Format(" {0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}",
											objWINS.ReadingsStart.Year,
											objWINS.ReadingsStart.Month,
											objWINS.ReadingsStart.Day,
											objWINS.ReadingsStart.Hour,
											objWINS.ReadingsStart.Minute,
											objWINS.ReadingsStart.Second);
			string strFileName;
			string fileExt	= ((IPlugInFileFormat)this).FileExtensions[ 0 ];
			// The name is "Site - Description", then the stamp when m_bDateStamp is set, then
			// ".prn".
			if(m_bDateStamp)
				strFileName		= System.IO.Path.Combine(((IPlugInFileFormat)this).OutputPath, lf.SiteName + " - " +lf.FullDescription + strDate + fileExt);
			else
				strFileName		= System.IO.Path.Combine(((IPlugInFileFormat)this).OutputPath, lf.SiteName + " - " +lf.FullDescription + fileExt);

			// Only a true result from WriteFile counts as a successful export.
			if(objWINS.WriteFile(strFileName,	"", true, true) == true)
				objExportInfo.SuccessfulExportCount++;
		}
		void IPlugInFileFormat.CheckAutoExportDates(DateTime a_dtTime, PWObject a_objPWObject)
		{
			
		}
		#endregion

		/// <summary>
		/// State shared across one tree walk: the database to read from, the time window applied to
		/// every file, and the running success count.
		/// </summary>
		private class ExportInfo
		{
			public int				SuccessfulExportCount;
			public DateTime			StartTime;
			public DateTime			FinishTime;
			public DataBase			Database;
		}

		/// <summary>
		/// Skips nodes that are not logging functions or have no logged data; the state is cast
		/// directly, so it must be an ExportInfo. Passing null as existing data makes the
		/// per-function export use the loaded data.
		/// </summary>
		private PWObject ExportObject(PWObject a_objPWObject, object a_objExportInfo)
		{
			if(a_objPWObject.DataObjectType == ObjectType.LoggingFunction)
			{
				ExportInfo objExportInfo	= (ExportInfo)a_objExportInfo;

				LoggingFunction lf	= objExportInfo.Database.GetLoggedData(a_objPWObject);

				if(lf != null)
				{
					((IPlugInFileFormat)this).ExportObject(null, lf, objExportInfo);
				}
			}

			return null;
		}
	}
}
