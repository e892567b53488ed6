using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Threading;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Globalization;
using Valmebex.Utilities;
using DalleRex.CommonLib;
using DalleRex.CommonData;

namespace Valmebex.WINSFormat
{
	/// <summary>Reading and writing of WINS (ASCII text file format for pressure/flow data)</summary>
	public class WINSFile
	{
		/// <summary>Default extension</summary>
		public const string DEFAULT_EXTENSION = "prn";

		/// <summary>File specific keyword (with single quote marking)</summary>
		private const string WFP_TEXT = "'TEXT','";
		/// <summary>File specific keyword (with single quote marking)</summary>
		private const string WFP_CHANNEL = "'CH',";
		/// <summary>File specific keyword (with single quote marking)</summary>
		private const string WFP_TIME = "'TIME',";		
		/// <summary>File specific keyword (with double quote marking)</summary>
		private const string WFP_TEXT_EXT = "\"TEXT\"";
		/// <summary>File specific keyword (with double quote marking)</summary>
		private const string WFP_CHANNEL_EXT = "\"CH\",";
		/// <summary>File specific keyword (with double quote marking)</summary>
		private const string WFP_TIME_EXT = "\"TIME\",";
		/// <summary>File specific keyword</summary>
		private const string TSC_SITE_NAME_EXT = "SITE NAME:";
		/// <summary>File specific keyword</summary>
		private const string TSC_LOCATION_EXT = "LOCATION:";
		/// <summary>File specific keyword</summary>
		private const string TSC_SITE_NO_EXT = "SITE NO.:";
		/// <summary>File specific keyword</summary>
		private const string TSC_SITE = "SITE:";
		/// <summary>File specific keyword</summary>
		private const string TSC_SITE_NO = "SITE N";
		/// <summary>File specific keyword</summary>
		private const string TSC_NOTE = "NOTE:";
		/// <summary>File specific keyword</summary>
		private const string TSC_TITLE = "TITLE:";
		/// <summary>File specific keyword</summary>
		private const string TSC_FLOW_TOTAL = "FLOW TOTAL";
		/// <summary>File specific keyword</summary>
		private const string TSC_CALIBRATION = "CALIBRATION";
		/// <summary>File specific keyword</summary>
		private const string TSC_MIN_PRESSURE = "MINIMUM PRESSURE";
		/// <summary>File specific keyword</summary>
		private const string TSC_MAX_PRESSURE = "MAXIMUM PRESSURE";

		/// <summary>Store resource manager object to resource file.</summary>
		private static ResourceManager resourceManager = new ResourceManager("Valmebex.WINSFormat.Language", Assembly.GetExecutingAssembly());
		/// <summary>Data found in file</summary>
		public WINSFileDataFlags Flags;
		/// <summary>Current line in file</summary>
		private int iLineNum = 0;
		/// <summary>Storage for start time readings</summary>
		private DateTime m_dtReadingsStart = new DateTime(0);
		/// <summary>Stores the filename</summary>
		private string m_strFileName = "";
		/// <summary>Resource manager for the common data strings (time unit names)</summary>
		private ResourceManagerEx objCommonDataResourceManager = new ResourceManagerEx("DalleRex.CommonData.Language", Assembly.GetAssembly(typeof(LoggingFunction)));
		/// <summary>Indicates whether there are multiple WINS formats in one file</summary>
		private bool m_blnMultipleWins;

		/// <summary>Defines a value entry</summary>
		private class ValueInfo
		{
			/// <summary>The numeric value</summary>
			public readonly double Value;
			/// <summary>Units</summary>
			public readonly string Description = "";

			/// <summary>Constructor</summary>
			public ValueInfo(double dValue, string strDescription)
			{
				Value = dValue;
				Description = strDescription;
			}
		}

		/// <summary>Channel/logging function/device type (e.g. 'AIR FLOW RATE')</summary>
		public string ChannelType
		{
			get { return m_strChannelType; }
			set { m_strChannelType = value; }
		}
		/// <summary>Logging function/device type (e.g. 'AIR FLOW RATE')</summary>
		private string m_strChannelType = "";
		
		/// <summary>Title of data in file</summary>
		public string Title = "";
		/// <summary>Site name</summary>
		public string SiteName = "";
		/// <summary>Site ID</summary>
		public string SiteID = "";
		/// <summary>Data readings with no value</summary>
		public string NoDataValue = LoggingFunction.NO_VALUE.ToString("F2");
		/// <summary>Collection of data and device information text</summary>
		public string Notes = "";

		/// <summary>Date readings start</summary>
		public DateTime ReadingsStart
		{
			get { return m_dtReadingsStart; }
			set { m_dtReadingsStart = value; }
		}
		/// <summary>Units of data readings</summary>
		public string DataIntervalUnits = "";
		
		/// <summary>Forces a lower case channel type (i.e. for Flow = 'flow')
		/// <para>The channel type used to be specified in lower case,
		/// but recently changed to uppercase. 'True' forces lower case</para>
		/// </summary>
		public bool ForceLowerCaseChannelType = true;

		/// <summary>Data readings time span</summary>
		public TimeSpan DataInterval = TimeSpan.FromSeconds(0);

		/// <summary>Collection of data readings</summary>
		public ArrayList Channels = new ArrayList();
		/// <summary>Undefined information stored in the file</summary>
		public ArrayList OtherItems = new ArrayList();
		/// <summary>If true, we automatically number data channels from 1 to UppderLimit.
		/// If false, we use DalleRex channel number</summary>
		public bool AutoNumberChannels = true;
		/// <summary>The file encoding</summary>
		public Encoding TextEncoding { get; set; }
		/// <summary>Constructor</summary>
		public WINSFile(Encoding textEncoding)
		{
			if (textEncoding == null)
				this.TextEncoding = Encoding.Default;
			else
				this.TextEncoding = textEncoding;
		}

