/*
 * Produces the command strings sent to an XiLog logger. Most take a board type and pass the text
 * through `AddDestinationBoardSuffix`, which puts the board number after the mnemonic and before
 * any "=" parameters. The `DestinationBoard` field is instance state: the board-taking memory
 * overloads write it, and the overridden memory commands read it when adding the suffix. Every
 * `AddDestinationBoardSuffix` call resets it to Ignore, so a board set for one command does not
 * leak into the next. Commands that carry values use "MNEMONIC=params" form, with dates as
 * dd/MM/yy.
 */
using System;
using System.Globalization;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.HW.Args;
using Valmebex.Logger.XiLog.HW.Properties;
using DalleRex.CommonLib;

namespace Valmebex.Logger.XiLog.HW
{
	/// <summary>
	/// This class contains all of the XiLog's command descriptions.  It assembles the script
	/// that will make up the command, adding the destination board where one is given.
	/// </summary>
	internal class XiLogLoggerCommandBuilder : XiLogBaseLoggerCommandBuilder
	{
		//----------------------------------------------------------------
		public BoardProperties.BoardType DestinationBoard;

		//----------------------------------------------------------------
		public const string XC_READ_ALL = "RDA";
		/// <summary>
		/// These mnemonics are bare command text; the methods below add board numbers and "="
		/// parameters.
		/// </summary>
		public const string XC_MAIN_BATTERY_COUNTS = "MBC";
		public const string XC_AUX_BATTERY_COUNTS = "ABC";
		public const string XC_FLOW_TOTAL = "FT";
		public const string XC_ALARM="ALARM";
		public const string XC_ANALOGUE_VALUE = "AVAL";
		public const string XC_AUTO_CALIBRATION = "ACAL";
		public const string XC_ANALOGUE_CHANNEL_CONFIG = "CCA";
		public const string XC_DIGITAL_CHANNEL_CONFIG = "CCD";
		public const string XC_AUTOZERO_V3pt1 = "ACCNF";
		public const string XC_HOST_NUMBER = "HN";
		public const string XC_STANDBY = "SS";
		public const string XC_EVENT_WINDOW = "DES";
		public const string XC_ALARM_STANDBY = "SDAA";
		public const string XC_ALARM_NUMBER = "AN";
		public const string XC_DAILY_EVENT_TRIGGER = "ET";
		public const string XC_WINDOWED_EVENT_TRIGGER= "DET";
		public const string XC_GDP = "GDP";
		public const string XC_RDRF = "RDRF";
		public const string XC_RDRP = "RDRP";
		public const string XC_TC="TC";
		public const string XC_BLANK="BLANK";
		public const string XC_FLASH_FIRING_TABLE="FFT";

		//----------------------------------------------------------------
		public XiLogLogger XiLogLogger
		{
			// Null when the builder's logger is not an `XiLogLogger`.
			get {return Logger as XiLogLogger;}
		}

		//----------------------------------------------------------------
		LanguageConversion language = new LanguageConversion();
		
		//----------------------------------------------------------------
		public	XiLogLoggerCommandBuilder(XiLogLogger objLogger) : base(objLogger){}

		//----------------------------------------------------------------
		public virtual string QueryBatteryFailVoltsCommand()
		{
			// The same "BFV" literal is used by `SetBatteryFailVoltsCommand`.
			return "BFV";			
		}

		//--------------------------------------------------------------------
		public string QueryAuxBatteryCountsCommand()
		{
			return XC_AUX_BATTERY_COUNTS;
		}
		//--------------------------------------------------------------------
		public string QueryEEMemoryCommand(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress, int iDataLength) 
		{
			// Records the board in the shared field read by the memory-command overrides below,
			// then defers to the base overload.
			DestinationBoard = eDestinationBoard;
			return base.QueryEEMemoryCommand(eAddress, iDataLength);
		}
		//--------------------------------------------------------------------
		public override string QueryEEMemoryCommand(LoggerEEMemoryLocations eAddress, int iDataLength)
		{
			// Reads `DestinationBoard` for the suffix; the suffix call then resets it to Ignore.
			return AddDestinationBoardSuffix(base.QueryEEMemoryCommand(eAddress, iDataLength), DestinationBoard);
		}
		//--------------------------------------------------------------------
		public string QueryFlowTotalCommand(BoardProperties.BoardType  eDestinationBoard)
		{
			// A board whose enum value is 2 gives "FT2"; Ignore gives "FT".
			return AddDestinationBoardSuffix(XC_FLOW_TOTAL, eDestinationBoard);
		}
		//--------------------------------------------------------------------
		public string QueryMainBatteryCountsCommand()
		{
			return XC_MAIN_BATTERY_COUNTS;
		}	
		//--------------------------------------------------------------------
		public override string QueryRAMMemoryCommand(uint iAddress, int iDataLength, int iRAMPage) 
		{
			return AddDestinationBoardSuffix(base.QueryRAMMemoryCommand(iAddress, iDataLength, iRAMPage), DestinationBoard);
		}


