/*
 * Carries the settings of one analogue channel in both directions. ParseResponse copies the
 * logger's comma-separated parameters into string fields, and GetParameters writes them back out
 * in the same order. Every field is kept as the raw string, and the typed properties convert it on
 * each get and set. The three extra fields at positions 8 to 10 are read only when the response
 * has them, and they are written only when the logger's software is later than 3.1.
 */
using System;
using Valmebex.Logger;
using Valmebex.Logger.Text;
using Valmebex.Logger.XiLog.HW.Properties;
using DalleRex.CommonLib;

namespace Valmebex.Logger.XiLog.HW.Args
{
	/// <summary>
	/// Summary description for AnalogueChannelReplyEventArgs.
	/// </summary>
	public class AnalogueChannelArgs: TextLoggerResponseEventArgs, ILoggerResponseEventArgs
	{
		#region Member Variables
		/// <summary>
		/// Set from the whole response text by ParseResponse. Clear does not reset it.
		/// </summary>
		private BoardProperties.BoardType m_Board;
		/// <summary>
		/// The string fields start empty. An empty field makes its numeric property read as 0 and
		/// its flag property read as false.
		/// </summary>
		private string m_ChannelDescription = "";
		private string m_SMSReportFlag = "";
		private string m_SensorIndex = "";
		private string m_SensorType = "";
		private string m_BaseValue = "";
		private string m_ZeroOffset = "";
		private string m_Span = "";
		private string m_Sensitivity = "";
		private string m_ChannelDescriptionIndex = "";
		private string m_UnitsDescription = "";
		private string m_UnitIndex = "";
		/// <summary>
		/// Each instance has its own converter. The float properties use its NumberFormat both when
		/// parsing and when formatting, so the stored text and the typed value match.
		/// </summary>
		DalleRex.CommonLib.LanguageConversion language = new DalleRex.CommonLib.LanguageConversion();
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public AnalogueChannelArgs():base(null)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="obj"></param>
		public AnalogueChannelArgs(TextLoggerResponseEventArgs obj):base(obj)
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