		/// <summary>Retrieves readings from a DalleRex Logging Function object
		/// from the start to the finish of the sample period defined within
		/// the Logging Function object</summary>
		public bool FromLoggingFunction(LoggingFunction objLoggingFunction)
		{
			return FromLoggingFunction(objLoggingFunction, objLoggingFunction.DataStart, objLoggingFunction.DataFinish);
		}

		/// <summary>Retrieves readings from a DalleRex Logging Function object
		/// from dtStart to dtEnd datetimes</summary>
		public bool FromLoggingFunction(LoggingFunction objLoggingFunction, DateTime dtStart, DateTime dtEnd)
		{
			return FromLoggingFunction(objLoggingFunction, dtStart, dtEnd, 1, DataUnitsEnum.Undefined);
		}
		/// <summary>Retrieves readings from a DalleRex Logging Function object
		/// from dtStart to dtEnd datetimes, using the Channel Number</summary>
		public bool FromLoggingFunction(LoggingFunction objLoggingFunction, DateTime dtStart, DateTime dtEnd, int iChannelNumber)
		{
			return FromLoggingFunction(objLoggingFunction, dtStart, dtEnd, iChannelNumber, DataUnitsEnum.Undefined);
		}

		/// <summary>Retrieves readings from a DalleRex Logging Function object
		/// from dtStart to dtEnd datetimes, using the Channel Number and Data Units</summary>
		public bool FromLoggingFunction(LoggingFunction objLoggingFunction, DateTime dtStart, DateTime dtEnd, int iChannelNumber, DataUnitsEnum eDataUnits)
		{
			bool bPulses = false;

			switch(objLoggingFunction.ReadingsType.ReadingsTypeEnum)
			{
				case(ReadingsTypeEnum.Differential):
				case(ReadingsTypeEnum.Accumulator):
				case(ReadingsTypeEnum.ProportionalDifferential):
				{
					Title = resourceManager.GetString("srWaterIndustryStandardFile");
					SiteName = objLoggingFunction.SiteName;
					Notes = "";
					DataIntervalUnits = LoggingFunction.GetMostAppropriateTimeUnitsDesc(objLoggingFunction.DataInterval);
					DataInterval = objLoggingFunction.DataInterval;

					Channels.Clear();

					ChannelData objChannelData = new ChannelData();
					objChannelData.Name = objLoggingFunction.Name;
					objChannelData.Type = (LoggingFunctionEnum)objLoggingFunction.Type;
					// The channel type name is taken in English form only when the current culture
					// is English.
					m_strChannelType = objLoggingFunction.Type.ToString(Thread.CurrentThread.CurrentCulture.Name.ToUpper().StartsWith("EN"));
					objChannelData.Units = (eDataUnits==DataUnitsEnum.Undefined) ? (DataUnitsEnum)objLoggingFunction.DataUnits : eDataUnits;

					if(objLoggingFunction.ReadingsType.ReadingsTypeEnum == ReadingsTypeEnum.Accumulator)
					{
						// Accumulator readings are pulse counts per interval; pulses per second or
						// minute are relabelled as litres, and each reading is later divided by
						// the interval in seconds, or in minutes for litres per minute.
						bPulses = true;
						switch((DataUnitsEnum)objChannelData.Units)
						{
							case(DataUnitsEnum.PulsesPerSecond):
								objChannelData.Units = (DataUnitsEnum.LitresPerSecond);
								break;
							case(DataUnitsEnum.PulsesPerMinute):
								objChannelData.Units = (DataUnitsEnum.LitresPerMinute);
								break;
						}
					}

					// Channel number -1 means 1. For numbers up to 1, a name ending "B" adds 1,
					// differential pressure starts at 3, and a '2' before any A/B adds 3, e.g.
					// differential pressure "X2B" gives 7.
					objChannelData.Number = (iChannelNumber==-1)?1:iChannelNumber;
					if(iChannelNumber <= 1)
					{
						// Determine some holistic parameters
						if(objChannelData.Type == LoggingFunctionEnum.DifferentialPressure)
						{
							objChannelData.Number = 3;
						}
						// A one-character name, or "A"/"B" alone, makes this index negative and
						// the lookup below throws.
						int iPos = objChannelData.Name.Length -1;
						string strName = objChannelData.Name.ToUpper();
						if(strName.EndsWith("A"))
						{
							iPos--;
						}
						else if(strName.EndsWith("B"))
						{
							objChannelData.Number++;
							iPos--;
						}
						if(strName[iPos]=='2')
						{
							objChannelData.Number += 3;
						}
					}

					objChannelData.DataReadings.Clear();
					bool bMoreData;
					double fReading;
					DateTime dtReading;					

					if(bPulses)
					{
						bMoreData = objLoggingFunction.GetFirstReading(out fReading, out dtReading, dtStart, true);
					}
					else
					{
						bMoreData = objLoggingFunction.GetFirstReading(out fReading, out dtReading, dtStart, objChannelData.Units, true, true);
					}

					// The start time is that of the first reading returned, which may be later
					// than the requested start.
					ReadingsStart = dtReading;

					while(bMoreData)
					{
						if(bPulses)
						{
							// Pulse counts are turned into a rate in the units of the channel, e.g.
							// 300 pulses over a 900 second interval give 0.333 a second, or 20 a minute.
							objChannelData.DataReadings.Add((double)fReading / (objChannelData.Units == DataUnitsEnum.LitresPerMinute ? objLoggingFunction.DataInterval.TotalMinutes : objLoggingFunction.DataInterval.TotalSeconds));
						}
						else
						{
							objChannelData.DataReadings.Add((double)(fReading));
						}
						bMoreData = objLoggingFunction.GetNextReading(out fReading, out dtReading, dtEnd);
					}
					Channels.Add(objChannelData);

					if(Channels.Count > 0)
					{
						// Success means at least one reading was collected; other readings types
						// return false and leave the channels unchanged.
						return (Channels[0] as ChannelData).DataReadings.Count > 0;
					}
					else
						return false;
				}
			}
			return false;
		}

