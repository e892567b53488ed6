/*
 * Maps an XiLog logger model to its enum value, an "-S" variant flag and an optional packed
 * configuration word. The Name property converts between that enum and a display string in both
 * directions, and uses a resource string for the unknown model. Channel counts and the supported
 * flag come from the model alone. Once PackedValues has been assigned, its bits answer the 8-bit
 * A-to-D and internal transducer queries; before that, those queries fall back to false or to
 * per-model defaults.
 */
namespace Valmebex.Logger.XiLog.HW
{
	using System;
	using Valmebex.SerialComms;

	public class LoggerType
	{
		// 'Unknown' has to be the first one
		public	enum LoggerTypeEnum
		{
			Unknown,
			// See XiLog Memory Map: Logger Types
			XiLog_1F,
			XiLog_1A,
			XiLog_1P,
			XiLog_2,
			XiLog_2i,
			XiLogQ_2i,
			XiLog_2P,
			XiLog_4,
			XiLog_4i
		}

		private enum ChannelType
		{
			OneDigital,
			OneAnalogue,
			OneDigitalOneAnalogue,
			TwoDigitalTwoAnalogue,
			TwoDigital,
			TwoAnalogue,
		}
		private LoggerTypeEnum	m_Type = LoggerTypeEnum.Unknown;
		private ushort			m_PackedValues;
		/// <summary>
		/// Becomes true only when PackedValues is assigned directly; the bit setters below leave it
		/// unchanged.
		/// </summary>
		private bool			m_PackedValuesSet = false;
		/// <summary>
		/// Only the Name setter sets this, and nothing here clears it.
		/// </summary>
		private bool			m_bSVariant = false;


		/// <summary>
		/// Unknown is value 0, so a default-constructed instance and an unassigned m_Type agree.
		/// </summary>
		public LoggerType():this(LoggerTypeEnum.Unknown)
		{
		}

		public LoggerType(string name)
		{
			Name = name;
		}

		public LoggerType(LoggerTypeEnum e)
		{
			m_Type = e;
		}


		public LoggerTypeEnum	XiLogType	{get{return m_Type;}}
		public override string	ToString()	{return Name;}

		public bool	IsSVariant	{get{return m_bSVariant;}}

		public string	Name
		{
			get
			{
				string strName;
				// Special handling of the unknown logger type
				if (XiLogType == LoggerTypeEnum.Unknown)
				{
					// If there is a resource string replacing it, use that
					strName = XiLogRes.GetResourceString("srUnknown");
					// If not, use the enum name
					if (strName.Length == 0)
					{
						strName = m_Type.ToString();
					}
				}
				else
				{
					// Underscores become spaces, so XiLog_2i displays as "XiLog 2i", or "XiLog
					// 2i-S" for the variant.
					strName = m_Type.ToString().Replace("_", " ");
				}
				if (IsSVariant)
				{
					strName += "-S";
				}

				return strName;
			}

			set
			{
				bool bFound = false;

				string str = "";
				if (value != "")
				{
					// Is the -S at the end of the string?
					if (value.IndexOf("-S", value.Length-3) != -1)
					{
						// Strip it off
						str = value.Replace("-S", "");
						// Mush up the first 'XiLog_' bit
						str = str.Replace(" ","_");
	
						m_bSVariant = true;
					}
					else
					{
						// Just mush up the first 'XiLog_' bit
						str = value.Replace(" ","_");
					}
				}
				// Get the names of the logger types
				Type	types = typeof(LoggerTypeEnum);
				// Register the new type!
				m_Type = LoggerTypeEnum.Unknown;

				// Is this the Unknown logger?
				if (string.Compare(str, XiLogRes.GetResourceString("srUnknown")) == 0)
				{
					bFound = true;
				}
				if (!bFound)
				{
					// The match ignores case, so "xilog 1a" resolves to XiLog_1A. A name matching
					// no member leaves Unknown.
					foreach(string strName in Enum.GetNames(types))
					{
						// No case today!
						if (string.Compare(str, strName, true) == 0)
						{
							m_Type = (LoggerTypeEnum)Enum.Parse(types, strName);
							bFound = true;
							break;
						}
					}
				}
				if (!bFound)
				{
					m_Type = LoggerTypeEnum.Unknown;
				}
			}
		}

