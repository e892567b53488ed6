/*
 * Imports WINS files as logging functions and saves them through the host. Exec answers the host's
 * file-dialog query with a filter tagged "WINS" and routes "importfile" to ImportData, which only
 * acts when that tag comes back. ImportData reads each selected file into a WINSFile and builds
 * one logging function per channel, plus single-reading ones for maximum, minimum and total
 * values. It then sends each one to the host's "saveloggeddata" database command. The progress bar
 * runs 0–50 across files and 50–100 across saves, and MatchChannelStrings may adjust channel names
 * before anything is saved.
 */
using System;
using System.Collections;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using DalleRex.CommonData;
using DalleRex.CommonLib;
using DalleRex.DataBaseLibrary;
using DalleRex.PlugIn;

namespace Valmebex.WINSFormat
{
	/// <summary>
	/// Each value is a distinct bit so sections combine with |; the exporter writes Title | Site |
	/// ChannelDesc | TimeInfo.
	/// </summary>
	[Flags]
	public enum WINSFileDataFlags : int
	{
		None = 0x0,
		Title = 0x1,
		Site = 0x2,
		Notes = 0x4,
		MinimumPressure = 0x8,
		MaximumPressure = 0x10,
		FlowTotal = 0x20,
		Calibration = 0x40,
		ChannelDesc = 0x80,
		TimeInfo = 0x100,
		SiteNo = 0x200,
		XiLogHostFormat = 0x400
	}

	public class WINSFileImport : IPlugBI {
		private static ResourceManager resourceManager = new ResourceManager("Valmebex.WINSFormat.Language", Assembly.GetExecutingAssembly());

		private IHostBI m_objHost;
		/// <summary>
		/// Taken from the import argument so both the read phase and the save phase of ImportData
		/// report to the same bar and see the same abort state.
		/// </summary>
		private PWProgressBar mobjPWProgressBar;

		string IPlugBI.PlugID {
			get {
				return "WINSFileImport";
			}
		}
		string IPlugBI.Name {
			get {
				return "Water Industry Standard (WINS) File Import";
			}
		}
		string IPlugBI.Version {
			get {
				return "1.00.00.00";
			}
		}
		IHostBI IPlugBI.Host {
			get {
				return m_objHost;
			}
			set {
				m_objHost = value;
			}
		}
		/// <summary>
		/// Returns true only for the two commands handled here; any other command string leaves
		/// bHandled false so the host can try elsewhere.
		/// </summary>
		bool IPlugBI.Exec(PlugCmd objPlugCommand) {
			bool bHandled = false;
			switch (objPlugCommand.Cmd) {
			case "getimportnativeinfo":
				{
					string sFilter = "WINS files (*.wins;*.csv;*.prn)|*.wins;*.csv;*.prn|All files (*.*)|*.*";
					ArrayList objFileSelectInfoArray = new ArrayList();
					// The "WINS" tag is the value ImportData later compares against
					// FileSelectInfoTag, so the two strings must stay equal.
					objFileSelectInfoArray.Add(new FileSelectInfo("WINS", resourceManager.GetString("srWINSAndSLIFileFormat"), sFilter));
					objPlugCommand.ArgOut = objFileSelectInfoArray;
					bHandled = true;
					break;
				}
			case "importfile":
				ImportData(ref objPlugCommand);
				bHandled = true;
				break;
			}
			return bHandled;
		}

		bool IPlugBI.Support(string strAction) {
			// Lower-casing makes the match case-insensitive, so "$NativeImport" also returns true.
			return strAction.ToLower() == "$nativeimport";
		}

		void IPlugBI.Init() {
		}
		void IPlugBI.Term() {
		}
		IPlugInForm IPlugBI.CreateForm(int iPlugInFormID, object objData) {
			return null;
		}
		void IPlugBI.ApplyProperties(object sender, PlugInPropertiesEventArgs e) {
		}
		PWStatusBarPanel[] IPlugBI.StatusBarPanels {
			get {
				return null;
			}
		}
		PWToolBar[] IPlugBI.ToolBars {
			get {
				return null;
			}
		}
		PWMenuItem[] IPlugBI.MenuItems {
			get {
				return null;
			}
		}
		PWContextMenuItem[] IPlugBI.ContextMenuItems(string a_strLoggerName, PWObject objPWObject) {
			return null;
		}
		PWTabPage[] IPlugBI.PropertyPages {
			get {
				return null;
			}
		}