		/// <summary>Reads a WINS/TSC file</summary>
		public bool ReadFile(string strFilename)
		{
			bool bValidFile = false;			
			m_blnMultipleWins = false;
			Cursor currentCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			CultureInfo ciCurrentCulture = Thread.CurrentThread.CurrentCulture;			
			StreamReader sr = null;

			try
			{
				// Force the data to be read in culture invariant
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
				// The file is read in TextEncoding unless it starts with a byte order mark.
				sr = new StreamReader(strFilename, this.TextEncoding, true);
				m_strFileName = strFilename;

				// Loop through the file and pull out the relevant information
				bool bDataSection = false;

				iLineNum = 0;
				Flags = WINSFileDataFlags.None;
				int iNumDataReadings = 0;

				ArrayList arFlowTotals = new ArrayList();
				ArrayList arMinPressures = new ArrayList();
				ArrayList arMaxPressures = new ArrayList();
				ArrayList arCalibrations = new ArrayList();

				string strLine;
				// The loop stops early once the data section has begun but the file has been
				// judged invalid, so trailing lines are never read after a bad data row.
				while(((strLine = sr.ReadLine()) != null) && (!bDataSection || bValidFile))
				{
					iLineNum++;
					strLine = strLine.Trim();

					if(strLine != "")
					{
						if(bDataSection)
						{
							AddDataItem(strLine, ref bValidFile);
						}
						else
						{
							try
							{
								string strUppercaseLine = strLine.ToUpper();

								if(strUppercaseLine.StartsWith(WFP_CHANNEL)
									|| strUppercaseLine.StartsWith(WFP_CHANNEL_EXT))
								{
									ParseChannelDescription(strLine);
								}                                    
								else if(strUppercaseLine.StartsWith(WFP_TIME)
									|| strUppercaseLine.StartsWith(WFP_TIME_EXT))
								{
									ParseTimeInfo(strLine, ref iNumDataReadings, ref bDataSection, ref bValidFile);
								}                                    
								else if(strUppercaseLine.StartsWith(WFP_TEXT)
									|| strUppercaseLine.StartsWith(WFP_TEXT_EXT))
								{
									// The TEXT prefix length is used for both quote styles; the
									// single and double quoted forms differ in length, so the
									// remainder passed on depends on which prefix matched.
									ParseHeaderInfo(strLine.TrimStart().Substring(WFP_TEXT.Length, strLine.Length - WFP_TEXT.Length), ref arFlowTotals, ref arMinPressures, ref arMaxPressures, ref arCalibrations);
								}                                    
								else
								{
									OtherItems.Add(strLine);
								}
							}                                
							catch(ImportWINSException objE)
							{
								throw objE;
							}
							catch(LoggedDataException objE)
							{
								throw objE;
							}
							catch(Exception objE)
							{
								throw new ImportWINSException(m_strFileName + " - Invalid header info in WINS file on line " + iLineNum.ToString() + ".", objE);
							}
						}
					}
				}
				// The detected encoding is kept so a later write uses the same encoding as the
				// file read.
				this.TextEncoding = sr.CurrentEncoding;

				AddHeaderItemsToChannels(arFlowTotals, arMinPressures, arMaxPressures, arCalibrations);
				CheckMinimumRequirements(iNumDataReadings, ref bValidFile);
			}
			catch(Exception objE)
			{
				throw objE;
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = ciCurrentCulture;
				if(sr!=null)
				{
					sr.Close();
				}
			}

			Cursor.Current = currentCursor;
			return bValidFile;
		}

		/// <summary>
		/// Writes a WINS file using the default number format and without the
		/// InfoWorks date format.
		/// </summary>
		public bool WriteFile(string a_strFilename)
		{
			return WriteFile(a_strFilename, "", false, false);
		}

		/// <summary>Writes a WINS/TSC file</summary>
		public bool WriteFile(string a_strFilename, string a_strNumberFormat)
		{            
			return WriteFile(a_strFilename, a_strNumberFormat, false, false);
		}

