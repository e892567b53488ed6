/*
 * Appends one logging function's readings to fixed-name text files in the output folder, choosing
 * the flow or pressure pair by the function's type. Each WriteFile call checks the site against
 * the permitted list, makes sure the folder and all four files exist, then writes one line to the
 * insert file and reading lines to the data file. The permitted list is static and filled only by
 * GetConfigParameters, from a database file under DataBaseFilePath. It is therefore shared by
 * every instance and stays empty until that method runs.
 */
using System;
using System.Text;
using System.IO;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using System.Collections;
using System.Resources;
using System.Windows.Forms;
using DalleRex.DataBaseLibrary;
using System.Reflection;


namespace DalleRex.LASExport
{
    public class LASFile
    {
        /// <summary>
        /// This is the extension LASExport offers in FileExtensions.
        /// </summary>
        public const string LAS_EXT = ".TXT";
        private const string LAS_DATABASE_FILE = "meters.db";
        /// <summary>
        /// These fixed names are joined onto OutputPath for every export, so all exports append to
        /// the same four files.
        /// </summary>
        private const string FLOW_DATA_FILE = "GP2FLOW.TXT";
        private const string PRESSURE_DATA_FILE = "GP2PRESS.TXT";
        private const string FLOW_INSERT_FILE = "GP2FLINS.TXT";
        private const string PRESSURE_INSERT_FILE = "GP2PRINS.TXT";

