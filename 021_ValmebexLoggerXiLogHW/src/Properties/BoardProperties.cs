/*
 * Describes one logger board: whether it is the master, slave or ignored board, its latest
 * readings from the logger, its flow total and its channel properties. GetCurrentValues and
 * GetFlowTotal check the connection and then replace the stored snapshot, and most properties here
 * just read from that snapshot. Channels are kept at most one per channel type and are found
 * through the indexer by that type.
 */
using System;
using System.Collections;

using Valmebex.Logger.XiLog;
using Valmebex.Logger.XiLog.HW.Args;

namespace Valmebex.Logger.XiLog.HW.Properties
{
	public class BoardProperties
	{
		public enum BoardType
		{
			Ignore	= 0,
			Master	= 1,
			Slave	= 2
		}

		private readonly BoardType		m_BoardType;

		private int						m_FlowTotal;

		public string		Name
		{
			get
			{
				return this.m_CurrentValues.Name;
			}
		}
		public LoggerCurrentValuesArgs	CurrentValues
		{
			get
			{
				return this.m_CurrentValues;
			}
			set
			{
				this.m_CurrentValues	= value;
			}
		}

		public BoardType	Board
		{
			get
			{
				return this.m_BoardType;
			}
		}

		/// <summary>
		/// Gives the same numbers as the enum's underlying values; any other cast value falls to
		/// the default case and gives 0.
		/// </summary>
		public int			BoardNumber
		{
			get
			{
				switch (this.Board)
				{
					default:
					case BoardType.Ignore:
						return 0;

					case BoardType.Master:
						return 1;

					case BoardType.Slave:
						return 2;
				}
			}
		}

		public int	FlowTotal
		{
			get
			{
				return this.m_FlowTotal;
			}
			set
			{
				this.m_FlowTotal	= value;
			}
		}
		
		public string		FlowTotalDataUnits
		{
			get
			{
				return this.m_strFlowTotalDataUnits;
			}
		}

		public string	ID
		{
			get
			{
				return this.m_BoardType.ToString();
			}
		}

		public double	MainBattery
		{
			get
			{
				return this.m_CurrentValues.MainBattery;
			}
		}

		public string	MainBatteryDataUnit
		{
			get
			{
				return this.m_CurrentValues.MainBatteryDataUnit;
			}
		}

		public double	AuxBattery
		{
			get
			{
				return this.m_CurrentValues.AuxBattery;
			}
		}

		public string	AuxBatteryDataUnit
		{
			get
			{
				return this.m_CurrentValues.AuxBatteryDataUnit;
			}
		}

		public int	SignalStrength
		{
			get
			{
				return this.m_CurrentValues.SignalStrength;
			}
		}

		public string	SignalStrengthDataUnit
		{
			get
			{
				return this.m_CurrentValues.SignalStrengthDataUnit;
			}
		}

		public string	Values
		{
			get
			{
				return this.m_CurrentValues.ToString();
			}
		}

		public double	Flow
		{
			get
			{
				return this.m_CurrentValues.Flow;
			}
		}

		public string	FlowDataUnit
		{
			get
			{
				return this.m_CurrentValues.FlowDataUnit;
			}
		}

		public double	Pressure
		{
			get
			{
				return this.m_CurrentValues.Pressure;
			}
		}

		public string	PressureDataUnit
		{
			get
			{
				return this.m_CurrentValues.PressureDataUnit;
			}
		}

		public string	PressureDepthDescription
		{
			get
			{
				return this.m_CurrentValues.PressureDepthDescription;
			}
		}

		/// <summary>
		/// Has no setter, so flow totals are always labelled in cubic metres.
		/// </summary>
		private string						m_strFlowTotalDataUnits = "m³";
		/// <summary>
		/// Starts as an empty object so the pass-through getters work before the first read.
		/// </summary>
		private LoggerCurrentValuesArgs		m_CurrentValues = new LoggerCurrentValuesArgs();
		private ArrayList					m_Channels = new ArrayList();

		public BoardProperties(BoardType type)
		{
			this.m_BoardType = type;
		}

		/// <summary>
		/// Clears the readings and the flow total but keeps the channels.
		/// </summary>
		public void	Reset()
		{
			this.m_FlowTotal = 0;
			this.m_CurrentValues = new LoggerCurrentValuesArgs();
		}

		public override string ToString()
		{
			return this.ID;
		}

		public void	GetFlowTotal(XiLogLogger logger)
		{
			logger.CheckConnected();

			this.FlowTotal	= logger.GetFlowTotal(this.Board);
		}

		public void	GetCurrentValues(XiLogLogger logger)
		{
			logger.CheckConnected();
			
			this.CurrentValues = logger.ReadAllValues(this.Board);
		}

		public int	Value
		{
			get
			{
				return (int)this.m_BoardType;
			}
		}

		/// <summary>
		/// Returns the first channel of the given type, or null if the board has none.
		/// </summary>
		public ChannelProperties	this[ChannelProperties.ChannelTypeEnum t]
		{
			get
			{
				foreach (ChannelProperties c in this.m_Channels)
					if (c.ChannelType == t)
						return c;
				return null;
			}
		}

		/// <summary>
		/// A second channel of a type already present is ignored, so the first one added stays.
		/// </summary>
		public void	Add(ChannelProperties pAdd)
		{
			foreach (object o in this.m_Channels)
				if (((ChannelProperties)o).ChannelType == pAdd.ChannelType)
					return;

			this.m_Channels.Add(pAdd);
		}

		/// <summary>
		/// Reads the single digit just before the first '=': "X2=..." gives Slave. Any other digit,
		/// a missing '=' or any exception (such as '=' at index 0) gives Master.
		/// </summary>
		public static BoardType	GetBoardType(string command)
		{
			try
			{
				if (command.Length > 1)
				{
					int	pos	= command.IndexOf("=");
					if (pos != -1 && char.IsDigit(command[pos - 1]))
					{
						string			strBoard	= string.Format("{0}", command[pos - 1]);
						object			o			= Enum.Parse(typeof(BoardType), strBoard);
						if (o != null && (BoardType)o == BoardType.Slave)
							return (BoardType)o;
					}
				}
			}
			catch { }
			return BoardType.Master;
		}
	}
}