		/// <summary>
		/// Writes WINS file. 
		/// If the 3rd parameter is true the start date is written in the form
		/// required by InfoWorks
		/// </summary>
		public bool WriteFile(string a_strFilename, string a_strNumberFormat, bool a_blnInfoWorks, bool blnAbbreviated)
		{
			bool bValidFile = false;
            
            // The XiLog dialect writes F6 numbers, lower case unit descriptions and the notes
            // text, while other dialects write their own layouts.
            bool blnXiLog = (Flags & WINSFileDataFlags.XiLogHostFormat) == WINSFileDataFlags.XiLogHostFormat;
            
			/* Determine if we have data to output, otherwise return false! */
			foreach(ChannelData objChannel in Channels)
			{
				if(objChannel.DataReadings.Count > 0)
				{
					bValidFile = true;
					break;
				}
			}
			// An existing file is never overwritten; the call reports that nothing was written.
			if(File.Exists(a_strFilename))
			{                
				return false;
			}
			/* Otherwise write the file and return true */
			if(bValidFile)
			{
				StreamWriter sw = null;
				try
				{
					sw = new StreamWriter(a_strFilename, false, this.TextEncoding);
                    
					LanguageConversion objLanguageConversion;
					objLanguageConversion = new LanguageConversion();
					objLanguageConversion.NumberFormat.NumberDecimalDigits = 6;

					ChannelData objChannel = Channels[0] as ChannelData;

					// Write file header info
					if((Flags & WINSFileDataFlags.Title) == WINSFileDataFlags.Title)
					{
						string strTitle = (Title == "") ? resourceManager.GetString("srWaterIndustryStandardFile") : Title;
						sw.WriteLine("'text','Title:" + strTitle + "'");
					}
					if((Flags & WINSFileDataFlags.Site) == WINSFileDataFlags.Site)
					{
						sw.WriteLine("'text','Site: " + this.SiteName + "'");
					}
					if((Flags & WINSFileDataFlags.SiteNo) == WINSFileDataFlags.SiteNo)
					{
						sw.WriteLine("'text','Site No.: " + this.SiteID + "'");
					}
					if((Flags & WINSFileDataFlags.Notes) == WINSFileDataFlags.Notes)
					{
						if(blnXiLog)
							sw.WriteLine("'text','Notes: " + this.Notes + "'");
						else
							sw.WriteLine("'text','Notes: '");
					}
					if((Flags & WINSFileDataFlags.MinimumPressure) == WINSFileDataFlags.MinimumPressure)
					{
						if(blnXiLog)
						{
							string Minimum = string.Empty;
							if(objChannel.Min != LoggingFunction.NO_VALUE)
							{
								Minimum = objChannel.Min.ToString("F6", objLanguageConversion.NumberFormat) + " " + objChannel.MinUnits.Description.ToLower();
							}

							sw.WriteLine("'text','minimum pressure: " + Minimum + "'");
						}
						else
						{
							sw.WriteLine("'text','Minimum pressure: " + objChannel.Min + " " + objChannel.MinUnits + "'");
						}
					}

					if((Flags & WINSFileDataFlags.MaximumPressure) == WINSFileDataFlags.MaximumPressure)
					{
						if(blnXiLog)
						{
							string Maximum = string.Empty;

							if(objChannel.Max != LoggingFunction.NO_VALUE)
							{
								Maximum = objChannel.Max.ToString("F6", objLanguageConversion.NumberFormat) + " " + objChannel.MaxUnits.Description.ToLower();
							}

							sw.WriteLine("'text','maximum pressure: " + Maximum + "'");
						}
						else
						{
							sw.WriteLine("'text','Maximum pressure: " + objChannel.Max + " " + objChannel.MaxUnits + "'");
						}
					}

					if((Flags & WINSFileDataFlags.FlowTotal) == WINSFileDataFlags.FlowTotal)
					{
						if(blnXiLog)
						{
							string FlowTotal = string.Empty;

							if(objChannel.Total != LoggingFunction.NO_VALUE)
							{
								FlowTotal = objChannel.Total.ToString("F0", objLanguageConversion.NumberFormat) + " " + objChannel.TotalUnits.Description.ToLower();
							}

							sw.WriteLine("'text','flow total: " + FlowTotal + "'");
						}
						else
						{
							sw.WriteLine("'text','Flow total: " + objChannel.Total + " " + objChannel.TotalUnits + "'");
						}
					}

					if((Flags & WINSFileDataFlags.Calibration) == WINSFileDataFlags.Calibration)
					{
						string strCalibration = string.Format("'text','Calibration1: {0}: {1:0.000000}'",
							objChannel.CalibrationDesc, objChannel.Calibration);
						sw.WriteLine(strCalibration);
					}

					// Write channel descriptions
					if((Flags & WINSFileDataFlags.ChannelDesc) == WINSFileDataFlags.ChannelDesc)
					{
						sw.WriteLine(string.Format("'ch',{0},'{1}','{2}'",
							AutoNumberChannels ? 1 : objChannel.Number,
							ForceLowerCaseChannelType ? m_strChannelType.ToLower() : m_strChannelType,
							new DataUnitsType(objChannel.Units).ToString(true)));
					}

					// Write data header info
					if((Flags & WINSFileDataFlags.TimeInfo) == WINSFileDataFlags.TimeInfo)
					{						
						if(blnXiLog)
						{
							string time = m_dtReadingsStart.ToString("HH:mm", objLanguageConversion.DateTimeFormat);

							if(ReadingsStart.Second != 0)
							{
								time = m_dtReadingsStart.ToString("HH:mm:ss", objLanguageConversion.DateTimeFormat);
							}

							double dataTimeSpan = (double)LoggingFunction.GetMostAppropriateTimeUnits(DataInterval);
                            
							string dataInterval = LoggingFunction.GetMostAppropriateTimeUnitsDesc(DataInterval, true);                            
                            
							// The quote character of the unit text is taken from the TEXT keyword
							// so it matches the header lines.
							string info = "'time'," +
								m_dtReadingsStart.Date.ToString(objLanguageConversion.DateTimeFormat).Substring(0, 10)+","+time +
								","+
								dataTimeSpan.ToString("F1", objLanguageConversion.NumberFormat) + "," + WFP_TEXT.Substring(0, 1)+dataInterval+WFP_TEXT.Substring(0, 1) + "," + objChannel.DataReadings.Count.ToString();                            
                            							
							sw.WriteLine(info);                            
						}
						else if(a_blnInfoWorks)
						{
							// For InfoWorks the two characters at position 6 of the short date are
							// removed and dashes become slashes.
							sw.WriteLine("'time'," + m_dtReadingsStart.ToShortDateString().Remove(6, 2).Replace(@"-", @"/") + "," + m_dtReadingsStart.ToShortTimeString() + "," + String.Format("{0,1:F1}", (LoggingFunction.GetMostAppropriateTimeUnits(DataInterval))) + "," + WFP_TEXT.Substring(0, 1) + LoggingFunction.GetMostAppropriateTimeUnitsDesc(DataInterval, blnAbbreviated) + WFP_TEXT.Substring(0, 1) + "," + objChannel.DataReadings.Count.ToString());
						}
						else
						{
							sw.WriteLine("'time'," + m_dtReadingsStart.ToShortDateString() + "," + m_dtReadingsStart.ToShortTimeString() + "," + String.Format("{0,1:F1}", (LoggingFunction.GetMostAppropriateTimeUnits(DataInterval))) + "," + WFP_TEXT.Substring(0, 1) + LoggingFunction.GetMostAppropriateTimeUnitsDesc(DataInterval, blnAbbreviated) + WFP_TEXT.Substring(0, 1) + "," + objChannel.DataReadings.Count.ToString());
						}
					}

					// Write each data values
					foreach(double dblReading in objChannel.DataReadings)
					{
						// Readings marked as no value are written as the no-data text rather than
						// as a number.
						if(LoggingFunction.IsNoValueReading(dblReading))
						{
							sw.WriteLine(NoDataValue);
						}
						else
						{
							if(blnXiLog)
							{
								sw.WriteLine(dblReading.ToString("F6", objLanguageConversion.NumberFormat));
							}
							else
							{
								sw.WriteLine(dblReading.ToString(a_strNumberFormat));
							}
						}
					}
				}
				catch
				{
					bValidFile = false;
				}
				finally
				{
					if(sw != null)
					{
						sw.Close();
					}
				}
			}
			return bValidFile;
		}

