using System;
using System.Collections.Generic;

namespace DalleRex.CommonData
{
	/// <summary>
	/// What a logging function carries besides its readings: the labels the user put on its graph, and, for one
	/// derived from other data (event data, another logging function), where it came from.
	/// </summary>
	public partial class LoggingFunction
	{
		//----------------------------------------------------------------
		private List<DataLabel> m_objDataLabels = new List<DataLabel>();
		private bool m_bIsDerived;
		private EventDataBlock m_objDerivedEventDataBlock;
		private object m_objDerivedDataOrigin;

		//----------------------------------------------------------------
		/// <summary>The labels on the graph of the readings.</summary>
		public List<DataLabel> DataLabels
		{
			get { return m_objDataLabels; }
		}

		//----------------------------------------------------------------
		/// <summary>True when the readings were worked out at an interval (and can be again at another).</summary>
		public bool IsDerived
		{
			get { return m_bIsDerived; }
			set { m_bIsDerived = value; }
		}

		//----------------------------------------------------------------
		/// <summary>The event block the readings come from, or null.</summary>
		public EventDataBlock DerivedEventDataBlock
		{
			get { return m_objDerivedEventDataBlock; }
			set { m_objDerivedEventDataBlock = value; }
		}

		//----------------------------------------------------------------
		/// <summary>What the readings come from: the EventData of DerivedEventDataBlock, another LoggingFunction, or null.</summary>
		public object DerivedDataOrigin
		{
			get { return m_objDerivedDataOrigin; }
			set { m_objDerivedDataOrigin = value; }
		}

		//----------------------------------------------------------------
		/// <summary>
		/// The running total of these rate readings (a flow, or a rate per second) at the interval, in the units: each
		/// reading adds its rate times its own interval, and each reading of the total holds all that came before its
		/// end. A missing reading adds nothing. The total comes from the same event block as this.
		/// </summary>
		public LoggingFunction CreateDerivedCumulativeTotalLoggingFunction(TimeSpan a_tsInterval, DataUnitsEnum a_eUnits)
		{
			LoggingFunction objTotal = new LoggingFunction(m_sName, m_sSiteName, LoggingFunctionEnum.Volume, ReadingsTypeEnum.Cumulative, a_eUnits, a_tsInterval);
			objTotal.m_bIsDerived = true;
			objTotal.m_objDerivedEventDataBlock = m_objDerivedEventDataBlock;
			objTotal.m_objDerivedDataOrigin = m_objDerivedEventDataBlock != null ? m_objDerivedDataOrigin : this;
			List<double> objTotals = new List<double>();
			DateTime dtStart = DataStart;
			double dTotal = 0;
			double dValue;
			DateTime dtTime;
			for (bool bMore = GetFirstReading(out dValue, out dtTime, false); bMore; bMore = GetNextReading(out dValue, out dtTime))
			{
				int nSlot = (int)((dtTime - dtStart).Ticks / a_tsInterval.Ticks);
				while (objTotals.Count < nSlot)
				{
					objTotals.Add(dTotal);
				}
				double dLitresPerSecond;
				if (!DataUnitsType.TryConvertUnits(dValue, m_objDataUnits.DataUnitsEnum, DataUnitsEnum.LitresPerSec, out dLitresPerSecond))
				{
					dLitresPerSecond = dValue;
				}
				dTotal += DataUnitsType.ConvertUnits(dLitresPerSecond * m_tsDataInterval.TotalSeconds, DataUnitsEnum.Litres, a_eUnits);
			}
			if (m_objDataBlocks.Count > 0)
			{
				objTotals.Add(dTotal);
				objTotal.AddLoggedDataBlock(dtStart, objTotals.ToArray(), a_eUnits);
			}
			return objTotal;
		}

		/// <summary>
		/// A label the user put on the graph of a logging function: its text, and where it is.
		/// </summary>
		[Serializable]
		public class DataLabel
		{
			//----------------------------------------------------------------
			/// <summary>How the place of the label is kept: BETA_VERSION by the time of a reading, CURRENT_VERSION by its point on the graph.</summary>
			public enum VersionEnum
			{
				BETA_VERSION,
				CURRENT_VERSION
			}

			//----------------------------------------------------------------
			private SerialRect m_objLabelRectangle;
			private DateTime m_dtLabelDateTime;
			private string m_sText;
			private VersionEnum m_eVersion = VersionEnum.BETA_VERSION;

			//----------------------------------------------------------------
			public DataLabel(SerialRect a_objLabelRectangle, DateTime a_dtLabelDateTime, string a_sText)
			{
				m_objLabelRectangle = a_objLabelRectangle;
				m_dtLabelDateTime = a_dtLabelDateTime;
				m_sText = a_sText;
			}

			//----------------------------------------------------------------
			public SerialRect LabelRectangle { get { return m_objLabelRectangle; } set { m_objLabelRectangle = value; } }
			public DateTime LabelDateTime { get { return m_dtLabelDateTime; } set { m_dtLabelDateTime = value; } }
			public string Text { get { return m_sText; } set { m_sText = value; } }
			public VersionEnum Version { get { return m_eVersion; } set { m_eVersion = value; } }

			/// <summary>A rectangle that can be stored: its corner and size.</summary>
			[Serializable]
			public class SerialRect
			{
				//----------------------------------------------------------------
				private double m_dX;
				private double m_dY;
				private double m_dWidth;
				private double m_dHeight;

				//----------------------------------------------------------------
				public SerialRect(double a_dX, double a_dY, double a_dWidth, double a_dHeight)
				{
					m_dX = a_dX;
					m_dY = a_dY;
					m_dWidth = a_dWidth;
					m_dHeight = a_dHeight;
				}

				//----------------------------------------------------------------
				public double X { get { return m_dX; } }
				public double Y { get { return m_dY; } }
				public double Width { get { return m_dWidth; } }
				public double Height { get { return m_dHeight; } }
			}
		}
	}
}
