using System;
using System.Collections;

using Valmebex.Logger.XiLog.HW.Args;

namespace Valmebex.Logger.XiLog.HW.Properties
{
	/// <summary>
	/// Logged days read from a XiLog over serial: one DailyReportArgs (the day's 15-minute flow and pressure,
	/// flow total, minimum and maximum) per board and day, with the logger's channels they belong to.
	/// </summary>
	public class SerialLogDataProperties : IEnumerable
	{
		private XiLogProperties m_XiLog;
		private ArrayList m_Days = new ArrayList();

		public SerialLogDataProperties(XiLogProperties xiLog)
		{
			m_XiLog = xiLog;
		}

		/// <summary>The logger's channels (ChannelProperties).</summary>
		public ArrayList Channels
		{
			get { return m_XiLog.Channels; }
		}

		public int Count
		{
			get { return m_Days.Count; }
		}

		/// <summary>
		/// Reads every board's days from first to last (dates only) and adds them. The logger must be connected.
		/// </summary>
		public void Upload(XiLogLogger logger, DateTime first, DateTime last)
		{
			logger.CheckConnected();
			foreach (BoardProperties board in m_XiLog.Boards)
			{
				for (DateTime day = first.Date; day <= last.Date; day = day.AddDays(1))
				{
					DailyReportArgs data = logger.GetLogDataSerial(board.Board, day);
					data.Board = board;
					m_Days.Add(data);
				}
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_Days.GetEnumerator();
		}
	}
}
