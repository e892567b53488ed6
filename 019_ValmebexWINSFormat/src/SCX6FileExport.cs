/*
 * Exports logging readings as WINS files under the SCX6 format, with flow channels in the units
 * chosen in the advanced dialog and the site name replaced by the logger's phone number. The
 * tree-level ExportObject switches the thread culture to en-GB, packs the database, time window
 * and a success counter into an ExportInfo, and walks the object tree. For each logging-function
 * node, the private handler loads logged data and hands it, with the parent's phone number, to the
 * main ExportObject, which builds, names and writes the file. m_objSCX6Settings is shared with
 * SCX6AdvancedSetupForm, so a choice made there applies to the exports that follow.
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
	public class SCX6FileExport : IPlugInFileFormat
	{
		private static ResourceManager resourceManager	= new ResourceManager("Valmebex.WINSFormat.Language",Assembly.GetExecutingAssembly());
		public event GetLoggerConfig OnGetLoggerConfig;
		/// <summary>
		/// This same instance is passed to the advanced dialog, which writes FlowUnits into it;
		/// exports read it when choosing flow units.
		/// </summary>
		private SCX6Settings m_objSCX6Settings = new SCX6Settings();
		private string	m_strOutputPath				= @"C:\DalleRex\Export";
		private FileAction m_enFileAction;

		public SCX6FileExport()
		{
			((IPlugInFileFormat)this).TextEncoding	=	System.Text.Encoding.Default;
		}

		#region IPlugInFileFormat Members
		public delegate LoggerConfig GetLoggerConfig(LoggingFunction lf);

		#region Properties

		System.Text.Encoding IPlugInFileFormat.TextEncoding
		{
			set; get;
		}
		string IPlugInFileFormat.FormatID
		{
			get {return "SCX6";}
		}
		string IPlugInFileFormat.DisplayName
		{
			get {return (resourceManager.GetString("srSCX6 File Format"));}
		}
		string[] IPlugInFileFormat.FileExtensions
		{
			// No extensions are offered; exported files get ".prn" appended directly.
			get {return null;}
		}
		string IPlugInFileFormat.FileTypeDescription
		{
			get { return ""; }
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
			get {return true;}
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
		#endregion

		#region Methods

        /// <summary>
        /// The dialog edits m_objSCX6Settings in place, so an OK result takes effect on the next
        /// export.
        /// </summary>
        DialogResult IPlugInFileFormat.ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport)
        {
            SCX6AdvancedSetupForm f = new SCX6AdvancedSetupForm(this, ref m_objSCX6Settings);
            return f.ShowDialog(objOwner); 
        }
        
        int IPlugInFileFormat.ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn)
		{
			int iSuccessfulExports = 0;
			CultureInfo objCI = Thread.CurrentThread.CurrentCulture;
			try
			{
				// The caller's culture saved above is restored in the finally block even if the
				// walk throws.
				Thread.CurrentThread.CurrentCulture	= new System.Globalization.CultureInfo("en-GB");
				ExportInfo	objExportInfo				= new ExportInfo();
				objExportInfo.Database					= objExportPlugIn.Host.GetAppInfo().Database	as DataBase;
				objExportInfo.StartTime					= objPWObject.SelectedDataStart;
				objExportInfo.FinishTime				= objPWObject.SelectedDataEnd;
				objExportInfo.SuccessfulExportCount		= 0;

				objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(ExportObject), objExportInfo);

				iSuccessfulExports						+= objExportInfo.SuccessfulExportCount;
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = objCI;
			}
			return iSuccessfulExports;
		}
		void IPlugInFileFormat.ExportObject(EventData evt, object data)
		{
		}
		void IPlugInFileFormat.ExportObject(LoggingFunction lfexistingdata, LoggingFunction lfnewdata, object data)
		{
			LoggingFunction lf	= (lfnewdata == null) ? lfexistingdata : lfnewdata;

			ExportInfo objExportInfo	= (ExportInfo)data;

			// The phone number comes from the parent of the ExportInfo's current object, so data
			// must be an ExportInfo with that object set and parented.
			ExportObject(lf, data, objExportInfo.currentPWObject.Parent.PhoneNumber);
		}
		//main data export
        private void ExportObject(LoggingFunction objLoggingFunction, object data, string phonenumber)
        {
            ExportInfo objExportInfo = data as ExportInfo;
            if(objExportInfo == null)
            {
                objExportInfo = new ExportInfo();
                objExportInfo.StartTime = objLoggingFunction.DataStart;
                objExportInfo.FinishTime = objLoggingFunction.DataFinish;
            }
            // Only logging readings are written; any other readings type produces no file and no
            // count.
            if (objLoggingFunction.ReadingsType == ReadingsTypeEnum.rtLogging)
            {
                WINSFile objWINS = new WINSFile(((IPlugInFileFormat)this).TextEncoding);

                objWINS.AutoNumberChannels = false;
                // Flow functions use the units from the settings (default duFlow); every other
                // type keeps its own data units.
                objWINS.FromLoggingFunction(objLoggingFunction, objExportInfo.StartTime, objExportInfo.FinishTime, -1, (objLoggingFunction.Type == LoggingFunctionEnum.lfFlow ? m_objSCX6Settings.FlowUnits : objLoggingFunction.DataUnits));
                ChannelData ch = (ChannelData)objWINS.Channels[0];
                objWINS.Title	= resourceManager.GetString("srWaterIndustryStandardFile");

                //fix for 00000 phone number coming out for CMU/RDMS jobs if no phonenumber set
                string strPhone = "";
				if(phonenumber != null)
                {
					strPhone = phonenumber;
                }

                // A leading UK country code becomes a trunk zero: "+44123" and "44123" both turn
                // into "0123".
                if (strPhone.StartsWith("+44"))
                {
					strPhone = "0" + strPhone.Substring(3);
                }
                else if(strPhone.StartsWith("44"))
                {
					strPhone= "0" + strPhone.Substring(2);
                }

				// A null or empty phone leaves the site name that FromLoggingFunction set.
				if(strPhone.Length > 0)
                {
					objWINS.SiteName = strPhone;
                }

                objWINS.Flags	=			WINSFileDataFlags.Title
                                        |	WINSFileDataFlags.Site
                                        |	WINSFileDataFlags.ChannelDesc
                                        |	WINSFileDataFlags.TimeInfo;

                // Only the date goes into the name: " - " then a four-digit year and two-digit
                // month and day; for example, day 5 gives "05".
                string strDate= string.Format(" - {0:D4}{1:D2}{2:D2}",
                                                objWINS.ReadingsStart.Year,
                                                objWINS.ReadingsStart.Month,
                                                objWINS.ReadingsStart.Day );
                // The file name uses the logging function's own site name, not the phone number
                // written into the file, plus a fixed ".prn" extension.
                string strFileName		= System.IO.Path.Combine(((IPlugInFileFormat)this).OutputPath, objLoggingFunction.SiteName + " - " + objLoggingFunction.FullDescription + strDate + ".prn");

                // The count rises only when WriteFile reports success.
                if(objWINS.WriteFile(strFileName,	"") == true)
                    objExportInfo.SuccessfulExportCount++;
            }
		}

		void IPlugInFileFormat.CheckAutoExportDates(DateTime a_dtTime, PWObject a_objPWObject)
		{
			
		}
		#endregion

		/// <summary>
		/// Skips nodes that are not logging functions or have no logged data; the state is cast
		/// directly, so it must be an ExportInfo. Config data for the node is requested before the
		/// export runs.
		/// </summary>
		private PWObject ExportObject(PWObject a_objPWObject, object a_objExportInfo)
		{
			if(a_objPWObject.DataObjectType == ObjectType.LoggingFunction)
			{
				ExportInfo objExportInfo	= (ExportInfo)a_objExportInfo;

				LoggingFunction lf	= objExportInfo.Database.GetLoggedData(a_objPWObject);

				if(lf != null)
				{
					objExportInfo.Database.GetConfigData(a_objPWObject, false);
					this.ExportObject(lf, objExportInfo, a_objPWObject.Parent.PhoneNumber);
				}
			}

			return null;
		}
		#endregion
	}

    /// <summary>
    /// Export options edited in the advanced dialog; FlowUnits starts as duFlow.
    /// </summary>
    public class SCX6Settings
    {
        private DataUnitsEnum m_FlowUnits = DataUnitsEnum.duFlow;

        public DataUnitsEnum FlowUnits
        {
            get { return m_FlowUnits; }
            set { m_FlowUnits = value; }
        }
    }
}