		public bool SMSReportFlag
		{
			get
			{
				// The flag is true only when the first character is '1'. Empty text or any other
				// first character reads as false.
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

		public int SensorIndex
		{
			get
			{
				// An empty field gives 0. Any other text that is not an integer makes int.Parse
				// throw.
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

		public float BaseValue
		{
			get
			{
				if (m_BaseValue.Length == 0)
				{
					return 0;
				}
				else
				{
					// This parses with the language number format, the same format the
					// setter writes with.
					return float.Parse(m_BaseValue, language.NumberFormat);
				}
			}
			set
			{
				m_BaseValue = value.ToString(language.NumberFormat);
			}
		}
		public float ZeroOffset
		{
			get
			{
				if (m_ZeroOffset.Length == 0)
				{
					return 0;
				}
				else
				{
					return float.Parse(m_ZeroOffset, language.NumberFormat);
				}
			}
			set
			{
				m_ZeroOffset = value.ToString(language.NumberFormat);
			}
		}
		public float Span
		{
			get
			{
				if (m_Span.Length == 0)
				{
					return 0;
				}
				else
				{
					return float.Parse(m_Span, language.NumberFormat);
				}
			}
			set
			{
				m_Span = value.ToString(language.NumberFormat);
			}
		}
		public float Sensitivity
		{
			get
			{
				if (m_Sensitivity.Length == 0)
				{
					return 0;
				}
				else
				{
					return float.Parse(m_Sensitivity, language.NumberFormat);
				}
			}
			set
			{
				m_Sensitivity = value.ToString(language.NumberFormat);
			}
		}

		public string ChannelDescriptionIndex
		{
			get{return m_ChannelDescriptionIndex;}
			set{m_ChannelDescriptionIndex = value;}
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

		/// <summary>
		/// Looks the unit up by UnitIndex. When the lookup finds nothing, a fresh default DataUnit
		/// is returned instead of null.
		/// </summary>
		public Utilities.DataUnit Units
		{
			get
			{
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
			// Sets the description and the index together so the two stay consistent.
			// ChannelDescriptionIndex is not changed.
			set
			{
				this.UnitsDescription = value.ShortDescription;
				this.UnitIndex = value.Index;
			}
		}
		#endregion


		#region ILoggerResponseEventArgs Members

		bool ILoggerResponseEventArgs.ParseResponse(LoggerResponseEventArgs objLoggerResponseEventArgs, Logger objLogger)
		{
			bool rValue = true;
			TextLoggerResponseEventArgs eArgs = objLoggerResponseEventArgs as TextLoggerResponseEventArgs;
			// The board type is read from the full response text, not from one of the parameters.
			m_Board = BoardProperties.GetBoardType(eArgs.TextResponse);
			this.m_ChannelDescription = eArgs.Parameters[0];
			this.m_SMSReportFlag = eArgs.Parameters[1];
			this.m_SensorIndex = eArgs.Parameters[2];
			this.m_SensorType = eArgs.Parameters[3];
			this.m_BaseValue = eArgs.Parameters[4];
			this.m_ZeroOffset = eArgs.Parameters[5];
			this.m_Span = eArgs.Parameters[6];
			this.m_Sensitivity = eArgs.Parameters[7];
			// Parameters 0 to 7 are always read. Positions 8, 9 and 10 are read together when the
			// response has more than eight parameters. If it has none of them, those fields keep
			// their earlier values unless Clear was called first.
			if (eArgs.Parameters.Length > 8)
			{
				m_ChannelDescriptionIndex = eArgs.Parameters[8];
				m_UnitsDescription = eArgs.Parameters[9];
				m_UnitIndex = eArgs.Parameters[10];
			}
			return rValue;
		}

		void ILoggerResponseEventArgs.Clear()
		{
			this.m_ChannelDescription="";
			this.m_SMSReportFlag="";
			this.m_SensorIndex="";
			this.m_SensorType="";
			this.m_BaseValue="";
			this.m_ZeroOffset="";
			this.m_Span="";
			this.m_Sensitivity="";
			this.m_UnitsDescription ="";
			this.m_UnitIndex="";
			this.m_ChannelDescriptionIndex="";
		}
		#endregion

		/// <summary>
		/// Builds the parameter string sent back to the logger. It returns an empty string when
		/// every field is empty, for example straight after Clear.
		/// </summary>
		public string GetParameters(XiLogLogger logger)
		{
			if (
					this.m_ChannelDescription.Length == 0 
					&& this.m_SMSReportFlag.Length == 0 
					&& this.m_SensorIndex.Length == 0 
					&& this.m_SensorType.Length == 0 
					&& this.m_BaseValue.Length == 0 
					&& this.m_ZeroOffset.Length == 0 
					&& this.m_Span.Length == 0 
					&& this.m_Sensitivity.Length == 0 
					&& this.m_ChannelDescriptionIndex.Length == 0 
					&& m_UnitsDescription.Length == 0 
					&& m_UnitIndex.Length == 0)
			{
				return "";
			}
			// Only the description is put in quotes. For example, "Inlet",1,2,3,0,0.5,10,1 for
			// description Inlet, flag 1, sensor 2, type 3, base 0, offset 0.5, span 10 and
			// sensitivity 1.
			string basic = string.Format("\"{0}\",{1},{2},{3},{4},{5},{6},{7}", 
				this.m_ChannelDescription, this.m_SMSReportFlag,
				this.m_SensorIndex, this.m_SensorType, this.m_BaseValue, this.m_ZeroOffset, 
				this.m_Span, this.m_Sensitivity);
			// The three extended fields are added only for loggers whose software is later than
			// 3.1. The units description is quoted in the same way as the channel description.
			if (logger.IsSoftwareVersionLaterThan3Pt1)
			{
				basic = basic + string.Format(",{0},\"{1}\",{2}", this.m_ChannelDescriptionIndex, this.m_UnitsDescription, this.m_UnitIndex);
			}
			return basic;
		}
	}
}