		/// <summary>Reads header information</summary>
		private void ParseHeaderInfo(string strLine, ref ArrayList arFlowTotals, ref ArrayList arMinPressures, ref ArrayList arMaxPressures, ref ArrayList arCalibrations)
		{
			string strUppercaseLine = strLine.ToUpper();
			// Get header info         
			if(strUppercaseLine.StartsWith(TSC_SITE))
			{
				Flags |= WINSFileDataFlags.Site;
				SiteName = strLine.Substring(TSC_SITE.Length, strLine.Length - TSC_SITE.Length - 1).TrimStart();
			}
			else if(strUppercaseLine.StartsWith(TSC_SITE_NAME_EXT))
			{
				Flags |= WINSFileDataFlags.Site;
				SiteName = strLine.Substring(TSC_SITE_NAME_EXT.Length, strLine.Length - TSC_SITE_NAME_EXT.Length - 1).Trim();
			}
			else if(strUppercaseLine.StartsWith(TSC_LOCATION_EXT))
			{
				Flags |= WINSFileDataFlags.Site;
				SiteName = strLine.Substring(TSC_LOCATION_EXT.Length, strLine.Length - TSC_LOCATION_EXT.Length - 1).Trim();
			}
			else if(strUppercaseLine.StartsWith(TSC_SITE_NO_EXT))
			{
				Flags |= WINSFileDataFlags.SiteNo;
				SiteID = strLine.Substring(TSC_SITE_NO_EXT.Length, strLine.Length - TSC_SITE_NO_EXT.Length - 1).Trim();
			}
			else if(strUppercaseLine.StartsWith(TSC_SITE_NO))
			{
				Flags |= WINSFileDataFlags.SiteNo;
				SiteID = strLine.Substring(TSC_SITE_NO.Length, strLine.Length - TSC_SITE_NO.Length - 1).TrimStart();
			}
			else if(strUppercaseLine.StartsWith(TSC_NOTE))
			{
				Flags |= WINSFileDataFlags.Notes;
				Notes = strLine.Substring(TSC_NOTE.Length, strLine.Length - TSC_NOTE.Length - 1).TrimStart();
			}
			else if(strUppercaseLine.StartsWith(TSC_TITLE))
			{
				Flags |= WINSFileDataFlags.Title;
				Title = strLine.Substring(TSC_TITLE.Length, strLine.Length - TSC_TITLE.Length - 1).TrimStart();
			}                                    
			else if(strUppercaseLine.StartsWith(TSC_FLOW_TOTAL))
			{
				GrowArray(ref arFlowTotals, ref strLine, TSC_FLOW_TOTAL);
				double dValue;
				string strDesc;
				SplitNumberAndDesc(strLine, out dValue, out strDesc);
				arFlowTotals.Add(new ValueInfo(dValue, strDesc));
			}
			else if(strUppercaseLine.StartsWith(TSC_CALIBRATION))
			{
				GrowArray(ref arCalibrations, ref strLine, TSC_CALIBRATION);
				string[] strSplit = strLine.Split(':');
				if(m_blnMultipleWins)
				{
					SortMultiArray(ref strSplit);
				}
				// Parts are taken as description and value pairs, e.g. "desc: 1.5" gives
				// description "desc" and value 1.5; a trailing quote is stripped first.
				for(int i = 1; i < strSplit.Length; i+=2)
				{
					if(strSplit[i].Length >0 && (strSplit[i][strSplit[i].Length-1]) == '\'')
					{
						strSplit[i] = strSplit[i].Substring(0, strSplit[i].Length - 1);
					}
					// Any value containing NAN is replaced by the no-data value before conversion,
					// so it is stored as that value rather than failing to parse.
					if(strSplit[i].ToUpper().IndexOf("NAN") >= 0)
					{
						strSplit[i] = this.NoDataValue;
					}
					arCalibrations.Add(new ValueInfo(Convert.ToDouble(strSplit[i].Trim()), strSplit[i-1].Trim()));
				}
			}
			else if(strUppercaseLine.StartsWith(TSC_MIN_PRESSURE))
			{
				GrowArray(ref arMinPressures, ref strLine, TSC_MIN_PRESSURE);
				double dValue;
				string strDesc;
				SplitNumberAndDesc(strLine, out dValue, out strDesc);
				arMinPressures.Add(new ValueInfo(dValue, strDesc));
			}
			else if(strUppercaseLine.StartsWith(TSC_MAX_PRESSURE))
			{
				GrowArray(ref arMaxPressures, ref strLine, TSC_MAX_PRESSURE);
				double dValue;
				string strDesc;
				SplitNumberAndDesc(strLine, out dValue, out strDesc);
				arMaxPressures.Add(new ValueInfo(dValue, strDesc));
			}
			else
			{
				OtherItems.Add(strLine);
			}
		}