		//--------------------------------------------------------------------
		public string QueryReadAllValuesCommand(BoardProperties.BoardType a_enDestinationBoardType)
		{
			return AddDestinationBoardSuffix(XC_READ_ALL, a_enDestinationBoardType);
		}

		//--------------------------------------------------------------------
		public string QueryAutoZero3pt1orEarlier(BoardProperties.BoardType a_enDestinationBoardType)
		{
			return AddDestinationBoardSuffix(XC_AUTOZERO_V3pt1, a_enDestinationBoardType);
		}

		//--------------------------------------------------------------------
		public string QueryAutoZeroLaterThan3pt1(BoardProperties.BoardType a_enDestinationBoardType)
		{
			// Uses the same ACAL mnemonic as `GetQueryAutoCalibrationCommand`.
			return AddDestinationBoardSuffix(XC_AUTO_CALIBRATION, a_enDestinationBoardType);
		}

		//--------------------------------------------------------------------
		public string QueryDigitalChannelConfigCommand(BoardProperties.BoardType eDestinationBoardType)
		{
			return AddDestinationBoardSuffix(XC_DIGITAL_CHANNEL_CONFIG, eDestinationBoardType);
		}

		//----------------------------------------------------------------
		public string GetQueryAnalogueValueCommand(BoardProperties.BoardType a_enDestinationBoardType)
		{
			return AddDestinationBoardSuffix(XC_ANALOGUE_VALUE, a_enDestinationBoardType);
		}

		//--------------------------------------------------------------------
		public string GetQueryAutoCalibrationCommand(BoardProperties.BoardType a_enDestinationBoardType)
		{
			return AddDestinationBoardSuffix(XC_AUTO_CALIBRATION, a_enDestinationBoardType);
		}

		//--------------------------------------------------------------------
		public string GetQueryAnalogueChannelConfigCommand(BoardProperties.BoardType a_enDestinationBoardType)
		{
			return AddDestinationBoardSuffix(XC_ANALOGUE_CHANNEL_CONFIG, a_enDestinationBoardType);
		}

		//--------------------------------------------------------------------
		public string GetHostNumber(int number)
		{
			// GetHostNumber(3) gives "HN3"; no board suffix is added.
			return string.Format("{0}{1}",XC_HOST_NUMBER,number);
		}

		//--------------------------------------------------------------------
		public string GetFlashFiringTable()
		{
			return XC_FLASH_FIRING_TABLE;
		}

		//--------------------------------------------------------------------
		public string GetStandby()
		{
			return XC_STANDBY;
		}

		//--------------------------------------------------------------------
		public string GetAlarmStandby()
		{
			return XC_ALARM_STANDBY;
		}

		//--------------------------------------------------------------------
		public string GetAlarmPhoneNumber(int number)
		{
			return string.Format("{0}{1}",XC_ALARM_NUMBER,number);
		}

		//--------------------------------------------------------------------
		public string GetEventWindow()
		{
			return XC_EVENT_WINDOW;
		}

		//--------------------------------------------------------------------
		public string GetDailyEventTrigger(bool IsAnalogue, BoardProperties.BoardType board)
		{
			// IsAnalogue true with a board of value 1 gives "ETA1"; false gives "ETD1".
			return AddDestinationBoardSuffix(string.Format("{0}{1}",XC_DAILY_EVENT_TRIGGER,IsAnalogue?"A":"D"),board);
		}

		//--------------------------------------------------------------------
		public string GetWindowedEventTrigger(bool IsAnalogue, BoardProperties.BoardType board)
		{
			return AddDestinationBoardSuffix(string.Format("{0}{1}",XC_WINDOWED_EVENT_TRIGGER,IsAnalogue?"A":"D"),board);
		}

		//--------------------------------------------------------------------
		public string GetGDP(DateTime date)
		{
			// Day and month are padded to two digits, and the year keeps only its last two digits
			// through % 100. This overload adds no board suffix.
			string dd = date.Day.ToString("00");
			string MM = date.Month.ToString("00");
			int year = date.Year;
			year %= 100;
			string yy = year.ToString("00");
			string first = dd+"/"+MM+"/"+yy;
			return string.Format("{0}={1}", XC_GDP, first);
		}

