/*
 * Offers Citect CSV export to the plug-in host, with no import. ExportObject walks the selected
 * object, collects logging functions that have one of three readings types, groups them by site
 * name and calls ExportData once per site. ExportData names the file from the site and current
 * time and lets SchneiderCitectFile write it. The per-update ExportObject overload writes one new
 * logging function the same way. Encoding, output path and file action live in instance fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using System.Xml;
using System.IO;
using Valmebex.Export.SchneiderCitectFormat;

namespace Valmebex.Export.SchneiderCitectFormat
{
    public class SchneiderCitectFormatPlugin : IPlugInFileFormat
    {
        /// <summary>
        /// Code page 1252 is shared by all instances as the starting encoding; TextEncoding can
        /// replace it per instance.
        /// </summary>
        private static Encoding DEFAULT_ENCODING = Encoding.GetEncoding(1252);

        private Encoding m_Encoding = DEFAULT_ENCODING;
        /// <summary>
        /// OutputPath may name a directory or an existing file. The export methods fall back to the
        /// file's directory in the second case.
        /// </summary>
        private string m_OutputPath = "C:\\DalleRex\\Export";
        private FileAction m_FileAction = FileAction.CreateNew;

        #region IPlugInExchangeFormat Members

        public Encoding TextEncoding
        {
            get { return m_Encoding; }
            set { m_Encoding = value; }
        }

        public string FormatID { get { return "vtnfileformat"; } }
        public string DisplayName { get { return "Schneider Citect Format"; } }
        public string[] FileExtensions { get { return new[] { "CSV" }; } }
        public string FileTypeDescription { get { return string.Empty; } }

        public string OutputPath
        {
            get { return m_OutputPath; }
            set { m_OutputPath = value; }
        }

        public ObjectType SupportedObjectTypes { get { return ObjectType.Instrument; } }

        public void GetSettings(XmlElement objXmlNode)
        {
        }

        public void SaveSettings(XmlElement objXmlNode)
        {
        }

        #endregion

        #region IPlugInImportFile Members

        public bool ImportSupport { get { return false; } }

        public LoggingFunction[] ImportFile(string strFilename)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IPlugInExportFile Members

        public bool ExportSupport { get { return true; } }
        public bool EnableAdvancedExportOptions { get { return false; } }
        public bool EnableMinuteOfDayExportOption { get { return false; } }
        public bool EnableSelectedLocationExportOption { get { throw new NotSupportedException(); } }
        public bool EnableFrequencyExportOption { get { throw new NotSupportedException(); } }

        public FileAction FileActionProperty
        {
            get { return m_FileAction; }
            set {m_FileAction = value; }
        }
        
        public DialogResult ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport)
        {
            return DialogResult.None;
        }

        /// <summary>
        /// Returns the number of site groups, which is the number of files it tries to write, not
        /// the number of logging functions. When CanExport is false the list stays empty and 0 is
        /// returned.
        /// </summary>
        public int ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn)
        {
            var list = new List<LoggingFunction>();
            var db = objExportPlugIn.Host.GetAppInfo().Database as DataBase;
            if (CanExport(objPWObject))
            {
                objPWObject.RecurseObjects((obj, data) =>
                {
                    if (((BasePWObject)obj).DataObjectType == ObjectType.LoggingFunction)
                    {
                        // A node without logged data is skipped before ReadingsType is read.
                        var lf = db.GetLoggedData(obj);
                        if (lf == null)
                        {
                            return null;
                        }
                        // Only these three readings types are collected, and logging functions
                        // with any other type are ignored.
                        switch (lf.ReadingsType.ReadingsTypeEnum)
                        {
                            case ReadingsTypeEnum.StateActualMeasureLogging:
                            case ReadingsTypeEnum.StateMeasureLogging:
                            case ReadingsTypeEnum.VoltageAcousticCurrentLogging:

                                if (lf != null)
                                {
                                    list.Add(lf);
                                }
                                break;
                        }
                    }
                    return null;
                }, null);
            }
            // If OutputPath is an existing file, its directory is used. Otherwise the path is
            // taken as a directory as it stands.
            var path = OutputPath;
            if (File.Exists(OutputPath))
            {
                path = Path.GetDirectoryName(path);
            }

            // The grouping is deferred, so Count groups the list again. Because the list does not
            // change, the count matches the loop. For example, two functions at site "A" and one
            // at "B" give two files and a result of 2.
            var sites = from lf in list
                        group lf by lf.SiteName;
            foreach (var site in sites)
            {
                ExportData(site, new DirectoryInfo(path));
            }

            int count = sites.Count();

            return count;
        }

        public void CheckAutoExportDates(DateTime a_dtOriginalStartTime, PWObject a_objPWObject)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes lfnew alone into its own site file. The output directory is resolved the same way
        /// as in the other ExportObject overload.
        /// </summary>
        public void ExportObject(LoggingFunction lfexisting, LoggingFunction lfnew, object data)
        {
            var path = OutputPath;
            if (File.Exists(OutputPath))
            {
                path = Path.GetDirectoryName(path);
            }
            ExportData(new[] { lfnew }, new DirectoryInfo(path));
        }

        public void ExportObject(EventData evt, object data)
        {
        }
        

        #endregion

        #region IPlugInTimerExport Members

        public bool CanExportAll { get { return false; } }
        public void ExportAll(PWObject a_PWRoot, IPlugBI objExportPlugIn)
        {
        }
        #endregion

        #region IPlugInTimerExport Members

        /// <summary>
        /// Object types at any level of the instrument hierarchy, from root down to logging
        /// function, are accepted. Event and alarm types, and any type not listed, are refused.
        /// </summary>
        public bool CanExport(PWObject a_PWObject)
        {
            var curstat = ((BasePWObject)a_PWObject).DataObjectType;
            switch (curstat)
            {
                case ObjectType.Root:
                case ObjectType.Site:
                case ObjectType.Housing:
                case ObjectType.Phase:
                case ObjectType.Measuring_Point:
                case ObjectType.Instrument:
                case ObjectType.LoggingFunction:
                    return true;

                case ObjectType.EventData:
                case ObjectType.AlarmData:
                case ObjectType.AlarmChannel:
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// All the given functions go into one file named after the first one's site, so callers
        /// pass a single site's group. An empty sequence makes First throw before any file is
        /// opened.
        /// </summary>
        public void ExportData(IEnumerable<LoggingFunction> loggingfunctions, DirectoryInfo dir)
        {
            var file = new SchneiderCitectFile(TextEncoding);
            var path = Path.Combine(dir.FullName, SchneiderCitectFile.GetFileName(loggingfunctions.First().SiteName));
            file.Export(new FileInfo(path), loggingfunctions);
        }

        #endregion

        bool IPlugInFileFormat.UseTimer
        {
            get { return true; }
        }

        string IPlugInFileFormat.ExportTime
        {
            get { return ""; }
        }
    }
}