		public int NumberAnalogueChannels
		{
			get
			{
				switch(m_Type)
				{
					// Unknown reports the largest count, two analogue and two digital channels.
					case LoggerTypeEnum.Unknown:
						return 2;
					case LoggerTypeEnum.XiLog_1A:
					case LoggerTypeEnum.XiLog_1P:
					case LoggerTypeEnum.XiLog_2:
					case LoggerTypeEnum.XiLog_2i:
					case LoggerTypeEnum.XiLogQ_2i:
						return 1;
					case LoggerTypeEnum.XiLog_2P:
					case LoggerTypeEnum.XiLog_4:
					case LoggerTypeEnum.XiLog_4i:
						return 2;
					default:
						return 0;
				};
			}
		}
		
		public int NumberDigitalChannels
		{
			get
			{
				switch(m_Type)
				{
					case LoggerTypeEnum.Unknown:
						return 2;
					case LoggerTypeEnum.XiLog_1F:
					case LoggerTypeEnum.XiLog_2:
					case LoggerTypeEnum.XiLog_2i:
					case LoggerTypeEnum.XiLogQ_2i:
						return 1;
					case LoggerTypeEnum.XiLog_4:
					case LoggerTypeEnum.XiLog_4i:
						return 2;
					default:
						return 0;
				};
			}
		}

		public ushort	PackedValues
		{
			get
			{
				return this.m_PackedValues;
			}
			set
			{
				this.m_PackedValuesSet = true;
				this.m_PackedValues = value;
			}
		}

		public bool	_8BitAToDOnly
		{
			get
			{
				// Reports false until PackedValues has been assigned, whatever the bit holds.
				return (this.m_PackedValuesSet && (this.PackedValues & 0x0080) == 0x0080);
			}
			set
			{
				// Writes into m_PackedValues through SerialAPI.SetBitFlag but does not set
				// m_PackedValuesSet.
				SerialAPI.SetBitFlag(ref this.m_PackedValues, 8, 1, value?1:0);
			}
		}

		public bool	InternalTransducer
		{
			get
			{
				if (this.m_PackedValuesSet)
				{
					return (this.m_PackedValues & 0x0100) == 0x0100;
				}
				else
				{
					// Without a packed word, models 1P, 2i, 2P and 4i are taken to have an
					// internal transducer.
					switch(this.m_Type)
					{
						case LoggerType.LoggerTypeEnum.XiLog_1P:
						case LoggerType.LoggerTypeEnum.XiLog_2i:
						case LoggerType.LoggerTypeEnum.XiLog_2P:
						case LoggerType.LoggerTypeEnum.XiLog_4i:
							return true;
						default:
							return false;
					}
				}
			}
			set
			{
				SerialAPI.SetBitFlag(ref this.m_PackedValues, 9, 1, value?1:0);
			}
		}

		private ChannelType	Channels
		{
			get
			{
				// The low four bits of the packed word are read as a ChannelType value, e.g.
				// 0x0003 gives TwoDigitalTwoAnalogue.
				return (LoggerType.ChannelType)((this.PackedValues & 0x000f)>>0);
			}
			set
			{
				SerialAPI.SetBitFlag(ref this.m_PackedValues, 1, 4, (int)value);
			}
		}

		public bool	IsSupported
		{
			get
			{
				LoggerTypeEnum	type;
				type = this.m_Type;
				switch(type)
				{
					// XiLogQ_2i is the only model reported as unsupported.
					case LoggerTypeEnum.XiLogQ_2i:
						return false;
					default:
						return true;
				}
			}
		}
	}
}
