/*
 * Turns text responses from a logger into typed argument objects: a flow total, a set of
 * instantaneous readings, a start/end time window with a day mask, and windowed trigger settings.
 * Each class derives from TextLoggerResponseEventArgs and implements ILoggerResponseEventArgs, so
 * a caller hands ParseResponse a text response and the logger to fill the object's state, and
 * calls Clear to reset it before reuse. Most of the parse methods also record which board the
 * response came from by passing the raw response text to BoardProperties.GetBoardType. Values are
 * read back through properties once parsing has run.
 */
namespace Valmebex.Logger.XiLog.HW.Args
{
	using System;
	using DalleRex.CommonData;
	using DalleRex.CommonLib;
	using Valmebex.Logger.XiLog.HW.Properties;
	using Valmebex.Logger.Text;
	using Valmebex.Logger;

	#region FlowTotalResponseEventArgs

	/// <summary>
	/// Args used to pass on flow totaliser responses
	/// </summary>
	public class FlowTotalResponseEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		public FlowTotalResponseEventArgs()
			: base( null ) {}

		public FlowTotalResponseEventArgs( TextLoggerResponseEventArgs obj )
			: base( obj ) {}

		/// <summary>
		/// Stays at its last value when the reply fails the error check, so it is 0 only before a
		/// successful parse or after Clear.
		/// </summary>
		private int m_FlowTotal;
		/// <summary>
		/// Gets the flow total value.
		/// </summary>
		public int FlowTotal
		{
			get{ return m_FlowTotal; }
			set{ m_FlowTotal = value; }
		}

		/// <summary>
		/// Starts as Master, is overwritten from the raw response text by ParseResponse and goes
		/// back to Master in Clear.
		/// </summary>
		private BoardProperties.BoardType m_Board = BoardProperties.BoardType.Master;
		/// <summary>
		/// Gets the board to which this flow total belongs
		/// </summary>
		public BoardProperties.BoardType Board
		{
			get{ return m_Board; }
		}

		#region ILoggerResponseEventArgs Members

		/// <summary>
		/// Needs at least one parameter, otherwise it throws LoggerException with the
		/// incorrect-format message. The first parameter goes through the text logger's error check
		/// and is parsed as an integer only when that reports NoError. Board is updated either way,
		/// and every path that does not throw returns true.
		/// </summary>
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			bool returnval = true;
			TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;

