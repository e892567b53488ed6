/*
 * Exports logged data as WINS files through the host's plug-in file-format interface, and provides
 * a form for editing site IDs. The public ExportObject switches the thread culture to en-GB and
 * reloads the saved settings. It then walks the object tree, and ExportLoggedData hands each
 * logging function to the private ExportObject, which looks up a site ID, writes the file under a
 * temporary extension and renames it. CustomWINSSettings holds the options shared by the export,
 * the setup form and the XML config. EditSiteIDForm lists sites as SLISiteInfo rows, sorts them
 * with ClassSorter, and saves changed IDs only after a case-insensitive uniqueness check.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Globalization;
using System.Threading;
using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.DataBaseLibrary;
using Valmebex.Utilities;
using Valmebex.SLI;

namespace Valmebex.WINSFormat
{
	public class CustomWINSFileExport : IPlugInFileFormat
	{
		#region Localization

		/// <summary>
		/// One static manager is shared by every instance; it supplies the display name and the
		/// title written into each file.
		/// </summary>
		static ResourceManager resourceManager = new ResourceManager("Valmebex.WINSFormat.Language", Assembly.GetExecutingAssembly());

		#endregion

		/// <summary>
		/// Used as a fallback for the site ID when an export has no database; the handler fills the
		/// string passed by ref.
		/// </summary>
		public event GetSiteID OnGetSiteID;

		#region Members

		FileAction m_enFileAction;
		/// <summary>
		/// Reloaded from the config before each tree export, and may be replaced by the setup form
		/// because it is passed by ref.
		/// </summary>
		CustomWINSSettings m_objCustomWINSSettings = new CustomWINSSettings();
		/// <summary>
		/// Folder that each generated file name is combined with; the host can change it through
		/// OutputPath.
		/// </summary>
		string m_strOutputPath = @"C:\DalleRex\Export";


		#endregion Members

		#region Constructor

		/// <summary>
		/// TextEncoding is an explicit interface member, so it can only be set through a cast;
		/// every WINSFile written here is built with this encoding.
		/// </summary>
		public CustomWINSFileExport()
		{
			((IPlugInFileFormat)this).TextEncoding = System.Text.Encoding.Default;
		}

		#endregion Constructor

		#region IPlugInFileFormat Implementation

		#region Properties

		#region Properties "File Format Information"

		Encoding IPlugInFileFormat.TextEncoding { get; set; }

		string IPlugInFileFormat.FormatID
		{
			// Besides identifying the format, this string is the XML tag name that ExportObject
			// searches for to find the saved settings.
			get { return "CustomWINS"; }
		}

		string IPlugInFileFormat.DisplayName
		{
			get { return resourceManager.GetString("srCustomWINSFileFormat"); }
		}

		string[] IPlugInFileFormat.FileExtensions
		{
			get { return new string[] {".prn", ".wins", ".csv"}; }
		}

		string IPlugInFileFormat.FileTypeDescription
		{
			get { return ""; }
		}

		ObjectType IPlugInFileFormat.SupportedObjectTypes
		{
			// Only logging functions are offered to this format.
			get { return ObjectType.LoggingFunction; }
		}

		public CustomWINSSettings CustomWINSSettings
		{
			get { return m_objCustomWINSSettings; }
			set { m_objCustomWINSSettings = value; }
		}

		#endregion Properties "File Format Information"

		#region Properties "Import"

        void IPlugInFileFormat.GetSettings(XmlElement objXmlElement)
        {
            // Only attributes present in the element overwrite the current values; the rest keep
            // their defaults or earlier values.
            m_objCustomWINSSettings.LoadSettings(objXmlElement);
        }

        void IPlugInFileFormat.SaveSettings(XmlElement objXmlNode)
        {
            m_objCustomWINSSettings.SaveSettings(objXmlNode);
        }

		string IPlugInFileFormat.OutputPath
		{
			get { return m_strOutputPath; }
			set { m_strOutputPath = value; }
		}

		bool IPlugInFileFormat.ImportSupport
		{
			get { return false; }
		}

		#endregion Properties "Import"

		#region Properties "Export"

		bool IPlugInFileFormat.ExportSupport
		{
			get { return true; }
		}

		bool IPlugInFileFormat.EnableAdvancedExportOptions
		{
			get { return true; }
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

		bool IPlugInFileFormat.UseTimer
		{
			// UseTimer and ExportTime pass the scheduled-export options straight through from the
			// settings.
			get { return m_objCustomWINSSettings.ExportAtTime; }
		}

		string IPlugInFileFormat.ExportTime
		{
			get { return m_objCustomWINSSettings.ExportTriggerTime; }
		}

		#endregion Properties "Export"

		FileAction IPlugInFileFormat.FileActionProperty
		{
			get { return m_enFileAction; }
			set { m_enFileAction = value; }
		}
		#endregion Properties

		#region Methods

		#region Methods "Import"

		/// <summary>
		/// Import is not supported, which matches ImportSupport returning false.
		/// </summary>
		LoggingFunction[] IPlugInFileFormat.ImportFile(string strFilename)
		{
			return null;
		}
		#endregion Methods "Import"

		#region Methods "Export"

		void IPlugInFileFormat.ExportAll(PWObject a_PWRoot, IPlugBI objExportPlugIn)
		{
		}

		/// <summary>
		/// Every object is accepted here; objects other than logging functions are filtered out
		/// later in ExportLoggedData.
		/// </summary>
		bool IPlugInFileFormat.CanExport(PWObject a_PWObject)
		{
			bool bCanExport = true;

			return (bCanExport);
		}

        DialogResult IPlugInFileFormat.ShowAdvancedExportOptions(IWin32Window objOwner, bool bAutoExport)
		{
            // The form receives the settings field by ref, so after the dialog this field may
            // refer to a different settings object.
            AdvancedSetupForm objExportSetupForm = new AdvancedSetupForm(this, ref m_objCustomWINSSettings, bAutoExport);
			return objExportSetupForm.ShowDialog(objOwner);
        }

        /// <summary>
        /// Exports every logging function under the given object and returns how many files were
        /// written successfully.
        /// </summary>
        int IPlugInFileFormat.ExportObject(PWObject objPWObject, IPlugBI objExportPlugIn)
        {
            int intSuccessfulExportCount = 0;

            //Save Current Culture Info and switch to en-GB to be consistent.
            CultureInfo objCulture = Thread.CurrentThread.CurrentCulture;

            try
            {
                // The culture is forced so that dates and numbers format the same on every
                // machine; the finally block restores the caller's culture even if the export
                // throws.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

                //Get the settings object.  This sometimes is not present if the object was
                //    never shown in the GUI during creation.
                ConfigFile objConfigFile = new ConfigFile();
                // If the config has no "Export" element, an empty one is created, so the lookup
                // below finds nothing and the current settings stay in use.
                XmlElement objElement = objConfigFile.GetXMLElement("Export");
                if (objElement == null)
                {
                    objElement = objConfigFile.CreateElement("Export");
                }

                // Only the first element whose tag matches FormatID is loaded; any later ones are
                // ignored.
                XmlNodeList objList = objElement.GetElementsByTagName(((IPlugInFileFormat)this).FormatID);
                if (objList.Count > 0)
                {
                    ((IPlugInFileFormat)this).GetSettings(objList[0] as XmlElement);
                }

                // ExportInfo carries the database and the success counter through the recursion;
                // the start and finish set here are overwritten per logging function by the
                // private ExportObject.
                ExportInfo objExportInfo = new ExportInfo();
                objExportInfo.Database = objExportPlugIn.Host.GetAppInfo().Database as DataBase;
                objExportInfo.StartTime = objPWObject.SelectedDataStart;
                objExportInfo.FinishTime = objPWObject.SelectedDataEnd;
                objExportInfo.SuccessfulExportCount = 0;

                // ExportLoggedData is called with objExportInfo as its data and increments
                // SuccessfulExportCount for each file written.
                objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(this.ExportLoggedData), objExportInfo);

                intSuccessfulExportCount += objExportInfo.SuccessfulExportCount;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = objCulture;
            }

            return intSuccessfulExportCount;
        }

        void IPlugInFileFormat.ExportObject(EventData evt, object data)
        {            
        }

        /// <summary>
        /// Only the existing data is exported and the new data is ignored; the PWObject is passed
        /// as null, so the site lookup is made for a null object.
        /// </summary>
        void IPlugInFileFormat.ExportObject(LoggingFunction lfexistingdata, LoggingFunction lfnewdata, object data)
        {
            if (lfexistingdata != null)
            {
                this.ExportObject(lfexistingdata, data, null);
            }
        }

        /// <summary>
        /// Writes one WINS file for a logging function, choosing its time window and site ID; it
        /// adds one to SuccessfulExportCount for each file written.
        /// </summary>
        private void ExportObject(LoggingFunction objLoggingFunction, object a_objExportInfo, PWObject a_objPWObject)
        {
            // Data that is not an ExportInfo gets a fresh one; that object has no Database, so the
            // site ID can then come only from OnGetSiteID.
            ExportInfo objExportInfo = a_objExportInfo as ExportInfo;

            if (objExportInfo == null)
            {
                objExportInfo = new ExportInfo();
            }

            objExportInfo.FinishTime = objLoggingFunction.DataFinish;
            // The window ends at the data's finish and starts NumberOfDays earlier. For example, a
            // finish at noon on day 20 with 14 days gives a start at noon on day 6.
            objExportInfo.StartTime = CheckAutoExportDates(objLoggingFunction.DataFinish);
            SLILoggerConfig objSLILoggerConfig = null;

            // Stays empty when there is no config, no SiteID in it, or no event handler.
            string siteId = "";
            if (objExportInfo.Database != null)
            {
                // The site associated with the object is used to fetch its SLILoggerConfig;
                // without a config the site ID stays empty.
                PWObject objSite = DataBase.GetAssociatedSite(a_objPWObject);
                objSLILoggerConfig = objExportInfo.Database.GetConfigData(objSite, typeof(SLILoggerConfig))
                    as SLILoggerConfig;
                if (objSLILoggerConfig != null)
                {
                    siteId = objSLILoggerConfig.SiteID;
                }
            }
            else if (OnGetSiteID != null)
            {
                OnGetSiteID.Invoke(ref siteId, objLoggingFunction);
            }

            // Only Secondary readings are written; other types are skipped and not counted.
            if (objLoggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Secondary)
            {
                WINSFile objWINSFile = new WINSFile(((IPlugInFileFormat)this).TextEncoding);
                objWINSFile.FromLoggingFunction(objLoggingFunction, objExportInfo.StartTime, objExportInfo.FinishTime);
                // NoDataValue is a preformatted string taken from the settings, not a number.
                objWINSFile.NoDataValue = m_objCustomWINSSettings.NoDataValue;
                objWINSFile.Title = resourceManager.GetString("srWaterIndustryStandardFile");
                objWINSFile.Flags = WINSFileDataFlags.Title | WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo;

                // TempExtension is stored without a dot, so "tmp" becomes ".tmp" here.
                string strTempExt = "." + m_objCustomWINSSettings.TempExtension;

                // The name is first built with the temporary extension, so the final name is not
                // used until the write has succeeded.
                string strExportFile = Path.Combine(((IPlugInFileFormat)this).OutputPath,
                    AdvancedSetupForm.CreateFileName(
                        objExportInfo.FinishTime,
                        objLoggingFunction,
                        m_objCustomWINSSettings.FormatFlags,
                        siteId,
                        m_objCustomWINSSettings.FileNameSeparator,
                        m_objCustomWINSSettings.DateFormat,
                        strTempExt,
                        m_objCustomWINSSettings.AlterChannel));

                //Check if the extension starts with a "."
                bool startsWithPeriod = m_objCustomWINSSettings.DefaultExtension.StartsWith(".");
                string ext = m_objCustomWINSSettings.DefaultExtension;

                //Add a "." if the extension doesn't start with it.
                if (!startsWithPeriod)
                {
                    // The default extension is accepted with or without a leading dot; "prn" and
                    // ".prn" both become ".prn".
                    ext = "." + ext;
                }

                // Swaps the temporary extension for the final one; for example, a generated name
                // ending "Site.tmp" becomes "Site.prn".
                string strFinalStorageFilename = strExportFile.Replace(strTempExt, ext);

                //If the new file doesn't currently exist, save the file with the default extension.
                if (File.Exists(strFinalStorageFilename) == false)
                {
                    // On a failed write, nothing is moved and the count is not increased.
                    bool blnSuccessful = objWINSFile.WriteFile(strExportFile, "");
                    if (blnSuccessful)
                    {
                        objExportInfo.SuccessfulExportCount++;

                        //Move temp file to default extension
                        File.Move(strExportFile, strFinalStorageFilename);
                    }
                }
                //Otherwise we delete the existing file, and write it again (no need to merge).
                else
                { 
                    bool blnSuccessful = objWINSFile.WriteFile(strExportFile, "");
                    if (blnSuccessful)
                    {
                        objExportInfo.SuccessfulExportCount++;
                        // File.Move throws if the destination exists, so the old final file is
                        // deleted first; the file is replaced rather than merged.
                        File.Delete(strFinalStorageFilename);
                        File.Move(strExportFile, strFinalStorageFilename);
                    }
                }
            }
        }

		/// <summary>
		/// Returns the ID filled in by OnGetSiteID, or an empty string when no handler is attached.
		/// </summary>
		private string GetSiteIDEx(LoggingFunction lf)
		{
			if (this.OnGetSiteID != null)
			{
				string siteid = "";
				this.OnGetSiteID.Invoke(ref siteid, lf);
				return siteid;
			}
			return "";
		}
		
		/// <summary>
		/// Returns the given time minus NumberOfDays; with 14 days, noon on day 20 gives noon on
		/// day 6.
		/// </summary>
		private DateTime CheckAutoExportDates(DateTime a_dtOriginalTime)
		{
			return a_dtOriginalTime.AddDays(-m_objCustomWINSSettings.NumberOfDays);
		}

        /// <summary>
        /// Moves SelectedDataStart later, never earlier. With SelectedDataEnd on day 20 and 14
        /// days, the candidate start is day 6: a given time on day 1 sets the start to day 6, while
        /// one on day 10 leaves it unchanged.
        /// </summary>
        void IPlugInFileFormat.CheckAutoExportDates(DateTime a_dtOriginalTime, PWObject a_objPWObject)
		{
			DateTime startTime = a_objPWObject.SelectedDataEnd.AddDays(-m_objCustomWINSSettings.NumberOfDays);

			if (startTime > a_dtOriginalTime)
			{
				a_objPWObject.SelectedDataStart = startTime;
			}
		}

		/// <summary>
		/// Callback for RecurseObjects. Its data must be an ExportInfo with a Database, because it
		/// is cast directly and used without a null check.
		/// </summary>
		private PWObject ExportLoggedData(PWObject a_objPWObject, object a_objExportInfo)
		{
			if (a_objPWObject.DataObjectType == ObjectType.LoggingFunction)
			{
				ExportInfo objExportInfo = (ExportInfo)a_objExportInfo;


				// Nodes without logged data are skipped silently.
				LoggingFunction objLoggingFunction = objExportInfo.Database.GetLoggedData(a_objPWObject);
				if (objLoggingFunction != null)
				{
                    this.ExportObject(objLoggingFunction, objExportInfo, a_objPWObject);
				}
			}

			return null;
		}

		#endregion Methods "Export"

		#endregion Methods

        #endregion IPlugInFileFormat Implementation
	}




	#region class CustomWINSSettings
	/// <summary>
	/// Holds the export options with their defaults and reads and writes them as XML attributes.
	/// </summary>
	public class CustomWINSSettings
	{
		#region enum FileFormatFlags

		/// <summary>
		/// The values are powers of two, so they can be combined with | to choose which parts go
		/// into the file name.
		/// </summary>
		[Flags]
		public enum FileFormatFlags
		{
			SiteName = 0x0001,
			SiteID = 0x0002,
			Channel = 0x0004,
			Date = 0x0008
		}
		#endregion enum FileFormatFlags

		#region Construction

		public CustomWINSSettings()
		{
		}
		#endregion Construction

		#region Startup and Shutdown settings

		/// <summary>
		/// Default names contain the site name and the channel.
		/// </summary>
		private FileFormatFlags m_FormatFlags = FileFormatFlags.SiteName | FileFormatFlags.Channel;
		private string m_strDefaultExtension = "prn";
        private string m_tempExtension = "tmp";
		private string m_strDateFormat = "yymmdd";
		private string m_strFileNameSeparator = " ";
		/// <summary>
		/// Formatted with two decimals using the culture that is current when the settings object
		/// is built.
		/// </summary>
		private string m_strNoDataValue = LoggingFunction.NO_VALUE.ToString("F2");
        /// <summary>
        /// Length of the export window in days, used by both CheckAutoExportDates methods.
        /// </summary>
        private int m_intNumberOfDays = 14;
		private int m_intSiteIDLength = 5;
		private bool m_blnAlterChannel = false;
		private bool m_bExportAtTime = false;
		/// <summary>
		/// While this is null, SaveSettings writes no TimeOfExport attribute.
		/// </summary>
		private string m_exportTriggerTime = null;

		#endregion Startup and Shutdown settings

        #region Property definitions

        public FileFormatFlags FormatFlags
        {
            get { return this.m_FormatFlags; }
            set { this.m_FormatFlags = value; }
        }
        public string DefaultExtension 
        {
            get { return this.m_strDefaultExtension; }
            set { this.m_strDefaultExtension = value; }
        }
        public string TempExtension 
        {
            get { return this.m_tempExtension; }
            set { this.m_tempExtension = value; }
        }
        public string DateFormat 
        {
            get { return this.m_strDateFormat; }
            set { this.m_strDateFormat = value; }
        }
        public string FileNameSeparator
        {
            get { return this.m_strFileNameSeparator; }
            set { this.m_strFileNameSeparator = value; }
        }

        public string NoDataValue 
        {
            get { return this.m_strNoDataValue; }
            set { this.m_strNoDataValue = value; }
        }
       
        public int NumberOfDays 
        {
            get { return this.m_intNumberOfDays; }
            set { this.m_intNumberOfDays = value; }
        }
        public int SiteIDLength 
        {
            get { return this.m_intSiteIDLength; }
            set { this.m_intSiteIDLength = value; }
        }
        public bool AlterChannel 
        {
            get { return this.m_blnAlterChannel; }
            set { this.m_blnAlterChannel = value; }
        }
        public bool ExportAtTime 
        {
            get { return this.m_bExportAtTime; }
            set { this.m_bExportAtTime = value; }
        }
        public string ExportTriggerTime 
        {
            get { return this.m_exportTriggerTime; }
            set { this.m_exportTriggerTime = value; }
        }

        #endregion Property definitions

        #region Load and Save of Settings
        /// <summary>
        /// Each attribute is optional. Enum.Parse ignores case and accepts the comma-separated
        /// names that SaveSettings writes, such as "SiteName, Channel". Convert.ToInt32 and
        /// Convert.ToBoolean throw on text they cannot parse. TempExtension is not read here.
        /// </summary>
        public void LoadSettings(XmlElement objXmlElement)
        {
            if (objXmlElement.HasAttribute("fileFormatFlags"))
            {
                m_FormatFlags = (FileFormatFlags)Enum.Parse(
                    typeof(FileFormatFlags), objXmlElement.Attributes["fileFormatFlags"].Value, true);
            }

            if (objXmlElement.HasAttribute("extension"))
                m_strDefaultExtension = objXmlElement.Attributes["extension"].Value;

            if (objXmlElement.HasAttribute("fileNameSeparator"))
                m_strFileNameSeparator = objXmlElement.Attributes["fileNameSeparator"].Value;

            if (objXmlElement.HasAttribute("noDataValue"))
                m_strNoDataValue = objXmlElement.Attributes["noDataValue"].Value;

            if (objXmlElement.HasAttribute("numberOfDays"))
                m_intNumberOfDays = Convert.ToInt32(objXmlElement.Attributes["numberOfDays"].Value);

            if (objXmlElement.HasAttribute("dateFormat"))
                m_strDateFormat = objXmlElement.Attributes["dateFormat"].Value;

            if (objXmlElement.HasAttribute("siteIDLength"))
                m_intSiteIDLength = Convert.ToInt32(objXmlElement.Attributes["siteIDLength"].Value);

            if (objXmlElement.HasAttribute("AlterChannel"))
                m_blnAlterChannel = Convert.ToBoolean(objXmlElement.Attributes["AlterChannel"].Value);

			if (objXmlElement.HasAttribute("UsesExportTimer"))
				m_bExportAtTime = Convert.ToBoolean(objXmlElement.Attributes["UsesExportTimer"].Value);

			if (objXmlElement.HasAttribute("TimeOfExport"))
				m_exportTriggerTime = objXmlElement.Attributes["TimeOfExport"].Value;
        }
        /// <summary>
        /// Writes every option except TempExtension; the enum and bool ToString forms ("SiteName,
        /// Channel", "True") are the forms LoadSettings parses back.
        /// </summary>
        public void SaveSettings(XmlElement objXmlElement)
        {
            //Output Format
            objXmlElement.SetAttribute("fileFormatFlags", m_FormatFlags.ToString());

            //Output Options
            objXmlElement.SetAttribute("extension", m_strDefaultExtension);
            objXmlElement.SetAttribute("fileNameSeparator", m_strFileNameSeparator);
            objXmlElement.SetAttribute("noDataValue", m_strNoDataValue);
            objXmlElement.SetAttribute("numberOfDays", m_intNumberOfDays.ToString());
            objXmlElement.SetAttribute("dateFormat", m_strDateFormat);
            objXmlElement.SetAttribute("siteIDLength", m_intSiteIDLength.ToString());
            objXmlElement.SetAttribute("AlterChannel", m_blnAlterChannel.ToString());
            objXmlElement.SetAttribute("UsesExportTimer", m_bExportAtTime.ToString());
			if (m_exportTriggerTime != null)
				objXmlElement.SetAttribute("TimeOfExport", m_exportTriggerTime.ToString());
        }
        #endregion
	}
	#endregion

	#region class EditSiteIDForm

	/// <summary>
	/// Shows each site with its site ID in a grid and writes the edited IDs to the site configs
	/// when closed.
	/// </summary>
	public class EditSiteIDForm : Form, IPlugInForm
	{
		#region Localization

		static ResourceManagerEx resourceManager = new ResourceManagerEx("Valmebex.WINSFormat.Language", Assembly.GetExecutingAssembly());

		#endregion

		#region Member Variables

		DataBase m_objDatabase;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.DataGrid dataGrid1;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// The ID column's maximum length comes from SLIFileExport, not from the SiteIDLength
		/// setting. Sites are collected from every object tree given, then sorted by name.
		/// </summary>
		public EditSiteIDForm(IPlugBI objSourcePlugIn, DataBase objDatabase, PWObject[] arPWObjects, PWObject objSelectedPWObject)
		{
			InitializeComponent();

			dataGridTextBoxColumn2.TextBox.MaxLength = SLIFileExport.m_iSiteIDLength;

			m_objSourcePlugIn = objSourcePlugIn;
			m_objDatabase = objDatabase;
			//Get a list of all the Sites and create a list of wrappers around them
			m_alPWObjectList.Clear();
			foreach (PWObject objPWObject in arPWObjects)
			{
                // AddSiteToList adds one SLISiteInfo row per site node; no data is passed.
                objPWObject.RecurseObjects(new PWObject.RecurseObjectsHandler(AddSiteToList), null);
			}

			// With no comparer, Sort uses SLISiteInfo.CompareTo, which orders by site name.
			m_alPWObjectList.Sort();

			// The table style's MappingName "ArrayList" matches this list type, so the two styled
			// columns apply to it.
			dataGrid1.DataSource = m_alPWObjectList;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Methods

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (EditSiteIDForm));
			this.dataGrid1 = new System.Windows.Forms.DataGrid();
			this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
			this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
			this.btnClose = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize) (this.dataGrid1)).BeginInit();
			this.SuspendLayout();
			// 
			// dataGrid1
			// 
			this.dataGrid1.AlternatingBackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.dataGrid1, "dataGrid1");
			this.dataGrid1.CaptionVisible = false;
			this.dataGrid1.DataMember = "";
			this.dataGrid1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGrid1.Name = "dataGrid1";
			this.dataGrid1.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
                                                                                                   this.dataGridTableStyle1});
			this.dataGrid1.DoubleClick += new System.EventHandler(this.dataGrid1_DoubleClick);
			// 
			// dataGridTableStyle1
			// 
			this.dataGridTableStyle1.DataGrid = this.dataGrid1;
			this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[]
			                                                   	{
                                                                    this.dataGridTextBoxColumn1,
                                                                    this.dataGridTextBoxColumn2
			                                                   	});
			this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.dataGridTableStyle1.MappingName = "ArrayList";
			this.dataGridTextBoxColumn1.Format = "";
			this.dataGridTextBoxColumn1.FormatInfo = null;
			resources.ApplyResources(this.dataGridTextBoxColumn1, "dataGridTextBoxColumn1");
			this.dataGridTextBoxColumn1.ReadOnly = true;
			this.dataGridTextBoxColumn2.Format = "";
			this.dataGridTextBoxColumn2.FormatInfo = null;
			resources.ApplyResources(this.dataGridTextBoxColumn2, "dataGridTextBoxColumn2");
			// 
			// btnClose
			// 
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.Name = "btnClose";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// EditSiteIDForm
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.dataGrid1);
			this.Name = "EditSiteIDForm";
			((System.ComponentModel.ISupportInitialize) (this.dataGrid1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Holds only SLISiteInfo rows; the uniqueness check and the save both iterate over it.
		/// </summary>
		private System.Collections.ArrayList		m_alPWObjectList = new System.Collections.ArrayList();
		/// <summary>
		/// Starts as Ascending, so the first header double-click sorts in descending order.
		/// </summary>
		private System.Windows.Forms.SortOrder		m_currentSortOrder = SortOrder.Ascending;
		#region Private Methods

		/// <summary>
		/// Adds a row for site nodes only, using the stored SiteID when it is not empty and an
		/// empty string otherwise.
		/// </summary>
		private PWObject AddSiteToList(PWObject a_objPWObject, object a_objData)
		{
			if (a_objPWObject.DataObjectType == ObjectType.Site)
			{
				string strSiteID = string.Empty;
				SLILoggerConfig objSLILoggerConfig = m_objDatabase.GetConfigData(a_objPWObject, typeof(SLILoggerConfig)) as SLILoggerConfig;
				if (objSLILoggerConfig != null && objSLILoggerConfig.SiteID.Length > 0)
				{
					strSiteID = objSLILoggerConfig.SiteID;
				}

				this.m_alPWObjectList.Add(new SLISiteInfo(a_objPWObject, strSiteID));
			}

			return null;
		}

		/// <summary>
		/// Compares IDs case-insensitively through ToUpper and skips the row itself and rows with
		/// an empty ID; for example, "ab12" clashes with "AB12". On the first clash it shows an
		/// error naming both sites and returns false.
		/// </summary>
		private bool UniqueSiteID(SLISiteInfo a_objSLISiteInfo)
		{
			bool bUnique = true;
			foreach (SLISiteInfo objSLISiteInfo in m_alPWObjectList)
			{
				if (objSLISiteInfo != a_objSLISiteInfo && objSLISiteInfo.SiteID != "" &&
					objSLISiteInfo.SiteID.ToUpper() == a_objSLISiteInfo.SiteID.ToUpper())
				{
					MessageBox.Show
						(
						string.Format("{0}, {1} \n{2}", objSLISiteInfo.SiteName, a_objSLISiteInfo.SiteName,
						resourceManager.GetString("srDuplicateID")),
						resourceManager.GetString("srError"),
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					bUnique = false;
					break;
				}
			}

			return bUnique;
		}

		/// <summary>
		/// Saves each changed row in list order. At the first duplicate it stops and keeps the form
		/// open, but rows saved before the duplicate stay saved.
		/// </summary>
		private void btnClose_Click(object sender, System.EventArgs e)
		{
			Cursor objPreviousCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			bool bAttributesWritten = true;
			foreach (SLISiteInfo objSLISiteInfo in m_alPWObjectList)
			{
				if (objSLISiteInfo.HasSiteIDChanged)
				{
					if (UniqueSiteID(objSLISiteInfo))
					{
						SLILoggerConfig objSLILoggerConfig = m_objDatabase.GetConfigData(objSLISiteInfo.PWObject, typeof(SLILoggerConfig)) as SLILoggerConfig;
						if (objSLILoggerConfig == null)
						{
							// A site without a config gets a new one, which is then written by
							// SetConfigData.
							objSLILoggerConfig = new SLILoggerConfig(objSLISiteInfo.PWObject);
						}

						if (objSLILoggerConfig.SiteName == "")
						{
							// An empty site name is filled from the site object's name.
							objSLILoggerConfig.SiteName = objSLISiteInfo.PWObject.Name;
						}

						objSLILoggerConfig.SiteID = objSLISiteInfo.SiteID;
						// Configs whose file name contains ".virtual.setup.xml" are saved with the
						// virtual flag set.
						bool bVirtual = objSLILoggerConfig.FileName.IndexOf(".virtual.setup.xml") >= 0;
						m_objDatabase.SetConfigData(objSLILoggerConfig, bVirtual);
					}
					else
					{
						bAttributesWritten = false;
						break;
					}
				}
			}

			// The cursor is restored before the form may close.
			Cursor.Current = objPreviousCursor;

			if (bAttributesWritten)
			{
				this.Close();
			}
		}

		private void dataGrid1_DoubleClick(object sender, System.EventArgs e)
		{
			Point HitPoint = this.dataGrid1.PointToClient(System.Windows.Forms.Cursor.Position);
			System.Windows.Forms.DataGrid.HitTestInfo HitTest = this.dataGrid1.HitTest(HitPoint);
			// Only double-clicks on a column header re-sort the list. Column 0 maps to SiteName
			// and column 1 to SiteID, and the list is bound again to refresh the grid.
			if (HitTest.Type == DataGrid.HitTestType.ColumnHeader)
			{
				// Toggle the sort order
				switch (m_currentSortOrder)
				{
					case SortOrder.Ascending:
						m_currentSortOrder = SortOrder.Descending;
						break;
					case SortOrder.Descending:
						m_currentSortOrder = SortOrder.Ascending;
						break;
				}
				// the current column sorter

				ClassSorter classSorter = new ClassSorter((ClassSorter.SortByColumn) HitTest.Column,
				                                          m_currentSortOrder);

				// Tell the ArrayList to Sort
				m_alPWObjectList.Sort(classSorter);

				// Rebind the sorted list so the grid refreshes its display.

				this.dataGrid1.DataSource = m_alPWObjectList;
			}
		}
		#endregion
		#endregion

        #region IPlugInForm Implementation

        #region Properties
        /// <summary>
        /// Set in the constructor and exposed through IPlugInForm.SourcePlugIn.
        /// </summary>
        private IPlugBI m_objSourcePlugIn;
        IPlugBI IPlugInForm.SourcePlugIn
        {
            get { return m_objSourcePlugIn; }
        }

        /// <summary>
        /// The form stays open after it is created and adds no status bar panels, toolbars or
        /// property pages.
        /// </summary>
        bool IPlugInForm.CloseAfterCreate
        {
            get { return false; }
        }

        PWStatusBarPanel[] IPlugInForm.StatusBarPanels
        {
            get { return null; }
        }

        PWToolBar[] IPlugInForm.ToolBars
        {
            get { return null; }
        }

        PWTabPage[] IPlugInForm.PropertyPages
        {
            get { return null; }
        }
        #endregion

        void IPlugInForm.ApplyProperties(object sender, PlugInPropertiesEventArgs e)
        {
        }
        #endregion

	}
	#endregion class EditSiteIDForm

	#region class SLISiteInfo

	/// <summary>
	/// Wraps a site with its editable ID and remembers the ID loaded at construction, so a change
	/// can be detected.
	/// </summary>
	internal class SLISiteInfo : IComparable
	{
		#region Member Variables

		public readonly PWObject PWObject;
		private string m_strSiteID = ""; 
		private string m_strOriginalSiteID = "";

		#endregion Member Variables

		#region Properties

		public string SiteName
		{
			get { return PWObject.Name; }
		}

		public string SiteID
		{
			get { return m_strSiteID; }
			set { m_strSiteID = value; }
		}

		/// <summary>
		/// The comparison is case-sensitive, so changing "ab" to "AB" counts as a change and is
		/// saved.
		/// </summary>
		public bool HasSiteIDChanged
		{
			get { return this.SiteID != m_strOriginalSiteID; }
		}
		#endregion Properties

		#region Construction

		public SLISiteInfo(PWObject objPWObject, string strSiteID)
		{
			PWObject = objPWObject;
			m_strSiteID = strSiteID;
			m_strOriginalSiteID = m_strSiteID;
		}
		#endregion Construction

		#region Object and Interface Methods

		public override string ToString()
		{
			return this.SiteName;
		}

		/// <summary>
		/// Orders rows by site name; an argument that is not an SLISiteInfo leads to a
		/// NullReferenceException.
		/// </summary>
		public int CompareTo(object obj)
		{
			return string.Compare(this.ToString(), (obj as SLISiteInfo).ToString());
		}

		#endregion Object and Interface Methods
	}
	#endregion class SLISiteInfo

	/// <summary>
	/// Orders grid rows by the property named after the chosen column, in either direction.
	/// </summary>
	public class ClassSorter: System.Collections.IComparer
	{

		public enum SortByColumn
		{
			SiteName = 0,
			SiteID = 1,
		};

		protected SortByColumn		sortByColumn;
		protected SortOrder			sortDirection;

		public ClassSorter(SortByColumn sortByColumn, SortOrder sortDirection)
		{
			this.sortByColumn = sortByColumn;
			this.sortDirection = sortDirection;
		}

		#region IComparer Members

		public int Compare(object x, object y)
		{
			// Converting the enum to bool maps 0 (SiteName) to false and any nonzero value to
			// true, which selects the SiteID property.
			string sortColumn = Convert.ToBoolean(sortByColumn) ? "SiteID" : "SiteName";
			// Reads the property by name through reflection and compares its text form.
			string value1 = x.GetType().GetProperty(sortColumn).GetValue(x, null).ToString();
			string value2 = y.GetType().GetProperty(sortColumn).GetValue(y, null).ToString();
			
			// Descending order is produced by swapping the arguments to string.Compare.
			if (this.sortDirection == SortOrder.Ascending)
				return string.Compare(value1, value2);
			else
				return string.Compare(value2, value1);
		}
		#endregion
	}
}
