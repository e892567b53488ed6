/*
 * Carries the settings of one digital channel. ParseResponse copies the logger's parameters into
 * raw string fields, the typed properties convert them on each get and set, and GetParameters
 * writes them back in the same order. At least eight parameters are required. Positions 8 to 12
 * are read when the response has more than eight, and they are written only for loggers whose
 * software is later than 3.1. Any failure while parsing is wrapped in a TextLoggerException that
 * carries the raw response.
 */
using System;
using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.HW.Properties;
using DalleRex.CommonLib;

namespace Valmebex.Logger.XiLog.HW.Args
{
	/// <summary>
	/// Summary description for DigitalChannelArgs.
	/// </summary>
	public class DigitalChannelArgs: TextLoggerResponseEventArgs,ILoggerResponseEventArgs
	{
		#region Member Variables
		/// <summary>
		/// Set from the whole response text. Clear does not reset it.
		/// </summary>
		private BoardProperties.BoardType m_Board;
		private string m_ChannelDescription = "";
		private string m_SMSReportFlag = "";
		private string m_SensorIndex = "";
		private string m_SensorType = "";
		private string m_ExternalPower = "";
		private string m_VoltageDoubler = "";
		private string m_FCALA = "";
		private string m_FCALB = "";
		private string m_ChannelDescriptionIndex = "";
		private string m_UnitsDescription = "";
		private string m_UnitIndex = "";
		private string m_LogTotalsFlag = "";
		/// <summary>
		/// This has no typed property. It is only stored from position 11 and written back by
		/// GetParameters.
		/// </summary>
		private string m_tsRainGaugeDebounceTime = "";
		DalleRex.CommonLib.LanguageConversion language = new DalleRex.CommonLib.LanguageConversion();
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public DigitalChannelArgs():base(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="obj"></param>
		public DigitalChannelArgs(TextLoggerResponseEventArgs obj):base(obj)
		{
		}
		#endregion

		#region Properties
		public string ChannelDescription
		{
			get{return m_ChannelDescription;}
			set{m_ChannelDescription = value;}
		}

		public BoardProperties.BoardType Board
		{
			get{return m_Board;}
		}

		public int SensorIndex
		{
			get
			{
				if (m_SensorIndex.Length == 0)
				{
					return 0;
				}
				else
				{
					return int.Parse(m_SensorIndex);
				}
			}
			set
			{
				m_SensorIndex = value.ToString();
			}
		}


		public int SensorType
		{
			get
			{
				if (m_SensorType.Length == 0)
				{
					return 0;
				}
				else
				{
					return int.Parse(m_SensorType);
				}
			}
			set
			{
				m_SensorType = value.ToString();
			}
		}
		


		public bool SMSReportFlag
		{
			get
			{
				if (m_SMSReportFlag.Length > 0)
				{
					if (m_SMSReportFlag[0] == '1')
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			set
			{
				if (value)
				{
					m_SMSReportFlag="1";
				}
				else
				{
					m_SMSReportFlag="0";
				}
			}
		}

		public bool ExternalPower
		{
			get
			{
				// Like the other flags, this reads as true only when the first character is '1',
				// and the setter writes "1" or "0".
				if (m_ExternalPower.Length > 0)
				{
					if (m_ExternalPower[0] == '1')
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			set
			{
				if (value)
				{
					m_ExternalPower="1";
				}
				else
				{
					m_ExternalPower="0";
				}
			}
		}

		public bool VoltageDoubler
		{
			get
			{
				if (m_VoltageDoubler.Length > 0)
				{
					if (m_VoltageDoubler[0] == '1')
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			set
			{
				if (value)
				{
					m_VoltageDoubler="1";
				}
				else
				{
					m_VoltageDoubler="0";
				}
			}
		}


		public bool LogTotalsFlag
		{
			get
			{
				if (m_LogTotalsFlag.Length > 0)
				{
					if (m_LogTotalsFlag[0] == '1')
					{
						return true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			set
			{
				if (value)
				{
					m_LogTotalsFlag="1";
				}
				else
				{
					m_LogTotalsFlag="0";
				}
			}
		}

		/// <summary>
		/// Both calibration values are parsed and formatted with the instance's language
		/// NumberFormat, so the stored text matches the typed value.
		/// </summary>
		public float FCALA
		{
			get
			{
				if (m_FCALA.Length == 0)
				{
					return 0;
				}
				else
				{
					return float.Parse(m_FCALA, language.NumberFormat);
				}
			}
			set
			{
				m_FCALA = value.ToString(language.NumberFormat);
			}
		}

		public float FCALB
		{
			get
			{
				if (m_FCALB.Length == 0)
				{
					return 0;
				}
				else
				{
					return float.Parse(m_FCALB, language.NumberFormat);
				}
			}
			set
			{
				m_FCALB = value.ToString(language.NumberFormat);
			}
		}

		public string UnitsDescription
		{
			get{return m_UnitsDescription;}
			set{m_UnitsDescription = value;}
		}

		public int UnitIndex
		{
			get
			{
				if (m_UnitIndex.Length == 0)
				{
					return 0;
				}
				else
				{
					return int.Parse(m_UnitIndex);
				}
			}
			set
			{
				m_UnitIndex = value.ToString();
			}
		}

		public Utilities.DataUnit Units
		{
			get
			{
				// When no unit is found for the index, a new default DataUnit is returned instead
				// of null.
				Utilities.DataUnit val = Utilities.DataUnits.LookUp(this.UnitIndex);
				if (val == null)
				{
					return new Utilities.DataUnit();
				}
				else
				{
					return val;
				}
			}
			set
			{
				this.UnitsDescription = value.ShortDescription;
				this.UnitIndex = value.Index;
			}
		}
		#endregion

		#region ILoggerResponseEventArgs Members

		void ILoggerResponseEventArgs.Clear()
		{
			this.m_ChannelDescription="";
			this.m_SMSReportFlag="";
			this.m_SensorIndex="";
			this.m_SensorType="";
			this.m_FCALA="";
			this.m_FCALB="";
			this.m_ChannelDescriptionIndex="";
			this.m_UnitsDescription="";
			this.m_UnitIndex="";
			this.m_tsRainGaugeDebounceTime="";
			this.m_LogTotalsFlag="";
			this.m_ExternalPower="";
			this.m_VoltageDoubler="";
		}

		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			bool rValue = true;
			TextLoggerResponseEventArgs eArgs = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
			try
			{
				// Fewer than eight parameters throws here. The catch below then wraps that
				// exception as an incorrect command format.
				if (eArgs.Parameters.Length < 8)
				{
					throw new Exception(XiLogRes.GetResourceString("srInsufficientParameters"));
				}
				m_Board = BoardProperties.GetBoardType(eArgs.TextResponse);
				this.m_ChannelDescription = eArgs.Parameters[0];
				this.m_SMSReportFlag = eArgs.Parameters[1];
				this.m_SensorIndex = eArgs.Parameters[2];
				// The sensor index is checked as an integer before it is used. Text that is not
				// numeric throws, and that is also wrapped below.
				int si = Convert.ToInt32(this.m_SensorIndex);
				// Indexes 21 to 25 are stored as "20", and 34 is stored as "19". Every other index
				// is kept as received, so a later GetParameters sends back the adjusted value.
				if((si > 20) && (si < 26))
				{
					this.m_SensorIndex = "20";
				}
				if(si == 34)
				{
					this.m_SensorIndex = "19";
				}
				this.m_SensorType = eArgs.Parameters[3];
				this.m_ExternalPower = eArgs.Parameters[4];
				this.m_VoltageDoubler = eArgs.Parameters[5];
				this.m_FCALA = eArgs.Parameters[6];
				this.m_FCALB = eArgs.Parameters[7];
				// Positions 8 to 12 are read together when there are more than eight parameters.
				// Fields that are not read keep their earlier values unless Clear was called
				// first.
				if (eArgs.Parameters.Length > 8)
				{
					m_ChannelDescriptionIndex = eArgs.Parameters[8];
					m_UnitsDescription = eArgs.Parameters[9];
					m_UnitIndex = eArgs.Parameters[10];
					m_tsRainGaugeDebounceTime = eArgs.Parameters[11];
					m_LogTotalsFlag = eArgs.Parameters[12];
				}
			}
			catch(Exception ex)
			{
				rValue = false;
				throw new TextLoggerException(eArgs.SiteDesc,XiLogRes.GetResourceString("srIncorrectCommandFormat"),eArgs.TextResponse,ex);
			}
			return rValue;
		}
		#endregion

		/// <summary>
		/// Builds the parameter string sent back to the logger. It returns an empty string when
		/// every field is empty.
		/// </summary>
		public string GetParameters(XiLogLogger logger)
		{
			if (
				this.m_ChannelDescription.Length == 0 
				&& this.m_SMSReportFlag.Length == 0 
				&& this.m_SensorIndex.Length == 0 
				&& this.m_SensorType.Length == 0 
				&& this.m_FCALA.Length == 0 
				&& this.m_FCALB.Length == 0 
				&& this.m_ChannelDescriptionIndex.Length == 0
				&& this.m_UnitsDescription.Length == 0 
				&& this.m_UnitIndex.Length == 0 
				&& this.m_tsRainGaugeDebounceTime.Length == 0
				&& this.m_LogTotalsFlag.Length == 0 
				&& this.m_ExternalPower.Length == 0 
				&& this.m_VoltageDoubler.Length == 0
				)
			{
				return "";
			}

			// Unlike the analogue version, this string starts with '='. For example,
			// ="Pump",1,3,2,0,0,1.5,0.
			string basic = string.Format("=\"{0}\",{1},{2},{3},{4},{5},{6},{7}", 
				this.m_ChannelDescription, this.m_SMSReportFlag,
				this.m_SensorIndex, this.m_SensorType, this.m_ExternalPower, 
				this.m_VoltageDoubler, this.m_FCALA, this.m_FCALB);
			// The five extended fields are added only for loggers whose software is later than
			// 3.1. The units description is quoted.
			if (logger.IsSoftwareVersionLaterThan3Pt1)
			{
				basic = basic + string.Format(",{0},\"{1}\",{2},{3},{4}", 
					this.m_ChannelDescriptionIndex, this.m_UnitsDescription, 
					this.m_UnitIndex, this.m_tsRainGaugeDebounceTime, this.m_LogTotalsFlag);
			}
			return basic;
		}
	}
}