			if (objTextLoggerResponseEventArgs.Parameters.Length >= 1)
			{
				if (((TextLogger)objLogger).CheckResponseForErrors(objTextLoggerResponseEventArgs.Parameters[0], false) == LoggerResponseError.NoError)
				{
					FlowTotal = int.Parse(objTextLoggerResponseEventArgs.Parameters[0]);
				}
				m_Board = BoardProperties.GetBoardType(objTextLoggerResponseEventArgs.TextResponse);
				return returnval;
			}
			else
				throw new LoggerException(objTextLoggerResponseEventArgs.SiteDesc, XiLogRes.GetResourceString("srIncorrectCommandFormat"), objTextLoggerResponseEventArgs.Response);
		}

		/// <summary>
		/// Restores the same defaults a newly built instance has.
		/// </summary>
		void ILoggerResponseEventArgs.Clear()
		{
			FlowTotal = 0;
			m_Board = BoardProperties.BoardType.Master;
		}

		#endregion
	}
	#endregion


	#region FIH_ResponseEventArgs Logger Response EventArgs

	/// <summary>
	/// This wrapper class holds instantaneous Logger data
	/// </summary>
	public class LoggerCurrentValuesArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		/// <summary>
		/// Keys for m_Values and m_DataUnits. The slot a reading lands in is decided by its
		/// position in the response, not by its label.
		/// </summary>
		private const string M_NAME = "NAME";
		private const string M_FLOW = "FLOW";
		private const string M_PRESSURE = "PRESSURE";
		private const string M_MAIN_BAT = "MAIN_BATTERY";
		private const string M_AUX_BAT = "AUX_BATTERY";
		private const string M_GSM = "GSM";

		private string m_strPressureDesc = "";
		/// <summary>
		/// Holds each reading as the string taken from the response; GetValueDouble and GetValueInt
		/// convert it only when a property is read.
		/// </summary>
		private System.Collections.Hashtable m_Values = new System.Collections.Hashtable();
		/// <summary>
		/// Holds the lower-cased unit text for each key, or an empty string when a token had no
		/// unit.
		/// </summary>
		private System.Collections.Hashtable m_DataUnits = new System.Collections.Hashtable();
		private BoardProperties.BoardType m_Board = BoardProperties.BoardType.Master;

		public LoggerCurrentValuesArgs()
			: base( null ) {}

		public LoggerCurrentValuesArgs( TextLoggerResponseEventArgs obj )
			: base( obj ) {}

		/// <summary>
		/// Gets the name of the Logger
		/// </summary>
		public string Name
		{
			get{ return GetValueString( M_NAME ); }
		}

		/// <summary>
		/// Gets the main battery voltage
		/// </summary>
		public double MainBattery
		{
			get{ return GetValueDouble( M_MAIN_BAT ); }
		}

		/// <summary>
		/// Gets the main battery voltage data unit
		/// </summary>
		public string MainBatteryDataUnit
		{
			get{ return GetDataUnitString( M_MAIN_BAT ); }
		}

		/// <summary>
		/// Gets the aux battery voltage
		/// </summary>
		public double AuxBattery
		{
			get{ return GetValueDouble( M_AUX_BAT ); }
		}

		/// <summary>
		/// Gets the aux battery voltage data unit
		/// </summary>
		public string AuxBatteryDataUnit
		{
			get{ return GetDataUnitString( M_AUX_BAT ); }
		}

		/// <summary>
		/// Gets the SignalStrength of the logger
		/// </summary>
		public int SignalStrength
		{
			get
			{
                // ParseResponse writes only the M_GSM key, although "SIGNAL STRENGTH" is looked up
                // first. The result is -1 when neither key exists, as before any parse or after
                // Clear, and 0 when the stored value is empty.
                if (m_Values["SIGNAL STRENGTH"] != null)
                    return GetValueInt("SIGNAL STRENGTH");
                if (m_Values[M_GSM] != null)
                    return GetValueInt(M_GSM);

				return -1;
			}
		}

		/// <summary>
		/// Gets the signalstrength reporting data unit
		/// </summary>
		public string SignalStrengthDataUnit
		{
			get{ return GetDataUnitString( "SIGNAL STRENGTH" ); }
		}

		/// <summary>
		/// Gets the pressure
		/// </summary>
		public double Pressure
		{
			get{ return GetValueDouble( M_PRESSURE ); }
		}

		/// <summary>
		/// Gets the pressure reporting data unit
		/// </summary>
		public string PressureDataUnit
		{
			get{ return GetDataUnitString( M_PRESSURE ); }
		}

		/// <summary>
		/// Label part of the pressure slot: the logging function name when LoggingFunctionType
		/// recognises the label, otherwise the raw label text.
		/// </summary>
		public string PressureDepthDescription
		{
			get{ return m_strPressureDesc; }
		}

		/// <summary>
		/// Gets the flow
		/// </summary>
		public double Flow
		{
			get{ return GetValueDouble( M_FLOW ); }
		}

		/// <summary>
		/// Gets the flow reporting data unit
		/// </summary>
		public string FlowDataUnit
		{
			get{ return GetDataUnitString( M_FLOW ); }
		}

		/// <summary>
		/// Gets the board to which these values belong
		/// </summary>
		public BoardProperties.BoardType Board
		{
			get{ return m_Board; }
		}


		/// <summary>
		/// Splits a raw response into six slots: [0] the text between the first pair of double
		/// quotes, then the flow, pressure, signal, main battery and aux battery tokens, each of
		/// the form label=valueunit, with "" in any slot the response lacks. NameField is the text
		/// before the first '=' minus its first character. The value "RDA2" there means the
		/// response carries no slot 3 value.
		/// </summary>
		private string[] GetValues(  string strSrc)
		{
			//Get First and Last Values
			string[] stemp = strSrc.Split('=');
			string NameField = stemp[0];
			if(NameField.Length > 1)
				NameField = NameField.Substring(1,NameField.Length-1);

			string strFirst = "";	//ie xilog name "xilog_hf9"
			int nUquoteStart = -1;
			int i=0;
			// When the loop stops, i is the index of the closing quote, so the remainder taken
			// below starts just past the name.
			for(; i< strSrc.Length; i++)
			{
				if(strSrc[i] == '"')
				{
					if(nUquoteStart == -1)
						nUquoteStart = i+1;
					else
					{
						strFirst = strSrc.Substring(nUquoteStart,i-nUquoteStart);
						break;
					}
				}
			}
			// The remainder is upper-cased so that the label replacements below match whatever
			// case the logger used.
			strSrc = strSrc.Substring(i+1).Trim();
			strSrc = strSrc.ToUpper();
			// These replacements remove spaces inside multi-word labels so that Split(' ') keeps
			// each label=value token whole. For example, "MAIN BATTERY=3.6V" becomes
			// "MAIN_BATTERY=3.6V".
			strSrc = strSrc.Replace("SIGNAL STRENGTH",  M_GSM);
			strSrc = strSrc.Replace("AUX. ",  "AUX_");
			strSrc = strSrc.Replace("MAIN ",  "MAIN_");
			strSrc = strSrc.Replace("EXT. POWER",  M_AUX_BAT);

			string[] array = strSrc.Split(' ');

			string[] strReturn = new string[6];
			strReturn[0] = strFirst;
			// In the full layout, five or more tokens map in order to slots 1 to 5. For RDA2, four
			// tokens are enough: with tokens a, b, c and d, the slots become a, b, "", c and d.
			if(array.Length >= 5 ||
				( NameField == "RDA2" && array.Length >= 4))
			{

				//In some instances the logger returns only the 
				//top three values
				strReturn[1] = array[0];
				strReturn[2] = array[1];
				strReturn[3] = NameField=="RDA2"? "":array[2];//missing DI value
				strReturn[4] = NameField=="RDA2"? array[2]:array[3];
				strReturn[5] = NameField=="RDA2"? array[3]:array[4];

				return strReturn;
			}
			else
			{
				//Comes back in different orders depending on 
				//what board id its connected to!!!!!!

				bool bQuick = false;
				string strMeasurement, strUnit, strDataValue;
				// In the short layout, the unit of the first token decides whether it is a
				// flow-type reading (slot 1) or not (slot 2). For example, a unit that parses as
				// Rpm, RpmHrt or Pulses sets bQuick.
				GetValue(array[0], out strMeasurement, out strUnit, out strDataValue);
				if(strUnit != null && strUnit.Length > 0)
				{
					try
					{
						DataUnitsEnum eUnit = DataUnitsType.Parse(strUnit);
						switch(eUnit)
						{
								case DataUnitsEnum.RpmHrt:
								case DataUnitsEnum.Rpm:
								case DataUnitsEnum.Pulses:
								bQuick = true;
								break;

							default:
								break;
						}
					}
					catch
					{
						// A unit that makes DataUnitsType.Parse throw is logged, and the token is
						// treated as not quick.
						ApplicationLog.Instance.Error(XiLogRes.GetResourceString("srFailedGetDataUnit"));
					}
				}

				//Some Queries yield only 4 values
				if(array.Length < 4)
				{
					// Board was set by ParseResponse before it called GetValues, so that order
					// matters. Fewer than four tokens are accepted only from a non-Master board: a
					// single token goes to slot 1 or 2 depending on bQuick, and two or three
					// tokens fill slots 1 and 2 in order. A Master board throws.
					if(Board != BoardProperties.BoardType.Master)
					{
						if(array.Length == 1)
						{
							//only got Digital Value
							if(bQuick)
							{
								strReturn[1] = array[0];
								strReturn[2] = "";
								strReturn[3] = "";
								strReturn[4] = "";
								strReturn[5] = "";
							}
							else
							{
								strReturn[1] = "";
								strReturn[2] = array[0];
								strReturn[3] = "";
								strReturn[4] = "";
								strReturn[5] = "";
							}
						}
						else
						{
							//only got Analogue Value
							strReturn[1] = array[0];
							strReturn[2] = array[1];
							strReturn[3] = "";
							strReturn[4] = "";
							strReturn[5] = "";
						}
					}
					else
						throw new Exception("Not enough values returned from logger");
				}
				else
				{
					//Return the full string
					if(bQuick)
					{
						// This branch sees exactly four tokens from a response that is not RDA2.
						// The first token goes to slot 1 or 2 depending on bQuick, and the other
						// three go to the signal, main battery and aux battery slots.
						strReturn[1] = array[0];
						strReturn[2] = "";
						strReturn[3] = array[1];
						strReturn[4] = array[2];
						strReturn[5] = array[3];
					}
					else
					{
						strReturn[1] = "";
						strReturn[2] = array[0];
						strReturn[3] = array[1];
						strReturn[4] = array[2];
						strReturn[5] = array[3];
					}
				}
				return strReturn;
			}
		}

		/// <summary>
		/// If the index is past the end of the array, the index text becomes the label and the
		/// value and unit are empty. The array from GetValues always has six entries, so slots 1 to
		/// 5 are in range.
		/// </summary>
		private void GetValue(string[] values, int index, out string a_strDesc, out string a_strUnit, out string a_strDataValue)
		{
			if(index < values.Length)
				GetValue(values[index], out a_strDesc, out a_strUnit, out a_strDataValue);
			else
			{
				a_strDesc = index.ToString();
				a_strUnit = "";
				a_strDataValue = "";
			}
		}

		/// <summary>
		/// Splits a token of the form label=valueunit. The value is the run of digits, '-' and '.'
		/// before the first other character, and the unit is the rest, lower-cased. For example,
		/// "X=12.5M" gives value "12.5" and unit "m". A token with no '=', including the empty
		/// placeholders from GetValues, becomes the label with an empty value and unit.
		/// </summary>
		private void GetValue(string a_strValue, out string a_strDesc, out string a_strUnit, out string a_strDataValue)
		{
			a_strDataValue = "";
			a_strUnit = "";
			a_strDesc = "";

			if(a_strValue.IndexOf("=") == -1)
			{
				a_strDesc = a_strValue;
				return;
			}

			a_strDataValue = "";
			string[] strArray = a_strValue.Split('=');
			LoggingFunctionEnum eLogFunc = LoggingFunctionType.ParseNoException(strArray[0]);
			if(eLogFunc !=  LoggingFunctionEnum.Undefined)
				a_strDesc = eLogFunc.ToString();
			else
			{
				a_strDesc = strArray[0];
			}

			try
			{
				bool bFound = false;
				for(int i=0; i < strArray[1].Length; i++)
				{
					if(!char.IsDigit(strArray[1][i]) && strArray[1][i] != '-' && strArray[1][i] != '.')
					{
						a_strUnit = strArray[1].Substring(i);
						// Removing the unit text from the whole field leaves the numeric part:
						// "12.5M" minus "M" gives "12.5".
						a_strDataValue = strArray[1].Replace(a_strUnit,  "");
						a_strUnit = a_strUnit.ToLower();
						bFound = true;
						break;
					}
				}

				if(!bFound)
				{
					a_strDataValue = strArray[1];
				}
			}
			catch
			{
			}
		}

		#region ILoggerResponseEventArgs Members

		/// <summary>
		/// Board is set first because GetValues reads it. Each slot's value and unit are then
		/// stored under its key: 1 flow, 2 pressure (its label is also kept), 3 signal under M_GSM,
		/// 4 main battery, 5 aux battery. Any exception is rethrown as a plain Exception with the
		/// raw response added to its message.
		/// </summary>
		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
			try
			{
				string strDesc;
				string strDataValue = "";
				string strUnit = "";

				m_Board = BoardProperties.GetBoardType( objTextLoggerResponseEventArgs.TextResponse );

				string[] strValues = this.GetValues(objTextLoggerResponseEventArgs.TextResponse);
				m_Values[M_NAME] = strValues[0];

				//Flow
				this.GetValue(strValues, 1, out strDesc, out strUnit, out strDataValue);
				this.m_Values[M_FLOW] = strDataValue;
				this.m_DataUnits[M_FLOW] = strUnit;

				this.GetValue(strValues, 2, out strDesc, out strUnit,out strDataValue);
				m_strPressureDesc = strDesc;
				this.m_Values[M_PRESSURE] = strDataValue;
				this.m_DataUnits[M_PRESSURE] = strUnit;

				this.GetValue(strValues, 3, out strDesc, out strUnit, out strDataValue);
				this.m_Values[M_GSM] = strDataValue;
				this.m_DataUnits[M_GSM] = strUnit;

				this.GetValue(strValues, 4, out strDesc, out strUnit, out strDataValue);
				this.m_Values[M_MAIN_BAT] = strDataValue;
				this.m_DataUnits[M_MAIN_BAT] = strUnit;

				this.GetValue(strValues, 5, out strDesc, out strUnit, out strDataValue);
				this.m_Values[M_AUX_BAT] = strDataValue;
				this.m_DataUnits[M_AUX_BAT] = strUnit;

			}
			catch(Exception ex)
			{
				throw new Exception(ex.Message + "\r\n" + objTextLoggerResponseEventArgs.TextResponse);
			}
			return true;
		}

		/// <summary>
		/// Gives "" for an empty table, a missing key or a value that is not a string, so the
		/// getters that call it never receive null.
		/// </summary>
		private static string GetString(string id, System.Collections.Hashtable table)
		{
			try
			{
				if (table.Keys.Count > 0)
				{
					object oValue = table[id];
					if (oValue != null)
					{
						string sValue = oValue as string;
						if (sValue != null)
							return sValue;
					}
				}
			}
			catch
			{
			}

			return "";
		}

		private string GetDataUnitString(string id)
		{
			return GetString(id, m_DataUnits);
		}

		private string GetValueString(string id)
		{
			return GetString(id, m_Values);
		}

		/// <summary>
		/// Uses the invariant culture, so '.' is the decimal point. An empty or unparseable value
		/// reads as 0.0.
		/// </summary>
		private double GetValueDouble(string id)
		{
			try
			{
				string strValue = GetValueString(id);
				if (strValue.Length > 0)
					return double.Parse(strValue, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
			}

			return 0.0;
		}

		/// <summary>
		/// Unlike GetValueDouble, this parse uses the current culture. An empty or unparseable
		/// value reads as 0.
		/// </summary>
		private int GetValueInt(string id)
		{
			try
			{
				string strValue = GetValueString(id);
				if (strValue.Length > 0)
					return int.Parse(strValue);
			}
			catch
			{
			}

			return 0;
		}

		/// <summary>
		/// Board keeps the value from the last parse.
		/// </summary>
		void ILoggerResponseEventArgs.Clear()
		{
			this.m_DataUnits.Clear();
			this.m_Values.Clear();
			m_strPressureDesc = "";
		}


		#endregion
	}
	#endregion


	#region StartEndDaysArgs

	/// <summary>
	/// Holds a start time, an end time and a DaysMask, read from the comma-separated start,end,mask
	/// form shown in Parse. Only the hours and minutes of the times are set from that text.
	/// </summary>
	public class StartEndDaysArgs :
		TextLoggerResponseEventArgs,
		ILoggerResponseEventArgs
	{
		private DaysMask m_Days;
		private DateTime m_Start;
		private DateTime m_End;
		/// <summary>
		/// Set by the Start and End setters. Parse writes m_Start and m_End directly and does not
		/// set it.
		/// </summary>
		private bool m_bDirty;

		public StartEndDaysArgs()
			: base( null )
		{
			Init();
		}

		public StartEndDaysArgs( TextLoggerResponseEventArgs obj )
			: base( obj )
		{
			Init();
		}

		/// <summary>
		/// Start and End both become midnight of the current local day, and the dirty flag is
		/// cleared. Days is replaced by a new DaysMask, so a reference to the old Days object no
		/// longer follows this instance.
		/// </summary>
		protected void Init()
		{
			DateTime now = DateTime.Now;

			m_Start = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
			m_End = m_Start;
			m_bDirty = false;

			m_Days = new DaysMask();
		}

		internal bool IsDirty
		{
			get
			{
				if( m_bDirty ||
					Days.IsDirty )
					return true;
				return false;
			}
			// Writes both this flag and the day mask's flag, so false marks the whole setting
			// clean.
			set
			{
				m_bDirty = value;
				Days.IsDirty = value;
			}
		}

		public DateTime Start
		{
			get{ return m_Start; }
			set{ m_bDirty = true; m_Start = value; }
		}

		public DateTime End
		{
			get{ return m_End; }
			set{ m_bDirty = true; m_End = value; }
		}

		public DaysMask Days
		{
			get{ return m_Days; }
		}

		public string EndAsString
		{
			get{ return m_End.ToString("HH:mm"); }
		}

		public void Reset()
		{
			Clear();
		}

		/// <summary>
		/// Gives the same start,end,mask form that Parse reads. For example, 08:30, 09:30 and mask
		/// MTWTF__ give "08:30,09:30,MTWTF__".
		/// </summary>
		public override string ToString()
		{
			return string.Format( "{0},{1},{2}",
				Start.ToString("HH:mm"),
				End.ToString("HH:mm"),
				Days.Mask);
		}

		/// <summary>
		/// Adds the short localised name of each day set in the mask, from Monday to Sunday, each
		/// followed by a space.
		/// </summary>
		public string DisplayString()
		{
			string str = string.Format( "{0},{1} ",
				Start.ToString("HH:mm"),
				End.ToString("HH:mm"));
			if (Days.Monday)
				str += XiLogRes.GetResourceString("srMondayShort") + " ";
			if (Days.Tuesday)
				str += XiLogRes.GetResourceString("srTuesdayShort") + " ";
			if (Days.Wednesday)
				str += XiLogRes.GetResourceString("srWednesdayShort") + " ";
			if (Days.Thursday)
				str += XiLogRes.GetResourceString("srThursdayShort") + " ";
			if (Days.Friday)
				str += XiLogRes.GetResourceString("srFridayShort") + " ";
			if (Days.Saturday)
				str += XiLogRes.GetResourceString("srSaturdayShort") + " ";
			if (Days.Sunday)
				str += XiLogRes.GetResourceString("srSundayShort") + " ";
			return str;
		}

		public void Parse( string settings )
		{
			// -e=08:30,09:30,MTWTF__
			string[] settingvalues = settings.Split(',');
			Parse (settingvalues);
		}

		/// <summary>
		/// With fewer than three fields, nothing changes. Otherwise the fields are read in the
		/// order start, end, mask.
		/// </summary>
		public void Parse( string[] settings )
		{
			if( settings.Length < 3)
				// not enough setting,
				return;
			m_Start = Parse( settings[0], m_Start);
			m_End = Parse( settings[1], m_End);
			Days.Mask = settings[2];
		}

		/// <summary>
		/// Keeps the date of the current value and takes the hours and minutes from "HH:mm", with
		/// seconds set to zero. For example, "08:30" gives 08:30:00 on that date.
		/// </summary>
		protected DateTime Parse( string s, DateTime current )
		{
			string[] hh_mm = s.Split(':');
			return new DateTime(
				current.Year,
				current.Month,
				current.Day,
				int.Parse(hh_mm[0]),
				int.Parse(hh_mm[1]),
				0,0);
		}

		/// <summary>
		/// Start and End are assigned through their setters, so a copy marks this instance dirty.
		/// </summary>
		public void Copy( StartEndDaysArgs rhs )
		{
			Start = rhs.Start;
			End = rhs.End;
			Days.Mask = rhs.Days.Mask;
		}

		/// <summary>
		/// With fewer than three parameters, the object is reset through Clear and false is
		/// returned. Otherwise the parameters are parsed as start, end and mask.
		/// </summary>
		public bool ParseResponse(
			LoggerResponseEventArgs obj,
			Logger objLogger)
		{
			// -e=08:30,09:30,MTWTF__
			TextLoggerResponseEventArgs args = obj as TextLoggerResponseEventArgs;
			if( args.Parameters.Length < 3 )
			{
				Clear();
				return false;
			}
			this.Parse( args.Parameters );
			return true;
		}

		public void Clear()
		{
			Init();
		}
	}
	#endregion

	#region WindowedEventArgs

	/// <summary>
	/// This wrapper class holds Logger windowed settings
	/// </summary>
	public class WindowedEventArgs : TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		private bool m_IsAnalogue;
		// working data
		private BoardProperties.BoardType m_Board;

		/// <summary>
		/// Clear replaces this with a new Triggers instead of emptying the existing one.
		/// </summary>
		private Triggers m_Triggers = new Triggers();

		public WindowedEventArgs()
			: base( null ) {}

		public WindowedEventArgs( TextLoggerResponseEventArgs obj )
			: base( obj ) {}

		/// <summary>
		/// Gets the triggers for the Xilog
		/// </summary>
		public Triggers Triggers
		{
			get{ return m_Triggers; }
		}

		/// <summary>
		/// Gets the status of whether windowed mode response is for analogue triggers
		/// or not
		/// </summary>
		public bool IsAnalogue
		{
			get{ return m_IsAnalogue; }
		}

		/// <summary>
		/// Gets the board to which this response belongs
		/// </summary>
		public BoardProperties.BoardType Board
		{
			get{ return m_Board; }
		}


		#region ILoggerResponseEventArgs Members

		/// <summary>
		/// Returns false when obj is not a text response or has no '=' after its first character.
		/// IsAnalogue is true when the upper-cased response contains "DETA" anywhere. The text from
		/// the first '=' onward, with '=' trimmed from both ends, goes to Triggers.Parse.
		/// </summary>
		public bool ParseResponse( LoggerResponseEventArgs obj, Logger objLogger)
		{
			TextLoggerResponseEventArgs objTextLoggerResponseEventArgs = obj as TextLoggerResponseEventArgs;
			if (objTextLoggerResponseEventArgs == null)
				return false;

			string strAnalogueCheck = "DETA";
			strAnalogueCheck = strAnalogueCheck.ToUpper();

			string textresponse = objTextLoggerResponseEventArgs.TextResponse;

			m_IsAnalogue = false;
			if (textresponse.ToUpper().IndexOf(strAnalogueCheck) != -1)
				m_IsAnalogue = true;

			m_Board = BoardProperties.GetBoardType( textresponse );

			int pos = textresponse.IndexOf("=");
			if (pos > 0)
			{
				m_Triggers.Parse(textresponse.Substring(pos).Trim(new char[] { '=' }));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Board becomes Ignore here, not the value it holds when the object is first built.
		/// </summary>
		public void Clear()
		{
			m_Triggers = new Triggers();
			m_IsAnalogue = false;
			m_Board = BoardProperties.BoardType.Ignore;
		}

		#endregion
	}
	#endregion

}