        //Language support:
        private static ResourceManager m_objResourceManager = new ResourceManager("LASFormat.Language", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Set on each write; FormatLine starts every line with it.
        /// </summary>
        private String m_strSiteName = "";
        private System.Text.Encoding m_textEncoding = System.Text.Encoding.Default;

        public LASFile(System.Text.Encoding textEncoding)
        {
            m_textEncoding = textEncoding;
        }

        /// <summary>
        /// Returns false only for a type other than Flow or Pressure, or when an exception occurs.
        /// A site that is not permitted, or export files that can't be prepared, leave the result
        /// true and write nothing.
        /// </summary>
        public bool WriteFile(IPlugInFileFormat a_objIPlugInFileFormat, ExportInfo a_objExportInfo, LoggingFunction objLoggingFunction)
        {
            bool blnOutCome = true;
            double dblValue;
            DateTime dtmDateTime;

            DateTime dtmStartTime = a_objExportInfo.StartTime;
            StreamWriter objDataLog = null;
            StreamWriter objInsertLog = null;

            try
            {
                // The site check compares SiteName, and the lines written name the site too. The
                // permitted list must therefore hold site names.
                if (CheckPermissibleSite(objLoggingFunction.SiteName) && CheckExportFiles(a_objIPlugInFileFormat))
                {
                    // This must be set before any FormatLine call, because every line begins with
                    // it.
                    m_strSiteName = objLoggingFunction.SiteName;
                    // Only Flow and Pressure get writers; any other type leaves both null and
                    // takes the false branch below.
                    if (objLoggingFunction.Type.LoggingFunctionEnum == LoggingFunctionEnum.Flow)
                    {
                        // Both files are opened for append, so lines from earlier exports are
                        // kept.
                        objDataLog = new StreamWriter(a_objIPlugInFileFormat.OutputPath + FLOW_DATA_FILE, true, m_textEncoding);
                        objInsertLog = new StreamWriter(a_objIPlugInFileFormat.OutputPath + FLOW_INSERT_FILE, true, m_textEncoding);
                    }
                    else if (objLoggingFunction.Type.LoggingFunctionEnum == LoggingFunctionEnum.Pressure)
                    {
                        objDataLog = new StreamWriter(a_objIPlugInFileFormat.OutputPath + PRESSURE_DATA_FILE, true, m_textEncoding);
                        objInsertLog = new StreamWriter(a_objIPlugInFileFormat.OutputPath + PRESSURE_INSERT_FILE, true, m_textEncoding);
                    }

                    if (null != objDataLog && null != objInsertLog)
                    {
                        // Nothing is written and nothing is counted when GetFirstReading reports
                        // no reading.
                        if (objLoggingFunction.GetFirstReading(out dblValue, out dtmDateTime, dtmStartTime))
                        {
                            // Each export writes one insert line: the site and the date of its
                            // first reading.
                            objInsertLog.WriteLine(FormatLine(dtmDateTime));
                            bool bfirst = true;
                            // The first reading is always written, since bfirst starts true.
                            // GetNextReading gets bfirst by reference, so whether later readings
                            // are written depends on the value it leaves there.
                            do
                            {
                                if (bfirst)
                                {
                                    objDataLog.WriteLine(FormatLine(dtmDateTime, dblValue));
                                }
                            } while (objLoggingFunction.GetNextReading(out dblValue, out dtmDateTime, a_objExportInfo.FinishTime, ref bfirst));
                            a_objExportInfo.SuccessfulExportCount++;
                        }
                    }
                    else
                    {
                        blnOutCome = false;
                    }
                }
            }
            catch
            {
                // Any exception gives false. If the first writer opened and the second failed, the
                // finally block still closes the first.
                blnOutCome = false;
            }
            finally
            {
                if (null != objDataLog)
                {
                    objDataLog.Close();
                }

                if (null != objInsertLog)
                {
                    objInsertLog.Close();
                }
            }
            return blnOutCome;
        }

        /// <summary>
        /// This replaces the whole list on each call, and lines are kept exactly as read, so stray
        /// spaces prevent a match.
        /// </summary>
        private static void LoadSiteNamesFromLASDatabase()
        {
            // The database file names one permitted site a line.
            m_arlPermissibleSites = new ArrayList(File.ReadAllLines(DataBaseFilePath + LAS_DATABASE_FILE));
        }

        private String FormatLine(DateTime a_objDateTime)
        {
            return FormatLine(a_objDateTime, 0.0, true);
        }

        private String FormatLine(DateTime a_objDateTime, double a_dblValue)
        {
            return FormatLine(a_objDateTime, a_dblValue, false);
        }

        private String FormatLine(DateTime a_objDateTime, double a_dblValue, bool a_blnInsert)
        {
            String strLine = "";

            if (a_blnInsert)
            {
                // Date is midnight of that day, so the insert line shows the day followed by a
                // zero time. A data line for site A1 with 12.5 at 06:15 reads "A1,<day>
                // 00:00:00,06:15:00,12.5".
                strLine = String.Format("{0},{1}", m_strSiteName, a_objDateTime.Date);
            }
            else
            {
                strLine = String.Format("{0},{1},{2},{3}", m_strSiteName, a_objDateTime.Date, a_objDateTime.TimeOfDay, a_dblValue);
            }

            return strLine;
        }

        public Boolean CheckPermissibleSite(string a_strSiteName)
        {
            bool blnOutCome = false;
            // The comparison is exact and case-sensitive. An empty list, as before
            // GetConfigParameters has run, rejects every site.
            foreach (string strSiteName in m_arlPermissibleSites)
            {
                if (a_strSiteName == strSiteName)
                {
                    blnOutCome = true;
                    break;
                }
            }

            return blnOutCome;
        }

        public static bool GetConfigParameters()
        {
            bool blnOutCome = false;
            // An empty path reports export as unsupported and leaves any earlier list in place.
            if (DataBaseFilePath != "")
            {
                LoadSiteNamesFromLASDatabase();
                blnOutCome = true;
            }
            return blnOutCome;
        }

        private bool CheckExportFiles(IPlugInFileFormat a_objIPlugInFileFormat)
        {
            bool blnOutCome = true;

            try
            {
                // All four files are created whatever the function's type. OutputPath is joined to
                // the names without a separator, so it must end in one for the files to land
                // inside the folder.
                if (!Directory.Exists(a_objIPlugInFileFormat.OutputPath))
                {
                    Directory.CreateDirectory(a_objIPlugInFileFormat.OutputPath);
                }

                if (!File.Exists(a_objIPlugInFileFormat.OutputPath + FLOW_DATA_FILE))
                {
                    // The stream from File.Create is closed at once, so the StreamWriter in
                    // WriteFile can reopen the file.
                    File.Create(a_objIPlugInFileFormat.OutputPath + FLOW_DATA_FILE).Close();
                }

                if (!File.Exists(a_objIPlugInFileFormat.OutputPath + PRESSURE_DATA_FILE))
                {
                    File.Create(a_objIPlugInFileFormat.OutputPath + PRESSURE_DATA_FILE).Close();
                }

                if (!File.Exists(a_objIPlugInFileFormat.OutputPath + FLOW_INSERT_FILE))
                {
                    File.Create(a_objIPlugInFileFormat.OutputPath + FLOW_INSERT_FILE).Close();
                }

                if (!File.Exists(a_objIPlugInFileFormat.OutputPath + PRESSURE_INSERT_FILE))
                {
                    File.Create(a_objIPlugInFileFormat.OutputPath + PRESSURE_INSERT_FILE).Close();
                }
            }
            catch
            {
                // Any failure, such as a folder that can't be created, makes WriteFile skip this
                // function.
                blnOutCome = false;
            }

            return blnOutCome;
        }

        /// <summary>
        /// This list is public and static, so every LASFile instance checks the same list.
        /// </summary>
        public static ArrayList m_arlPermissibleSites = new ArrayList();
        public static string DataBaseFilePath = "";
    }
}