		/// <summary>Reads channel description in the WINS file</summary>
		private void ParseChannelDescription(string strLine)
		{
			string[] strSplit = strLine.Split(',');
			try
			{
				ChannelData objChannel = new ChannelData();
				// The channel number is only checked to fit in a byte; its value is not kept.
				System.Convert.ToByte(strSplit[1].Trim());
				objChannel.Name = strSplit[2].Trim().Substring(1, strSplit[2].Trim().Length - 2);
				/* Prime expects a number at the end of site name, therefore add one
				if we have a > 1 site and ensure there is a space between name/number */
				string strChannelNumber = "";
				// The site number in the file name (" A1", " D2" and so on) replaces any final
				// digit of the channel name so the name ends in a space and that number.
				if(m_strFileName.IndexOf(" A2") > 0 || m_strFileName.IndexOf(" D2") > 0)
				{
					strChannelNumber = "2";
				}
				else if(m_strFileName.IndexOf(" A1") > 0 || m_strFileName.IndexOf(" D1") > 0)
				{
					strChannelNumber = "1";
				}
				if(strChannelNumber.Length > 0)
				{
					if(Char.IsDigit(objChannel.Name[objChannel.Name.Length - 1]))
					{
						objChannel.Name = objChannel.Name.Substring(0, objChannel.Name.Length - 1);
					}
					objChannel.Name = objChannel.Name + " " + strChannelNumber;
				}
				if(objChannel.Name.Length > 2 && Char.IsDigit(objChannel.Name[objChannel.Name.Length - 1])
					&& objChannel.Name[objChannel.Name.Length - 2] != ' ')
				{
					/* Prime expects a space, if omitted adjust */
					objChannel.Name = objChannel.Name.Insert(objChannel.Name.Length - 1, " ");
				}
				/* Now we have a name that is recognised by Prime (hopefully) */
				objChannel.Type = LoggingFunctionType.Parse(strSplit[2].Trim().Substring(1, strSplit[2].Trim().Length - 2));
				objChannel.Units = DataUnitsType.Parse(strSplit[3].Trim().Substring(1, strSplit[3].Trim().Length - 2), (objChannel.Type == LoggingFunctionEnum.TSCMonitor));
				Channels.Add(objChannel);
				Flags |= WINSFileDataFlags.ChannelDesc;
			}
			catch(LoggedDataException objE)
			{
				throw objE;
			}
			catch(Exception objE)
			{
				throw new ImportWINSException(m_strFileName + " - Insufficient information in channel description WINS file on line " + iLineNum.ToString() + ".", objE);
			}
		}