		//--------------------------------------------------------------------
		public string GetGDP(BoardProperties.BoardType a_enboard, DateTime a_objDateTime)
		{ 
			// Invariant culture keeps "/" as a literal slash; under some other cultures the "/"
			// format specifier becomes a different date separator.
			string first = a_objDateTime.ToString("dd/MM/yy", CultureInfo.InvariantCulture);
			string complete = string.Format("{0}={1}", XC_GDP, first);
			// The board number goes before "=", giving "GDP<board>=dd/MM/yy".
			complete = AddDestinationBoardSuffix(complete, a_enboard);
			return complete;
		}

		//--------------------------------------------------------------------
		public string GetRDR(BoardProperties.BoardType  a_enboard, DateTime a_objdateTime, bool Pressure)
		{
			string first = TextLoggerParameter(a_objdateTime,"dd/MM/yy");
			// Pressure selects the RDRP mnemonic, otherwise RDRF.
			string dayorpress = Pressure?XC_RDRP:XC_RDRF;
			string complete = string.Format("{0}={1}", dayorpress , first);
			complete = AddDestinationBoardSuffix(complete, a_enboard);
			return complete;
		}

		//--------------------------------------------------------------------
		public string SetFlashFiringTable(int Index, int Value)
		{
			// Index 4 with value 10 gives "FFT=4,10".
			return string.Format("{0}={1},{2}",XC_FLASH_FIRING_TABLE, Index, Value);
		}

		//--------------------------------------------------------------------
		public string SetHostNumber(int number, string phoneNumber)
		{
			// The phone number is wrapped in double quotes; for example, slot 2 gives
			// HN2="<number>".
			return string.Format("{0}{1}=\"{2}\"",XC_HOST_NUMBER,number,phoneNumber);
		}

		//--------------------------------------------------------------------
		public string SetStandby(string parameters)
		{
			return string.Format("{0}={1}",XC_STANDBY, parameters);
		}

		//--------------------------------------------------------------------
		public string SetAlarmStandby(int minutes)
		{
			return string.Format("{0}={1}",XC_ALARM_STANDBY, minutes.ToString());
		}
		
		//--------------------------------------------------------------------
		public string SetEventWindow(string parameters)
		{
			return string.Format("{0}={1}",XC_EVENT_WINDOW, parameters);
		}

		//--------------------------------------------------------------------
		public string BlankLogger()
		{
			return XC_BLANK;
		}

		//--------------------------------------------------------------------
		public string SetAlarmNumber(int number, string phoneNumber)
		{
			return string.Format("{0}{1}=\"{2}\"",XC_ALARM_NUMBER,(number).ToString(),phoneNumber);
		}


		//--------------------------------------------------------------------
		public virtual string SetBatteryFailVoltsCommand(double dMainBatteryFailVoltage, double dAuxBatteryFailVoltage)
		{
			// Both voltages are formatted with the `NumberFormat` from the `language` field,
			// giving "BFV=<main>,<aux>".
			return string.Format("{0}={1},{2}","BFV",dMainBatteryFailVoltage.ToString(this.language.NumberFormat), dAuxBatteryFailVoltage.ToString(this.language.NumberFormat));			
		}

		//--------------------------------------------------------------------
		public override string ResetCommand()
		{
			// The logger's transmit prefix is appended after the base reset command text.
			return base.ResetCommand() + (Logger as ITextLogger).LoggerTransmitPrefix;
		}

		//--------------------------------------------------------------------
		public string SetEEMemoryCommand(BoardProperties.BoardType eDestinationBoard, XiLogEEMemoryLocations eAddress, int iDataLength, byte[] arData) 
		{
			// Sets the board in the shared field before defering to the base overload, as the
			// query version does.
			DestinationBoard = eDestinationBoard;
			return base.SetEEMemoryCommand(eAddress, iDataLength, arData);
		}
		//--------------------------------------------------------------------
		public override string SetEEMemoryCommand(LoggerEEMemoryLocations eAddress, int iDataLength, byte[] arData)
		{
			// Reads `DestinationBoard` for the suffix; the suffix call then resets it to Ignore.
			return AddDestinationBoardSuffix(base.SetEEMemoryCommand(eAddress, iDataLength, arData), DestinationBoard);
		}

