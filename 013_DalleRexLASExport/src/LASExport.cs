/*
 * Exports logged data from the host's object tree as LAS text files; import is not offered. The
 * public ExportObject walks an object with RecurseObjects and pulls each logging function's data
 * from the host database. It hands that data to the interface ExportObject, which keeps only
 * 15-minute data and lets LASFile append it. An ExportInfo carries the database, the time window
 * and a running count through the walk. GetSettings must run before ExportSupport is read, since
 * reading ExportSupport is what loads the permitted site list that LASFile checks.
 */
using System;
using System.Collections;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using System.Xml;
using System.Resources;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Text;
using DalleRex.DataBaseLibrary;

namespace DalleRex.LASExport
{
    public class LASExport : IPlugInFileFormat
    {
        //Language support:
        static ResourceManager m_objResourceManager = new ResourceManager("LASFormat.Language", System.Reflection.Assembly.GetAssembly(typeof(LASExport)));
        // Export Variables
        private ArrayList m_arlExportedSiteNames = new ArrayList();
        private FileAction m_enFileAction;
        /// <summary>
        /// LASFile joins this value straight onto its fixed file names.
        /// </summary>
        private String m_strOutputPath = @"C:\DalleRex\Export";

        public LASExport()
        {
            ((IPlugInFileFormat)this).TextEncoding = System.Text.Encoding.Default;
        }

        System.Text.Encoding IPlugInFileFormat.TextEncoding
        {
            get;
            set;
        }

        public string FormatID
        {
            get
            {
                return "Geremi";
            }
        }

        public string DisplayName
        {
            get
            {
                // If the lookup throws, the fixed English name below is returned instead.
                try
                {
                    return m_objResourceManager.GetString("srLASFormat");
                }
                catch (Exception)
                { }

                return "LAS Format";
            }
        }

        public string[] FileExtensions
        {
            get
            {
                return new string[] { LASFile.LAS_EXT };
            }
        }

        public string FileTypeDescription
        {
            get
            {
                // Unlike DisplayName, a failed lookup here is not caught and reaches the caller.
                return m_objResourceManager.GetString("srLASFiles");
            }
        }

        public ObjectType SupportedObjectTypes
        {
            get
            {
                return ObjectType.LoggingFunction;
            }
        }

        #region IPlugInFileFormat Members

        /// <summary>
        /// XmlElement.GetAttribute gives an empty string when the attribute is absent, which
        /// GetConfigParameters treats as unconfigured, so export is then reported unsupported.
        /// </summary>
        public void GetSettings(XmlElement objXmlNode)
        {
            // The folder of the LAS database file, ending in a separator.
            LASFile.DataBaseFilePath = objXmlNode.GetAttribute("DataBasePath");
        }

        public void SaveSettings(XmlElement objXmlNode)
        {
            objXmlNode.SetAttribute("DataBasePath", LASFile.DataBaseFilePath);
        }

        public string OutputPath
        {
            get
            {
                return m_strOutputPath;
            }
            set
            {
                m_strOutputPath = value;
            }
        }

        /// <summary>
        /// Gets wheather import is supported by the IPlugInFileFormat
        /// </summary>
        public bool ImportSupport
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Imports a file
        /// </summary>
        /// <param name="strFilename">Path of the file to import</param>
        /// <returns>An array of LoggingFunction that has been populated with imported data</returns>
        public LoggingFunction[] ImportFile(string strFilename)
        {
            // Import is not supported, so no data is ever returned.
            return null;
        }

        /// <summary>
        /// Gets wheather export is supported by the IPlugInFileFormat
        /// </summary>
        public bool ExportSupport
        {
            get
            {
                // Reading this property has a side effect: with a database path set, it reloads
                // the permitted site list from disk. It must therefore be read after GetSettings
                // and before any export, and a missing database file makes the read throw.
                return LASFile.GetConfigParameters();
            }
        }
        #endregion 

        #region IPlugInFunctionality Members

        Boolean IPlugInFileFormat.EnableAdvancedExportOptions
        {
            get
            {
                return false;
            }
        }

        Boolean IPlugInFileFormat.EnableMinuteOfDayExportOption
        {
            get
            {
                return false;
            }
        }

        Boolean IPlugInFileFormat.EnableSelectedLocationExportOption
        {
            get
            {
                // Selected-location export is the only export option this format turns on.
                return true;
            }
        }

        Boolean IPlugInFileFormat.EnableFrequencyExportOption
        {
            get
            {
                return false;
            }
        }

        Boolean IPlugInFileFormat.CanExportAll
        {
            get
            {
                return false;
            }
        }

        void IPlugInFileFormat.ExportAll(PWObject a_PWRoot, IPlugBI objExportPlugIn)
        {
        }