		/// <summary>Reads channel time handling information from the WINS file</summary>
		private void ParseTimeInfo(string strLine, ref int iNumDataReadings, ref bool bDataSection, ref bool bValidFile)
		{
			string[] strSplit = strLine.Split(',');
			try
			{
				// Start is reset before parsing so a failed parse does not keep a date from an
				// earlier file.
				m_dtReadingsStart = new DateTime(1900, 1, 1);
				bool bRead = false;
				try
				{
					string[] strSplit2 = strSplit[1].Split('/');
					int iDay = Convert.ToInt32(strSplit2[0]);
					int iMonth = Convert.ToInt32(strSplit2[1]);
					int iYear = Convert.ToInt32(strSplit2[2]);
					// Two-digit years are taken as this century, e.g. 24 becomes 2024.
					if(iYear < 2000)
					{
						iYear += 2000;
					}
					m_dtReadingsStart = new DateTime(iYear, iMonth, iDay);
					try
					{
						string[] strSplit3 = strSplit[2].Split(':');
						m_dtReadingsStart = m_dtReadingsStart.AddHours(Convert.ToInt32(strSplit3[0]));
						string strMinutes = strSplit3[1];
                        // A 12-hour suffix is removed from the minutes, and the hour moved to 24-hour
                        // time (12AM is 0, 1PM is 13).
                        if (strSplit3[1].Contains("AM") || strSplit3[1].Contains("PM"))
                        {
                            strMinutes = strSplit3[1].Remove(strSplit3[1].Length - 2);
                            m_dtReadingsStart = m_dtReadingsStart.AddHours(Convert.ToInt32(strSplit3[0]) % 12 - Convert.ToInt32(strSplit3[0]) + (strSplit3[1].Contains("PM") ? 12 : 0));
                        }
						m_dtReadingsStart = m_dtReadingsStart.AddMinutes(Convert.ToInt32(strMinutes));
						if(strSplit3.Length > 2)
						{
							m_dtReadingsStart = m_dtReadingsStart.AddSeconds(Convert.ToInt32(strSplit3[2]));
						}
						bRead = true;
					}
					catch(Exception objE)
					{
						throw new ImportWINSException(m_strFileName + " - Invalid start time in WINS file on line " + iLineNum.ToString() + ".", objE);
					}
				}
				catch(Exception objE)
				{
					throw new ImportWINSException(m_strFileName + " - Invalid start date in WINS file on line " + iLineNum.ToString() + ".", objE);
				}
				if(bRead)
				{
					DataIntervalUnits = strSplit[4].Trim().Substring(1, strSplit[4].Trim().Length - 2);
					double dInterval = Convert.ToDouble(strSplit[3]);
					string strDataIntervalUnits = DataIntervalUnits.ToUpper();
					// The interval is normalised to seconds, e.g. "15,'minutes'" gives 900
					// seconds; localised unit names from the common resources are also accepted.
					if(strDataIntervalUnits.StartsWith("DAY") || strDataIntervalUnits == objCommonDataResourceManager.GetString("srDay").ToUpper()
						|| strDataIntervalUnits == objCommonDataResourceManager.GetString("srDays").ToUpper())
					{
						dInterval *= 86400;
					}
					else if(strDataIntervalUnits.StartsWith("HOUR") || strDataIntervalUnits == objCommonDataResourceManager.GetString("srHour").ToUpper()
						|| strDataIntervalUnits == objCommonDataResourceManager.GetString("srHours").ToUpper())
					{
						dInterval *= 3600;
					}
					else if(strDataIntervalUnits.StartsWith("MIN") || strDataIntervalUnits == objCommonDataResourceManager.GetString("srMinute").ToUpper()
						|| strDataIntervalUnits == objCommonDataResourceManager.GetString("srMinutes").ToUpper()
						|| strDataIntervalUnits == objCommonDataResourceManager.GetString("srMinuteAbr").ToUpper())
					{
						dInterval *= 60;
					}
					else if(strDataIntervalUnits.StartsWith("MSEC") || strDataIntervalUnits.StartsWith("MILLISEC"))
					{
						dInterval /= 1000;
					}
					else if(!strDataIntervalUnits.StartsWith("SEC") && strDataIntervalUnits != objCommonDataResourceManager.GetString("srSecond").ToUpper()
						&& strDataIntervalUnits != objCommonDataResourceManager.GetString("srSeconds").ToUpper()
						&& strDataIntervalUnits != objCommonDataResourceManager.GetString("srSecondAbr").ToUpper())
					{
						throw new ImportWINSException(m_strFileName + " - Unrecognised data interval on line " + iLineNum.ToString() + ".");
					}
					DataInterval = TimeSpan.FromSeconds(dInterval);
					iNumDataReadings = Convert.ToInt32(strSplit[5]);
					Flags |= WINSFileDataFlags.TimeInfo;
					bDataSection = true;
					bValidFile = true;
				}
			}
			catch(Exception objE)
			{
				throw new ImportWINSException(m_strFileName + " - Invalid data start information in WINS file on line " + iLineNum.ToString() + ".", objE);
			}
		}

		/// <summary>Add data from a file line to the collection</summary>
		private void AddDataItem(string strLine, ref bool bValidFile)
		{
			bValidFile = true;
			// Data rows are split on single spaces, so in the single-file layout a row must hold
			// exactly one value per channel with no repeated spaces.
			string[] strSplit = strLine.Split(' ');
            
			// In the multiple-format layout, empty tokens from repeated spaces are skipped and
			// commas removed so the kept tokens line up with the channels in order.
			if(m_blnMultipleWins)
			{
				int iReadcount = 0;
				for(int i = 0; i < strSplit.Length; i++)
				{
					if(strSplit[i] != "")
					{
						iReadcount ++;
					}
				}
				int iOffset = 0;
				string[] strReOrder = new string[iReadcount];
				for(int i = 0; i < strReOrder.Length; i ++)
				{
					while(strSplit[i + iOffset] == "")
					{
						iOffset ++;
					}
					strReOrder[i] = strSplit[i + iOffset];
					strReOrder[i] = strReOrder[i].Replace(",", "");
				}
				strSplit = strReOrder;
			}
			// Every row must supply one value per channel; any other count rejects the whole file
			// with the line number in the message.
			if(strSplit.Length == Channels.Count)
			{
				for(int i = 0; i < Channels.Count ; i++)
				{
					((ChannelData) Channels[i]).DataReadings.Add(Convert.ToDouble(strSplit[i]));
				}
			}
			else
			{
				bValidFile = false;
				throw new ImportWINSException(m_strFileName + " - Invalid number of readings in WINS file on line " + iLineNum.ToString() + ".");
			}
		}