		/// <summary>
		/// Case-insensitive substring test on the file title; the result switches on the name
		/// fix-up, midnight alignment and daily flow-total handling below.
		/// </summary>
		private bool IsXiLogFile(WINSFile objWINSFile) {
			return objWINSFile.Title.ToUpper().IndexOf("XILOG") >= 0;
		}

		/// <summary>
		/// Checks whether the site logger and a channel with this FullDescription already exist in
		/// the database. If not, and the file passes IsXiLogFile, it puts a space before trailing
		/// digits in the name so it can line up with existing channel names.
		/// </summary>
		private void MatchChannelStrings(WINSFile objWINSFile, LoggingFunction objLoggingFunction)
		{
			bool foundSiteFunction = false;
			DataBase objDataBase = m_objHost.GetAppInfo().Database as DataBase;
			PWObject objPWObject = objDataBase.FindObject(objLoggingFunction.SiteName, ObjectType.Logger, null, false);
			if (objPWObject != null)
				foundSiteFunction = objDataBase.FindObject(objLoggingFunction.FullDescription, ObjectType.Channel, objPWObject, false) != null;
			if (!foundSiteFunction && IsXiLogFile(objWINSFile))
			{
				int nLength = objLoggingFunction.Name.Length;
				// Walks back over trailing digits: "Flow12" stops at nLength 4, giving "Flow 12";
				// "Flow 12" already has the space and is left alone; "123" (all digits) and "Flow"
				// (no digits) fail the range test and are unchanged.
				while (nLength > 0 && Char.IsDigit(objLoggingFunction.Name[nLength - 1]))
					nLength--;
				if (nLength > 0 && nLength < objLoggingFunction.Name.Length)
				{
					if (objLoggingFunction.Name[nLength - 1] != ' ')
						objLoggingFunction.Name = objLoggingFunction.Name.Insert(nLength, " ");
				}
			}
		}
		/// <summary>
		/// Converts every readable selected file to logging functions first and saves them only
		/// after that, so an abort between phases saves nothing.
		/// </summary>
		private void ImportData(ref PlugCmd objPlugCommand) {

			// Show a busy cursor while data is imported
			Cursor cursorSaved = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			ImportNativeArg objImportNativeArg = (ImportNativeArg)objPlugCommand.ArgIn;
			this.mobjPWProgressBar = objImportNativeArg.UI;

			this.mobjPWProgressBar.CursorBusy = true;

			if (objImportNativeArg.FileSelectInfoTag == "WINS") {
				ArrayList objLoggingFunctionArray = new ArrayList();
				int iSuccessCount = 0;
				int i = 0;
				// Each file has its own try block, so a bad file shows a message and the loop
				// carries on with the next one.
				foreach (string sFilename in objImportNativeArg.Files) {
					try {
						if (this.mobjPWProgressBar.HasAborted) {
							break;
						}
						WINSFile objWINSFile = new WINSFile(null);
						objWINSFile.ReadFile(sFilename);
						// Moves the start forward one interval, so the first reading is stamped at
						// the end of its interval: a 00:00 start with 15-minute data becomes
						// 00:15. Export subtracts the same interval to undo this.
						objWINSFile.ReadingsStart += objWINSFile.DataInterval;
						foreach (ChannelData objChannelData in objWINSFile.Channels) {
							LoggingFunction objLoggingFunction = new LoggingFunction();
							objLoggingFunction.SiteName = objWINSFile.SiteName;
							objLoggingFunction.Name = objChannelData.Name;
							objLoggingFunction.Type = (LoggingFunctionType)objChannelData.Type;
							objLoggingFunction.DataUnits = (DataUnitsType)objChannelData.Units;
							// Units decide the readings type: per-hour flow units give
							// MaximumIntervalFlow and everything else gives None.
							objLoggingFunction.ReadingsType = (ReadingsType)SetReadingType(objLoggingFunction.DataUnits.DataUnitsEnum);
							objLoggingFunction.DataInterval = objWINSFile.DataInterval;
							objLoggingFunction.AddLoggedDataBlock(objWINSFile.ReadingsStart, objChannelData.DataReadings, (DataUnitsEnum)objLoggingFunction.DataUnits);
							MatchChannelStrings(objWINSFile, objLoggingFunction);
							objLoggingFunctionArray.Add(objLoggingFunction);

							// Check for extra data
							if ((objChannelData.Flags & ChannelDataFlags.Maximum) == ChannelDataFlags.Maximum) {
								objLoggingFunction = new LoggingFunction();
								objLoggingFunction.SiteName = objWINSFile.SiteName;
								objLoggingFunction.Name = objChannelData.Name;
								objLoggingFunction.Type = (LoggingFunctionType)objChannelData.Type;
								objLoggingFunction.ReadingsType = (ReadingsType)ReadingsTypeEnum.Maximum;
								objLoggingFunction.DataUnits = objChannelData.MaxUnits;
								objLoggingFunction.DataInterval = TimeSpan.FromSeconds(objWINSFile.DataInterval.TotalSeconds * objChannelData.DataReadings.Count);
								DateTime dtStart = objWINSFile.ReadingsStart;
								// For IsXiLogFile files the single value is pinned to midnight of
								// the start day with a one-day interval, whatever the reading
								// count.
								if (IsXiLogFile(objWINSFile)) {
									if (objWINSFile.ReadingsStart.Hour > 0 || objWINSFile.ReadingsStart.Minute > 0 || objWINSFile.ReadingsStart.Second > 0) {
										dtStart = new DateTime(objWINSFile.ReadingsStart.Year, objWINSFile.ReadingsStart.Month, objWINSFile.ReadingsStart.Day, 0, 0, 0);
									}
									objLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0);
								}
								ArrayList aMax = new ArrayList();
								aMax.Add(objChannelData.Max);
								objLoggingFunction.AddLoggedDataBlock(dtStart, aMax, (DataUnitsEnum)objLoggingFunction.DataUnits);
								MatchChannelStrings(objWINSFile, objLoggingFunction);
								objLoggingFunctionArray.Add(objLoggingFunction);
							}
							if ((objChannelData.Flags & ChannelDataFlags.Minimum) == ChannelDataFlags.Minimum) {
								objLoggingFunction = new LoggingFunction();
								objLoggingFunction.SiteName = objWINSFile.SiteName;
								objLoggingFunction.Name = objChannelData.Name;
								objLoggingFunction.Type = (LoggingFunctionType)objChannelData.Type;
								objLoggingFunction.ReadingsType = (ReadingsType)ReadingsTypeEnum.Minimum;
								objLoggingFunction.DataUnits = objChannelData.MinUnits;
								objLoggingFunction.DataInterval = TimeSpan.FromSeconds(objWINSFile.DataInterval.TotalSeconds * objChannelData.DataReadings.Count);
								DateTime dtStart = objWINSFile.ReadingsStart;
								if (IsXiLogFile(objWINSFile)) {
									if (objWINSFile.ReadingsStart.Hour > 0 || objWINSFile.ReadingsStart.Minute > 0 || objWINSFile.ReadingsStart.Second > 0) {
										dtStart = new DateTime(objWINSFile.ReadingsStart.Year, objWINSFile.ReadingsStart.Month, objWINSFile.ReadingsStart.Day, 0, 0, 0);
									}
									objLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0);
								}
								ArrayList aMin = new ArrayList();
								aMin.Add(objChannelData.Min);
								objLoggingFunction.AddLoggedDataBlock(dtStart, aMin, (DataUnitsEnum)objLoggingFunction.DataUnits);
								MatchChannelStrings(objWINSFile, objLoggingFunction);
								objLoggingFunctionArray.Add(objLoggingFunction);
							}
							// Flow totals are only understood for IsXiLogFile files, as a daily
							// interval total; any other file throws here.
							if ((objChannelData.Flags & ChannelDataFlags.Total) == ChannelDataFlags.Total) {
								objLoggingFunction = new LoggingFunction();
								objLoggingFunction.SiteName = objWINSFile.SiteName;
								objLoggingFunction.Name = objChannelData.Name;
								objLoggingFunction.Type = (LoggingFunctionType)objChannelData.Type;
								DateTime dtStart = objWINSFile.ReadingsStart;
								if (IsXiLogFile(objWINSFile)) {
									objLoggingFunction.ReadingsType = (ReadingsType)ReadingsTypeEnum.DailyIntervalFlowTotal;
									if (objWINSFile.ReadingsStart.Hour > 0 || objWINSFile.ReadingsStart.Minute > 0 || objWINSFile.ReadingsStart.Second > 0) {
										dtStart = new DateTime(objWINSFile.ReadingsStart.Year, objWINSFile.ReadingsStart.Month, objWINSFile.ReadingsStart.Day, 0, 0, 0);
									}
									objLoggingFunction.DataInterval = new TimeSpan(1, 0, 0, 0);
								}
								else {
									// Caught by the per-file handler, so the file is not counted
									// as a success. Functions already added to the list for this
									// file stay there and are still saved.
									throw new ImportWINSException("Unable to determine flow total type - " + sFilename);
								}
								objLoggingFunction.DataUnits = objChannelData.TotalUnits;
								ArrayList aTotal = new ArrayList();
								aTotal.Add(objChannelData.Total);
								objLoggingFunction.AddLoggedDataBlock(dtStart, aTotal, (DataUnitsEnum)objLoggingFunction.DataUnits);
								MatchChannelStrings(objWINSFile, objLoggingFunction);
								objLoggingFunctionArray.Add(objLoggingFunction);
							}
						}
						// i advances only after a file converts without error, so failed files do
						// not move the progress bar forward.
						i++;
						iSuccessCount++;

						// Integer arithmetic over the first half of the bar: with 4 files, the
						// second success gives 2*50/4 = 25.
						this.mobjPWProgressBar.Progress = (i * 50) / objImportNativeArg.Files.Length;
						this.mobjPWProgressBar.Service();
					}
					catch (Exception excThrow) {
						// Reports the failing file and carries on; iSuccessCount is not
						// incremented.
						ModelessMessageBox.Show(sFilename + "\n" + excThrow.Message, "WINS Import");
					}
				}
				int j = 0;
				// Second phase: each collected function goes to the host's database plug-in, and
				// an empty list skips the loop, so no division by zero occurs.
				foreach (LoggingFunction objLoggingFunction in objLoggingFunctionArray) {
					if (this.mobjPWProgressBar.HasAborted) {
						break;
					}
					PlugCmd objPlugCmdSave = new PlugCmd(this, "DataBase", "saveloggeddata", objLoggingFunction);
					m_objHost.Execute(objPlugCmdSave);

					j++;
					// Second half of the bar: with 10 functions, the fifth save gives 5*50/10 + 50
					// = 75.
					this.mobjPWProgressBar.Progress = (j * 50) / objLoggingFunctionArray.Count + 50;
				}

				// Return count of successfully imported files
				objPlugCommand.ArgOut = iSuccessCount;
			}
			// Restores the cursor and busy state for both the WINS and the non-WINS path.
			Cursor.Current = cursorSaved;

			this.mobjPWProgressBar.CursorBusy = false;
		}
		/// <summary>
		/// Maps data units to a readings type: m3Hr and ftHr give MaximumIntervalFlow, and every
		/// other unit gives None.
		/// </summary>
		private ReadingsTypeEnum SetReadingType(DataUnitsEnum a_enDataUnitsEnum) {
			ReadingsTypeEnum enReadingsType = ReadingsTypeEnum.None;

			switch (a_enDataUnitsEnum) {
			case DataUnitsEnum.m3Hr:
			case DataUnitsEnum.ftHr:
				enReadingsType = ReadingsTypeEnum.MaximumIntervalFlow;
				break;
			}
			return enReadingsType;
		}
	}
}
