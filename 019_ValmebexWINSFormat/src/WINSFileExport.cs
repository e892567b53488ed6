/*
 * Writes logging functions out as WINS files, one file per logging function. The host-facing
 * ExportObject(PWObject, IPlugBI) switches to en-GB culture and fills an ExportInfo with the
 * database and selected time range. It then walks the object tree with RecurseObjects, whose
 * private handler loads logged data for LoggingFunction nodes. The three-argument ExportObject
 * turns each one into a WINSFile, builds the file name, writes it and counts each successful write
 * in the shared ExportInfo. Most other interface members return fixed capability answers.
 */
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Valmebex.WINSFormat {
	public class WINSFileExport : IPlugInFileFormat {

		public static string DefaultExtension = "prn";
		private bool m_bDateStamp = false;
		private FileAction m_enFileAction;
		private string m_strOutputPath = "C:\\DalleRex\\Export";

		private static ResourceManager resourceManager = new ResourceManager("Valmebex.WINSFormat.Language", Assembly.GetExecutingAssembly());

		/// <summary>
		/// The encoding set here is handed to every WINSFile the export creates.
		/// </summary>
		public WINSFileExport() {
			((IPlugInFileFormat)this).TextEncoding = Encoding.Default;
		}

		Encoding IPlugInFileFormat.TextEncoding {
			get;
			set;
		}

		string IPlugInFileFormat.FormatID {
			get {
				return "WINS";
			}
		}
		string IPlugInFileFormat.DisplayName {
			get {
				return resourceManager.GetString("srWINSFileFormat");
			}
		}

		string[] IPlugInFileFormat.FileExtensions {
			get {
				// Order matters: element 0 (".prn", dot included) is the extension appended to
				// exported file names.
				return new string[] { ".prn", ".wins", ".csv" };
			}
		}
		string IPlugInFileFormat.FileTypeDescription {
			get {
				return resourceManager.GetString("srWINSFiles");
			}
		}
		ObjectType IPlugInFileFormat.SupportedObjectTypes{
			get {
				return ObjectType.LoggingFunction;
			}
		}

		void IPlugInFileFormat.GetSettings(XmlElement objXmlElement) {
		}

		void IPlugInFileFormat.SaveSettings(XmlElement objXmlNode) {
		}

		string IPlugInFileFormat.OutputPath {
			get {
				return m_strOutputPath;
			}
			set {
				m_strOutputPath = value;
			}
		}
		bool IPlugInFileFormat.ImportSupport {
			get {
				return false;
			}
		}
		/// <summary>
		/// Import is reported as unsupported by this class; WINSFileImport reads the same format.
		/// </summary>
		LoggingFunction[] IPlugInFileFormat.ImportFile(string strFilename) {
			return null;
		}
		bool IPlugInFileFormat.ExportSupport {
			get {
				return true;
			}
		}
		bool IPlugInFileFormat.EnableAdvancedExportOptions {
			get {
				return false;
			}
		}
		bool IPlugInFileFormat.EnableMinuteOfDayExportOption {
			get {
				return true;
			}
		}
		bool IPlugInFileFormat.EnableSelectedLocationExportOption {
			get {
				return true;
			}
		}
		bool IPlugInFileFormat.EnableFrequencyExportOption {
			get {
				return true;
			}
		}
		bool IPlugInFileFormat.CanExportAll {
			get {
				return false;
			}
		}
		void IPlugInFileFormat.ExportAll(PWObject a_PWRoot, IPlugBI objExportPlugIn) {
		}
		bool IPlugInFileFormat.CanExport(PWObject a_PWObject) {
			return true;
		}
		bool IPlugInFileFormat.UseTimer {
			get {
				return true;
			}
		}
		string IPlugInFileFormat.ExportTime {
			get {
				return "";
			}
		}
		FileAction IPlugInFileFormat.FileActionProperty {
			get {
				return m_enFileAction;
			}
			set {
				m_enFileAction = value;
			}
		}
		DialogResult IPlugInFileFormat.ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport) {
			return DialogResult.OK;
		}
		int IPlugInFileFormat.ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn) {
			int iExportCount = 0;

			// Ensure that the export uses the UK culture setting
			CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;

			try {
				// en-GB is set for the whole export so dates and numbers format the same whatever
				// the user's culture; the finally block puts the previous culture back even if an
				// export throws.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
				ExportInfo objExportData = new ExportInfo();
				objExportData.Database = objExportPlugIn.Host.GetAppInfo().Database as DataBase;
				objExportData.StartTime = objPWObject.SelectedDataStart;
				objExportData.FinishTime = objPWObject.SelectedDataEnd;
				objExportData.SuccessfulExportCount = 0;

				// objExportData is shared by every handler call, so SuccessfulExportCount
				// accumulates across the objects visited.
				objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(ExportObject), objExportData);
				iExportCount += objExportData.SuccessfulExportCount;
			}
			finally {
				Thread.CurrentThread.CurrentCulture = currentCulture;
			}
			return iExportCount;
		}
		void IPlugInFileFormat.ExportObject(EventData evt, object data) {
		}
		void IPlugInFileFormat.ExportObject(LoggingFunction lfexistingData, LoggingFunction lfnewdata, object a_objExportInfo) {
			// Prefers the new data and falls back to the existing data when no new data is given.
			LoggingFunction lfData = lfnewdata == null ? lfexistingData : lfnewdata;
			if (a_objExportInfo == null) {
				// Without export info, the range defaults to the function's own full data span.
				a_objExportInfo = new ExportInfo {
					StartTime = lfData.DataStart,
					FinishTime = lfData.DataFinish
				};
			}

			// Only export logging functions
			if (lfData != null) {
				ExportInfo objExportInfo = (ExportInfo)a_objExportInfo;

				WINSFile objWINSFile = new WINSFile(((IPlugInFileFormat)this).TextEncoding);
				objWINSFile.FromLoggingFunction(lfData, objExportInfo.StartTime, objExportInfo.FinishTime);
				// Reverses the one-interval shift that import applies, so the written start time
				// matches what the file originally held.
				objWINSFile.ReadingsStart -= objWINSFile.DataInterval;
				// Selects which sections WINSFile writes: title, site, channel description and
				// time information.
				objWINSFile.Flags = WINSFileDataFlags.Title | WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo;
				// The file name is "<site> - <full description>" under OutputPath; the extension
				// and any stamp are added next.
				string sFilename = System.IO.Path.Combine(((IPlugInFileFormat)this).OutputPath, lfData.SiteName + " - " + lfData.FullDescription);
				string sExtension = ((IPlugInFileFormat)this).FileExtensions[0];
				if (m_bDateStamp) {
					// Stamp is a space followed by 14 digits, year, month, day, hour, minute and
					// second, all zero-padded from the adjusted start time.
					string sDateString = String.Format(" {0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", objWINSFile.ReadingsStart.Year, objWINSFile.ReadingsStart.Month, objWINSFile.ReadingsStart.Day, objWINSFile.ReadingsStart.Hour, objWINSFile.ReadingsStart.Minute, objWINSFile.ReadingsStart.Second);
					sFilename = sFilename + sDateString + sExtension;
				}
				else {
					sFilename = sFilename + sExtension;
				}
				// SuccessfulExportCount only counts files for which WriteFile returned true.
				if (objWINSFile.WriteFile(sFilename, "")) {

					// Only increase export count if successful
					objExportInfo.SuccessfulExportCount++;
				}
			}
		}
		void IPlugInFileFormat.CheckAutoExportDates(DateTime a_dtTime, PWObject a_objPWObject) {
		}

		/// <summary>
		/// RecurseObjects handler: only LoggingFunction nodes are exported, with their data loaded
		/// from the database held in the ExportInfo.
		/// </summary>
		private PWObject ExportObject(PWObject a_objPWObject, object a_objExportInfo) {

			// Currently only support channels
			if (a_objPWObject.DataObjectType == ObjectType.LoggingFunction) {
				// The loaded data goes in as the "new data" argument, with no existing data.
				LoggingFunction objLoggingFunction = ((ExportInfo)a_objExportInfo).Database.GetLoggedData(a_objPWObject);
				((IPlugInFileFormat)this).ExportObject(null, objLoggingFunction, a_objExportInfo);
			}
			return null;
		}

	}
}