		/// <summary>Append non-data parameters to each channel</summary>
		private void AddHeaderItemsToChannels(ArrayList arFlowTotals, ArrayList arMinPressures, ArrayList arMaxPressures, ArrayList arCalibrations)
		{
			// Header values are matched to channels by position, so the Nth total, minimum,
			// maximum or calibration belongs to the Nth channel read; totals go only to flow
			// channels and pressures only to differential pressure channels.
			int i = 0;
			foreach(ChannelData objChannel in Channels)
			{
				if(objChannel.Type == LoggingFunctionEnum.WaterFlow && i < arFlowTotals.Count)
				{
					objChannel.Flags |= ChannelDataFlags.Total;
					objChannel.Total = ((ValueInfo) arFlowTotals[i]).Value;
					objChannel.TotalUnits = (DataUnitsType)DataUnitsType.Parse(((ValueInfo) arFlowTotals[i]).Description);
				}
				if(objChannel.Type == LoggingFunctionEnum.DifferentialPressure && i < arMinPressures.Count)
				{
					objChannel.Flags |= ChannelDataFlags.Minimum;
					objChannel.Min = ((ValueInfo) arMinPressures[i]).Value;
					objChannel.MinUnits = (DataUnitsType)DataUnitsType.Parse(((ValueInfo) arMinPressures[i]).Description);
				}
				if(objChannel.Type == LoggingFunctionEnum.DifferentialPressure && i < arMaxPressures.Count)
				{
					objChannel.Flags |= ChannelDataFlags.Maximum;
					objChannel.Max = ((ValueInfo) arMaxPressures[i]).Value;
					objChannel.MaxUnits = (DataUnitsType)DataUnitsType.Parse(((ValueInfo) arMaxPressures[i]).Description);
				}
				if(i < arCalibrations.Count)
				{
					objChannel.Flags |= ChannelDataFlags.Calibration;
					objChannel.Calibration = ((ValueInfo) arCalibrations[i]).Value;
					objChannel.CalibrationDesc = ((ValueInfo) arCalibrations[i]).Description;
				}
				i++;
			}
		}

		/// <summary>Add null objects to an array</summary>
		private void GrowArray(ref ArrayList arFlowTotals, ref string strValue, string strPreFix)
		{
			int iIterate = 1;
			/* Make sure the prefix isn't at the end of the string, thus
			we avoid any index exceptions. */
			if( strValue.Length > strPreFix.Length && Char.IsDigit(strValue[strPreFix.Length]))
			{
				iIterate = Convert.ToInt32(Convert.ToString(strValue[strPreFix.Length]));
			}
			// Any slot above 1 switches the reader into the multiple-format mode used by the
			// calibration and data row parsing.
			if(iIterate > 1)
			{
				m_blnMultipleWins = true;
			}
			// If the arraylist doesn't contain the records required then add enough null records.
			while(arFlowTotals.Count < iIterate - 1)
			{
				arFlowTotals.Add(null);
			}
			// Everything up to and including the first colon is dropped, leaving the value and its
			// units.
			int iIndex = strValue.IndexOf(":");
			if(iIndex >= 0)
			{
				strValue = strValue.Substring(iIndex+1, strValue.Length - iIndex-1).Trim();
			}
		}

		/// <summary>Checks minimum reader information exists</summary>
		private void CheckMinimumRequirements(int iNumDataReadings, ref bool bValidFile)
		{
			if(bValidFile)
			{
				bValidFile = false;
				// A file is accepted only if the first channel's reading count equals the count
				// given on the TIME line and the site, channel and time sections were all seen.
				if(Channels.Count >= 1 && iNumDataReadings == ((ChannelData) Channels[0]).DataReadings.Count)
				{
					if((Flags & (WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo))
						== (WINSFileDataFlags.Site | WINSFileDataFlags.ChannelDesc | WINSFileDataFlags.TimeInfo))
					{
						// Valid file        
						bValidFile = true;
					}                
					else
					{
						throw new ImportWINSException(m_strFileName + " - Insufficient information to import WINS file.");
					}
				}                
				else
				{
					throw new ImportWINSException(m_strFileName + " - Reading count mismatch.");
				}
			}
		}

		/// <summary>Splits the string into numeric and word parts</summary>
		private void SplitNumberAndDesc(string strValue, out double dValue, out string strDesc)
		{
			int iStart = 0;
			// Skips what comes before the number (its minus sign and a leading '.' belong to it).
			while(iStart < strValue.Length - 1 && !Char.IsDigit(strValue[iStart]) && strValue[iStart] != '-' && strValue[iStart] != '.')
			{
				iStart++;
			}
			int i = iStart+1;
			// The number runs over digits, '.' and '-'; the character after it is skipped as the
			// separator before the description.
			while(i < strValue.Length - 1 && (Char.IsDigit(strValue[i]) || strValue[i] == '.' || strValue[i] == '-')) 
			{
				i++;
			}
			dValue = Convert.ToDouble(strValue.Substring(iStart, i - iStart));
			i++;
			if(i < strValue.Length)
			{
				strDesc = strValue.Substring(i, strValue.Length - i).Trim();
			}
			else
			{
				strDesc = "";
			}
			if(strDesc.Length > 0 && (strDesc[strDesc.Length-1]) == '\'')
			{
				strDesc = strDesc.Substring(0, strDesc.Length - 1);
			}
		}

		/// <summary>Sort values contained in the array</summary>
		private void SortMultiArray(ref string[] strSplit)
		{
			// Rebuilds the split as name, value in F2, units and the remaining part, so the pair
			// loop in the caller reads value and units in alternate positions.
			string[] strTemp = new string[strSplit.Length + 1];
			string strDesc = "";
			double dValue = 0;
			SplitNumberAndDesc(strSplit[1], out dValue, out strDesc);
			strTemp[0] = strSplit[0];
			strTemp[1] = dValue.ToString("F2");
			strTemp[2] = strDesc;
			strTemp[3] = strSplit[2];
			strSplit = strTemp;
		}
	}
}