        Boolean IPlugInFileFormat.CanExport(PWObject a_PWObject)
        {
            // Any object is accepted here; unsuitable data is filtered later, by type, interval
            // and site.
            return true;
        }

        /// <summary>
        /// Gets whether export time is required to be shown or not
        /// </summary>
        Boolean IPlugInFileFormat.UseTimer
        {
            get
            {
                return true;
            }
        }

        string IPlugInFileFormat.ExportTime
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Gets or sets whether the exported file should be created or appended.
        /// </summary>
        FileAction IPlugInFileFormat.FileActionProperty
        {
            get
            {
                return m_enFileAction;
            }
            set
            {
                m_enFileAction = value;
            }
        }

        public DialogResult ShowAdvancedExportOptions(System.Windows.Forms.IWin32Window objOwner, Boolean bAutoExport)
        {
            // No dialog is shown, because advanced options are disabled for this format.
            return DialogResult.OK;
        }

        public int ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn)
        {
            int iReturnValue = 0;
            // store the cutrrent culture
            CultureInfo objUserCulture = Thread.CurrentThread.CurrentCulture;

            try
            {
                // Under en-GB, FormatLine prints dates day first and values with a decimal point.
                // The finally block restores the user's culture even if the walk throws.
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
                ExportInfo objExportInfo = new ExportInfo();
                objExportInfo.Database = objExportPlugIn.Host.GetAppInfo().Database as DataBase;
                // The window is the user's selected range on the object; WriteFile reads from
                // StartTime up to FinishTime.
                objExportInfo.StartTime = objPWObject.SelectedDataStart;
                objExportInfo.FinishTime = objPWObject.SelectedDataEnd;
                objExportInfo.SuccessfulExportCount = 0;
                // Each visited object goes to the private ExportObject with the same
                // objExportInfo. For example, if three logging functions are found and two have
                // 15-minute data on permitted sites with a first reading, the method returns 2.
                objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(ExportObject), objExportInfo);
                // WriteFile adds one to SuccessfulExportCount for each logging function it writes.
                iReturnValue += objExportInfo.SuccessfulExportCount;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = objUserCulture;
            }

            return iReturnValue;
        }

        void IPlugInFileFormat.ExportObject(LoggingFunction lfexistingdata, LoggingFunction lfnewdata, object data)
        {
            // New data, when given, takes precedence over the existing data.
            LoggingFunction objLoggingFunction = (null == lfnewdata) ? lfexistingdata : lfnewdata;
            ExportInfo objExportInfo = data as ExportInfo;
            // When no ExportInfo is passed, a fresh one spans the logging function's own data
            // range; its count is not returned to anyone.
            if (null == objExportInfo)
            {
                objExportInfo = new ExportInfo()
                {
                    StartTime = objLoggingFunction.DataStart,
                    FinishTime = objLoggingFunction.DataFinish
                };
            }

            // Only an interval of exactly 15 minutes is written. For example, 5-minute data is
            // skipped without error and adds nothing to the count.
            if (objLoggingFunction.DataInterval == new TimeSpan(0, 15, 0))
            {
                // Each logging function gets its own LASFile, but the permitted site list it
                // checks is static and shared.
                LASFile objLASFile = new LASFile(((IPlugInFileFormat)this).TextEncoding);
                // The lines are written in en-GB here too, as an auto export comes without the public
                // ExportObject's culture (WriteFile catches its own errors).
                CultureInfo objUserCulture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
                objLASFile.WriteFile(this, objExportInfo, objLoggingFunction);
                Thread.CurrentThread.CurrentCulture = objUserCulture;
            }
        }

        void IPlugInFileFormat.ExportObject(EventData evt, object data)
        {
        }


        public void CheckAutoExportDates(DateTime a_dtOriginal, PWObject a_objPWObject)
        {
        }

        #endregion

        /// <summary>
        /// RecurseObjects calls this for each visited object; non-logging objects pass through
        /// untouched.
        /// </summary>
        private PWObject ExportObject(PWObject a_objPWObject, object a_objExportInfo)
        {
            ExportInfo objExportInfo = a_objExportInfo as ExportInfo;
            if (a_objPWObject.DataObjectType == ObjectType.LoggingFunction)
            {
                // When the database returns no data for the object, it is skipped.
                LoggingFunction objLoggingFunction = objExportInfo.Database.GetLoggedData(a_objPWObject);
                if (null != objLoggingFunction)
                {
                    ((IPlugInFileFormat)this).ExportObject(null, objLoggingFunction, objExportInfo);
                }
            }

            // we don't do anything with the result of recursion in this function
            return null;
        }
    }
}
