/*
 * Exports logging-function data as SLI data files through the host's plug-in interfaces and
 * manages the site IDs those files are named by. A whole-object export first recurses over the
 * selected object with CheckConfig, which checks that every associated site has a stored
 * SLILoggerConfig with a non-empty site ID. If any check fails, nothing is written and the
 * edit-site-IDs form is opened. Otherwise a second recursion loads each logging function's data
 * and writes one file per function. All of this goes through a shared ExportInfo that carries the
 * time window, the database, the running count and the file names used so far.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Globalization;
using DalleRex.CommonLib;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.DataBaseLibrary;
using Valmebex.SLI;

namespace Valmebex.WINSFormat
{
	public class SLIFileExport : IPlugBI, IPlugInFileFormat
	{
		/// <summary>
		/// Looks up menu captions, the display name and message texts by key from the
		/// "Valmebex.WINSFormat.Language" resources in this assembly.
		/// </summary>
		private static ResourceManager resourceManager = new ResourceManager("Valmebex.WINSFormat.Language", Assembly.GetExecutingAssembly());



        #region Internal Classes +++++++++++++++++++++++++++++ 
        /// <summary>
        /// Per-export state passed as the untyped data argument of both recursion passes, so the
        /// callbacks can share the window, the database and the results.
        /// </summary>
        private class ExportInfo
        {
            /// <summary>
            /// Incremented once for each file actually written, then read back by the caller after
            /// the recursion returns.
            /// </summary>
            public int SuccessfulExportCount;
            public DateTime StartTime;
            public DateTime FinishTime;
            public DataBase Database;
            /// <summary>
            /// Base file names already taken in this export run, duplicates included, used to
            /// number later series that would get the same name.
            /// </summary>
            public List<string> FileNames = new List<string>();
        }
        #endregion

        #region IPlugInFileFormat Members +++++++++++++++++++++++++++++ 
        Encoding IPlugInFileFormat.TextEncoding { get; set; }
        #endregion

        #region IPlugBI Members +++++++++++++++++++++++++++++ 
        /// <summary>
        /// The default encoding is later handed to every WINSFile this plug-in writes.
        /// </summary>
        public SLIFileExport()
        {
            ((IPlugInFileFormat)this).TextEncoding = Encoding.Default;
        }
        string IPlugBI.PlugID
		{
			get { return "SLIFileExport"; }
		}
		string IPlugBI.Name
		{
			get { return "Standard Logger Interface (SLI) File Export"; }
		}
		string IPlugBI.Version
		{
			get { return "1.0.0.0"; }
		}
        private IHostBI m_objHost;
        IHostBI IPlugBI.Host
		{
			get { return m_objHost; }
			set { m_objHost = value; }
		}
		bool IPlugBI.Exec(PlugCmd a_objPlugCommand)
		{
			return false;
		}
		bool IPlugBI.Support(string strAction)
		{
			// Indicate which action the plugin can provide
			return false;
		}

		void IPlugBI.Init()
		{

		}

		void IPlugBI.Term()
		{

		}
		//===============================================================================

        enum FormID { EditSiteIDs = 0 };
        /// <summary>
        /// Only FormID.EditSiteIDs (0) builds a form, and any other ID returns null. The form gets
        /// the database, the root object as its only tree root, and objData as the preselected
        /// object, which is null when the form is opened from the menu.
        /// </summary>
        IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData)
		{
            IPlugInForm objPlugInForm = null;
            FormID enFormID = (FormID)iPlugInFormID;
            switch (enFormID)
            {
                case FormID.EditSiteIDs:
                    {
                        DataBase objDatabase = m_objHost.GetAppInfo().Database as DataBase;
                        objPlugInForm = new EditSiteIDForm(this, objDatabase, new PWObject[] { objDatabase.RootPWObject }, objData as PWObject);
                        break;
                    }
            }
            return objPlugInForm;
		}

		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
		{

		}

		PWStatusBarPanel[] IPlugBI.StatusBarPanels
		{
			get { return null; }
		}
		PWToolBar[] IPlugBI.ToolBars
		{
			get { return null; }
		}
		PWMenuItem[] IPlugBI.MenuItems
		{
			get 
            {
                // Each read of this property builds a new menu item and attaches a new click
                // handler.
                PWMenuItem objMenuItem = new PWMenuItem(resourceManager.GetString("srEditSiteIDs"), resourceManager.GetString("srImportExport"), (IPlugBI)this);
                objMenuItem.Click += new EventHandler(mnuEditSiteIDs_Click);


                return new PWMenuItem[] { objMenuItem };
            }
		}
		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerName, PWObject objPWObject)
		{
			return null;
		}
		PWTabPage[] IPlugBI.PropertyPages
		{
			get { return null; }
		}
		#endregion 

		#region IPlugInFileFormat Members +++++++++++++++++++++++++++++ 
        string IPlugInFileFormat.FormatID
		{
			get { return "SLI"; }
		}
		string IPlugInFileFormat.DisplayName
		{
			get { return resourceManager.GetString("srSLIFileFormat"); }
		}

        string[] IPlugInFileFormat.FileExtensions
		{
			get { return null; }
		}
		string IPlugInFileFormat.FileTypeDescription
		{
			get { return ""; }
		}
		ObjectType IPlugInFileFormat.SupportedObjectTypes
		{
			get { return ObjectType.LoggingFunction; }
		}
		void IPlugInFileFormat.GetSettings(XmlElement objXmlElement)
		{
		
		}

		void IPlugInFileFormat.SaveSettings(XmlElement objXmlNode)
		{
		}

		/// <summary>
		/// Base folder that the file name from ExportObject is combined with.
		/// </summary>
		private string m_strOutputPath = @"C:\DalleRex\Export";
		string IPlugInFileFormat.OutputPath
		{
			get { return m_strOutputPath; }
			set { m_strOutputPath = value; }
		}
		bool IPlugInFileFormat.ImportSupport  
		{
			get { return false; }
		}
        LoggingFunction[] IPlugInFileFormat.ImportFile(string strFilename)
		{
			return null;
		}

		bool IPlugInFileFormat.ExportSupport
		{
			get { return true; }
		}
        bool IPlugInFileFormat.EnableAdvancedExportOptions
		{
			get { return false; }
		}

        bool IPlugInFileFormat.EnableMinuteOfDayExportOption
        {
            get { return true; }
        }

        bool IPlugInFileFormat.EnableSelectedLocationExportOption
        {
            get { return true; }
        }
        bool IPlugInFileFormat.EnableFrequencyExportOption
        {
            get { return true; }
        }
       

		bool IPlugInFileFormat.CanExportAll
		{
			get { return false; }
		}
        public static int m_iSiteIDLength = 5;
        void IPlugInFileFormat.ExportAll(PWObject a_PWRoot, IPlugBI objExportPlugIn)
        {

        }

        bool IPlugInFileFormat.CanExport(PWObject a_PWObject)
        {
            return true;
        }
		bool IPlugInFileFormat.UseTimer
		{
			get { return true; }
		}
		string IPlugInFileFormat.ExportTime
		{
			get { return ""; }
		}
        /// <summary>
        /// Supplies a site ID only when an export runs without a database, as with the two-function
        /// ExportObject overload.
        /// </summary>
        public event GetSiteID OnGetSiteID;

		private FileAction m_enFileAction;
		FileAction IPlugInFileFormat.FileActionProperty
		{
			get { return m_enFileAction; }
			set { m_enFileAction = value; }
		}
		DialogResult IPlugInFileFormat.ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport)
		{
            return DialogResult.OK;
		}

		/// <summary>
		/// Returns the number of files written. It returns 0 when a site ID check fails, and also
		/// when every target file already exists.
		/// </summary>
		int IPlugInFileFormat.ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn)
		{
			int iSuccessfulExportCount = 0;
            // The caller's culture is saved so the finally block can restore it even if the export
            // throws.
            CultureInfo objThreadCulture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // en-GB fixes the number and date formatting used while the files are written,
                // whatever culture the user runs.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
                ExportInfo objExportInfo = new ExportInfo();
                objExportInfo.Database = objExportPlugIn.Host.GetAppInfo().Database as DataBase;
                objExportInfo.StartTime = objPWObject.SelectedDataStart;
                objExportInfo.FinishTime = objPWObject.SelectedDataEnd;
                objExportInfo.SuccessfulExportCount = 0;

                // If objPWObject contains sites as its nodes, then check an IDConfig object exists for each of those
                // sites and that the RTU is set with a site ID correctly. If no IDConfig exists, or the RTU
                // site ID is not set, then get the IDConfig manually and set it as requested.
                bool bOk = objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(CheckConfig), objExportInfo) == null;

                // Nothing is written unless every site passed the check.
                if (bOk)
                {
                    // Second pass writes one file per logging function; the count is kept in the shared
                    // ExportInfo because the recursion callback returns no count.
                    objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(ExportObject), objExportInfo);
                    iSuccessfulExportCount += objExportInfo.SuccessfulExportCount;
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = objThreadCulture;
            }

            return iSuccessfulExportCount;
		}
        /// <summary>
        /// Works out the site ID, builds the WINS file for the time window and writes it under a
        /// name made from the site ID and the start date of the readings. A file is counted only
        /// when it is newly written.
        /// </summary>
        private void ExportObject(LoggingFunction objLoggingFunction, object data, PWObject a_objPWObject)
        {
            // A call without an ExportInfo, as from the interface overload, uses a fresh one
            // covering the function's own data range and holding no database.
            ExportInfo objExportInfo = data as ExportInfo;
            if (objExportInfo == null)
            {
                objExportInfo = new ExportInfo();
                objExportInfo.StartTime = objLoggingFunction.DataStart;
                objExportInfo.FinishTime = objLoggingFunction.DataFinish;
            }

            string strSiteID = "";
            if (objExportInfo.Database != null)
            {
                PWObject objSitePWObject = DataBase.GetAssociatedSite(a_objPWObject);
                // A logger with no site, or a site with no stored config, keeps an empty site ID.
                SLILoggerConfig objLoggerConfig = objExportInfo.Database.GetConfigData(objSitePWObject, typeof(SLILoggerConfig)) as SLILoggerConfig;
                if (objLoggerConfig != null)
                {
                    strSiteID = objLoggerConfig.SiteID;
                }
            }
            else if (OnGetSiteID != null)
            {
                // The handler may change strSiteID by reference. With no handler the site ID stays
                // empty.
                OnGetSiteID(ref strSiteID, objLoggingFunction);
            }

            WINSFile objWINSFile = new WINSFile(((IPlugInFileFormat)this).TextEncoding);
            // bReadings decides below whether this name is recorded for duplicate numbering. The
            // file is still written either way.
            bool bReadings = objWINSFile.FromLoggingFunction(objLoggingFunction, objExportInfo.StartTime, objExportInfo.FinishTime);
            objWINSFile.SiteID = strSiteID;
            objWINSFile.Title = "Standard Logger Interface Data File";
            // The flags are combined with bitwise OR into a single value.
            objWINSFile.Flags = (WINSFileDataFlags.Title | WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo | WINSFileDataFlags.SiteNo);

            // Site ID followed by two-digit day, month and year. For example, site "12345" with
            // readings starting 7 March 2024 gives "12345070324". With an empty site ID, only the
            // six date digits remain.
            string strOutputFileName = string.Format("{0}{1}{2}{3}", objWINSFile.SiteID, objWINSFile.ReadingsStart.Day.ToString("00"), objWINSFile.ReadingsStart.Month.ToString("00"), (objWINSFile.ReadingsStart.Year - 2000).ToString("00"));
            strOutputFileName = System.IO.Path.Combine(((IPlugInFileFormat)this).OutputPath, strOutputFileName);
            // A dot before the last three characters turns the year digits into the extension, so
            // "...070324" becomes "...070.324".
            strOutputFileName = strOutputFileName.Insert(strOutputFileName.Length - 3, ".");
            // Another series of the site that starts the same day has the name in this export already: this one
            // gets its number among them before the extension, e.g. "12345070_2.324".
            int iSameName = objExportInfo.FileNames.FindAll(s => s == strOutputFileName).Count;
            // The base name is recorded before any "_n" suffix is added, so later matches count
            // every earlier series that had the same base name.
            if (bReadings)
            {
                objExportInfo.FileNames.Add(strOutputFileName);
            }
            if (iSameName > 0)
            {
                // Length - 4 places the suffix just before the dot. When one earlier match exists,
                // iSameName is 1 and the suffix is "_2".
                strOutputFileName = strOutputFileName.Insert(strOutputFileName.Length - 4, "_" + (iSameName + 1));
            }

            // An existing file is kept and not counted.
            if (!File.Exists(strOutputFileName) && objWINSFile.WriteFile(strOutputFileName, "#0.00;-0.00", false, true))
            {
                // The count lives in ExportInfo because the recursion callbacks return no number.
                objExportInfo.SuccessfulExportCount++;
            }




        }
        void IPlugInFileFormat.ExportObject(EventData evt, Object data)
        {
 
        }

        void IPlugInFileFormat.ExportObject(LoggingFunction lfexistingdata, LoggingFunction lfnewdata, Object data)
        {
            // The new data is preferred, and the existing data is used only when no new function
            // is given. With no PWObject, no site lookup by object is possible here.
            LoggingFunction objLoggingFunction = lfnewdata ?? lfexistingdata;
            ExportObject(objLoggingFunction, data, null);
        }
        private delegate void ShowEditSiteIDsDelegate(PWObject a_objPWObject);
        /// <summary>
        /// Recursion callback for the check pass. It returns the object when its site lacks a site
        /// ID, and returns null for objects with no associated site or with a valid ID.
        /// </summary>
        private PWObject CheckConfig(PWObject a_objPWObject, object a_objExportInfo)
        {
            PWObject objError = null;

            // Locks the plug-in instance so concurrent checks cannot both see the form closed and
            // both open it.
            lock(this)
            {
                PWObject objSitePWObject = DataBase.GetAssociatedSite(a_objPWObject);

                if (objSitePWObject != null)
                {
                    ExportInfo objExportInfo = (ExportInfo)a_objExportInfo;
                    string strSiteID = "";
                    SLILoggerConfig objLoggerConfig = objExportInfo.Database.GetConfigData(objSitePWObject, typeof(SLILoggerConfig)) as SLILoggerConfig;

                    if (objLoggerConfig == null)
                    {
                        // A config made only to supply the site name for the message title. It is
                        // not stored.
                        objLoggerConfig = new SLILoggerConfig(objSitePWObject);
                    }
                    else
                    {
                        strSiteID = objLoggerConfig.SiteID;
                    }
                    if (strSiteID.Length == 0)
                    {
                        // The message and the form appear only when the edit form is not already
                        // open, so a check failing on several sites produces a single prompt.
                        if (m_objHost.GetPlugInForm(this, Convert.ToInt16(FormID.EditSiteIDs)) == null)
                        {
                            // Only show once if the window is not already open. The OK button of the form will call CreatePlugInForm again if we end up throwing up the form, so there
                            // is no need to show this again after showing the form.
                            ModelessMessageBox.Show(resourceManager.GetString("srSiteIDMissing"), resourceManager.GetString("srError") + " - " + objLoggerConfig.SiteName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // Invoke runs the form creation on the main form's UI thread and waits
                            // for it, because this callback may run on another thread.
                            m_objHost.MainForm.Invoke(new ShowEditSiteIDsDelegate(ShowEditSiteIDs), new object[] { a_objPWObject });
                        }
                        // Marked as failed whether or not the prompt was shown. The caller treats
                        // a non-null result from the recursion as a failed check.
                        objError = a_objPWObject;
                    }
                }
            }

            return objError;
        }

        /// <summary>
        /// Opens the edit-site-IDs form, form ID 0, with the failing object preselected.
        /// </summary>
        public void ShowEditSiteIDs(PWObject a_objPWObject)
        {
            m_objHost.CreatePlugInForm(this, 0, a_objPWObject, 0);

        }
        /// <summary>
        /// Recursion callback for the write pass. Only logging-function objects are exported, and
        /// it always returns null, so no object is reported as an error.
        /// </summary>
        private PWObject ExportObject(PWObject a_objPWObject, object a_objExportInfo)
        {
            if (a_objPWObject.DataObjectType == ObjectType.LoggingFunction)
            {
                ExportInfo objExportInfo = (ExportInfo)a_objExportInfo;

                // Objects with no logged data are skipped without counting.
                LoggingFunction objLoggingFunction = objExportInfo.Database.GetLoggedData(a_objPWObject);

                if(objLoggingFunction != null)
                {
                    ExportObject(objLoggingFunction, objExportInfo, a_objPWObject);
                }
            }

            return null;

		}

        void IPlugInFileFormat.CheckAutoExportDates(DateTime a_dtTime, PWObject a_objPWObject)
        {
        }
        #endregion

        #region Menu Commands ++++++++++++++++++++++++++++++++++++++
        /// <summary>
        /// Opens the edit-site-IDs form with no preselected object.
        /// </summary>
        private void mnuEditSiteIDs_Click(object sender, EventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    m_objHost.CreatePlugInForm(this, 0, null, 0);
                }
            }
            catch (Exception er)
            {
                // Any failure while opening the form is rethrown with a localised message, keeping
                // the original exception as the inner exception.
                throw new Exception(resourceManager.GetString("srErrorInitialisingDialog"), er);
            }
        }


        #endregion
    }
}