		//--------------------------------------------------------------------
		public string SetRAMMemoryCommand(BoardProperties.BoardType eDestinationBoard, uint iAddress, int iDataLength, int iRAMPage, byte [] arData) 
		{
			DestinationBoard = eDestinationBoard;
			// This calls the virtual overload, not the base one, so the override below adds the
			// suffix for the board just stored.
			return SetRAMMemoryCommand(iAddress, iDataLength, iRAMPage, arData);
		}
		//--------------------------------------------------------------------
		public override string SetRAMMemoryCommand(uint iAddress, int iDataLength, int iRAMPage, byte [] arData)
		{
			return AddDestinationBoardSuffix(base.SetRAMMemoryCommand(iAddress, iDataLength, iRAMPage, arData), DestinationBoard);
		}

		//--------------------------------------------------------------------
		public virtual string SetAutoCalibration(bool bActive)
		{
			// true is sent as 1 and false as 0.
			return string.Format("{0}={1}",XC_AUTO_CALIBRATION, bActive?1:0);
		}

		//--------------------------------------------------------------------
		public string SetFlowTotalCommand(BoardProperties.BoardType eDestinationBoard, int iValue)
		{
			// Value 100 on a board of value 2 gives "FT2=100".
			return AddDestinationBoardSuffix(string.Format("{0}={1}",XC_FLOW_TOTAL, iValue), eDestinationBoard);
		}

		//--------------------------------------------------------------------
		public string SetDigitalChannelConfigCommand(BoardProperties.BoardType eBoardNum, DigitalChannelArgs response)
		{
			string parameters = response.GetParameters(XiLogLogger);
			// Empty parameters produce an empty string, so no command is built.
			if (parameters.Length == 0)
				return "";
			// The parameters are appended right after the suffixed mnemonic; no "=" is added here,
			// unlike the analogue version.
			return AddDestinationBoardSuffix(XC_DIGITAL_CHANNEL_CONFIG, eBoardNum)+parameters;
		}

		//--------------------------------------------------------------------
		public string SetAnalogueChannelConfigCommand(AnalogueChannelArgs objAnalogueChannelConfigResponseEventArgs, BoardProperties.BoardType eDestinationBoard)
		{
			string parameters = objAnalogueChannelConfigResponseEventArgs.GetParameters(XiLogLogger);
			if (parameters.Length == 0)
				return "";

			// The "=" is added before the suffix step, so the board number lands between the
			// mnemonic and "=".
			return AddDestinationBoardSuffix(string.Format("{0}={1}",XC_ANALOGUE_CHANNEL_CONFIG, parameters), eDestinationBoard);
		}

		//--------------------------------------------------------------------
		public string SetDailyEventTrigger(BoardProperties.BoardType board, bool IsAnalogue, Triggers triggers)
		{
			return SetEventTrigger(board, XC_DAILY_EVENT_TRIGGER, IsAnalogue?"A":"D", triggers);
		}

		//--------------------------------------------------------------------
		public string SetWindowedEventTrigger(BoardProperties.BoardType board, bool IsAnalogue, Triggers triggers)
		{
			return SetEventTrigger(board, XC_WINDOWED_EVENT_TRIGGER, IsAnalogue?"A":"D", triggers);
		}

		//--------------------------------------------------------------------
		private string SetEventTrigger(BoardProperties.BoardType board, string xc_evt, string AorD, Triggers triggers)
		{
			// The suffix is applied before "=" and the trigger text are appended. For example, a
			// daily analogue trigger on board 1 gives "ETA1=" followed by `triggers.ToString()`.
			return AddDestinationBoardSuffix(string.Format("{0}{1}",xc_evt,AorD),board)+"="+triggers.ToString();
		}

		//--------------------------------------------------------------------
		protected string GetDestinationBoardSuffix(BoardProperties.BoardType eDestinationBoard)
		{
			// Ignore adds nothing; any other board adds its numeric enum value.
			switch(eDestinationBoard) 
			{
				case BoardProperties.BoardType.Ignore: 
					return "";

				default: 
					return ((int)eDestinationBoard).ToString();
			}
		}

		//--------------------------------------------------------------------
		public string AddDestinationBoardSuffix(string strCommand, BoardProperties.BoardType eDestinationBoard)
		{
			//Destination Board
			//Reset it for next time

			int i = strCommand.IndexOf('=');
			// With no "=", the suffix goes at the end; otherwise it is inserted before the first
			// "=". For "FT=100", i is 2, so the result is "FT<board>=100".
			if (i==-1)
				i = strCommand.Length;

			strCommand = strCommand.Insert(i,GetDestinationBoardSuffix(eDestinationBoard));
			// Resetting here means a board applies to only one command; the next command needs its
			// board set again.
			DestinationBoard = BoardProperties.BoardType.Ignore;
			
			return strCommand;
		}
	}
}
