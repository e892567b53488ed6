/*
 * Keeps, per site, the gap periods found for each logging function and a per-day count of gap-fill
 * messages sent, and converts both to and from the base configuration's custom XML section. Save
 * writes one Gaps element per logging function with its Gap children and, when any counts exist, a
 * GapStatistics element of Record children. Load clears both collections and rebuilds them from
 * that same layout. UpdateGapList and AddStatistics are the mutators used by the gap-fill engine,
 * which then persists the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using DalleRex.CommonData;

namespace DalleRex.GapFill
{
	public class GapFillConfig : LoggerConfig
	{
		#region Fields

		private const string GAP_INFO_SECTION_NAME = "GapInfo";

		private const string GAPS_ELEMENT_NAME = "Gaps";

		private const string LF_ATTRIBUTE_NAME = "LoggingFunction";

		private const string INTERVAL_ATTRIBUTE_NAME = "LoggingInterval";

		private const string LF_TYPE_ATTRIBUTE_NAME = "LoggingType";		

		private const string GAP_ELEMENT_NAME = "Gap";

		private const string START_ATTRIBUTE_NAME = "GapStart";
		
		private const string END_ATTRIBUTE_NAME = "GapEnd";
		
		private const string GAP_STATISTICS_ELEMENT_NAME = "GapStatistics";
		
		private const string GAP_RECORD_ELEMENT_NAME = "Record";
		
		private const string GAP_SENTDATE_ATTRIBUTE_NAME = "SentDate";
		
		private const string GAP_MESSAGES_COUNT_ATTRIBUTE_NAME = "MessagesSent";
		
		/// <summary>
		/// UpdateGapList keeps at most one entry per logging function by removing matches before
		/// adding; Load adds whatever the XML holds.
		/// </summary>
		private List<Gaps> m_GapList = new List<Gaps>();

		/// <summary>
		/// Message counts keyed by date; SortedList keeps keys unique and ascending, so Save writes
		/// the records oldest first.
		/// </summary>
		private SortedList<DateTime, int> m_GapStatistics = new SortedList<DateTime, int>();
		#endregion

		#region Properties
 
		public List<Gaps> GapList
		{
			get { return m_GapList; }
			set { m_GapList = value; }
		}

		public SortedList<DateTime, int> GapStatistics
		{
			get { return m_GapStatistics; }
			set { m_GapStatistics = value; }
		}
		#endregion

		#region Public Methods

		public GapFillConfig()
            :this("")
		{
		}

		public GapFillConfig(string strSiteName)
			: base(strSiteName)
		{
		}

		public override string GetCustomSectionName()
		{
			return GAP_INFO_SECTION_NAME;
		}

		protected override void  SaveXMLLoggerConfigSection(XmlElement objGapFillXMLElement)
        {
            XmlElement objGapsElement;
            XmlElement objGaps;
            XmlElement objStatisticsElement;
            XmlElement objStatisticRecord;

            if (m_GapList.Count > 0)
            {
                foreach (Gaps objGap in m_GapList)
                {
                    objGapsElement = objGapFillXMLElement.AppendChild(XMLDocument.CreateElement(GAPS_ELEMENT_NAME)) as XmlElement;
                    objGapsElement.SetAttribute(LF_ATTRIBUTE_NAME, objGap.LoggingFunctionName);
                    objGapsElement.SetAttribute(INTERVAL_ATTRIBUTE_NAME, objGap.LoggingInterval.ToString());
                    objGapsElement.SetAttribute(LF_TYPE_ATTRIBUTE_NAME, objGap.Type.ToString(true));

                    foreach (DateRange dtGap in objGap.GapPeriods)
                    {
                        objGaps = objGapsElement.AppendChild(XMLDocument.CreateElement(GAP_ELEMENT_NAME)) as XmlElement;

                        // Written with the invariant culture, the same culture Load parses them
                        // with, so the text round-trips whatever the machine's locale.
                        objGaps.SetAttribute(START_ATTRIBUTE_NAME, dtGap.m_Start.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo));
                        objGaps.SetAttribute(END_ATTRIBUTE_NAME, dtGap.m_End.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    }
                }
            }

            // The GapStatistics element is written only when at least one record exists, so empty
            // statistics leave no element behind.
            if (m_GapStatistics.Count > 0)
            {
                objStatisticsElement = objGapFillXMLElement.AppendChild(XMLDocument.CreateElement(GAP_STATISTICS_ELEMENT_NAME)) as XmlElement;
                foreach (KeyValuePair<DateTime, int> statsRecord in m_GapStatistics)
                {
                    objStatisticRecord = objStatisticsElement.AppendChild(XMLDocument.CreateElement(GAP_RECORD_ELEMENT_NAME)) as XmlElement;

                    // Format "d" with invariant info writes only the date as month/day/year and
                    // drops the time of day, so keys differing only by time are read back as one
                    // date and summed by AddStatistics.
                    objStatisticRecord.SetAttribute(GAP_SENTDATE_ATTRIBUTE_NAME, statsRecord.Key.ToString("d", System.Globalization.DateTimeFormatInfo.InvariantInfo));
                    objStatisticRecord.SetAttribute(GAP_MESSAGES_COUNT_ATTRIBUTE_NAME, statsRecord.Value.ToString());
                }
            }
        }

		protected override void LoadXMLLoggerConfigSection(XmlElement objGapFillXMLElement)
		{
			// Clearing first makes loading replace, not append to, what is in memory.
			m_GapList.Clear();
			m_GapStatistics.Clear();

			// GetElementsByTagName matches descendants with exactly this name, so Gap elements are
			// not picked up here.
			XmlNodeList xmlGapsCollection = objGapFillXMLElement.GetElementsByTagName(GAPS_ELEMENT_NAME);
            XmlNodeList xmlListOfStatistics = objGapFillXMLElement.GetElementsByTagName(GAP_STATISTICS_ELEMENT_NAME);
            TimeSpan loggingInterval;
            string loggingFunction;
		    LoggingFunctionType loggingType;
			DateTime gapStart;
			DateTime gapEnd;

            foreach (XmlElement xeGaps in xmlGapsCollection)
			{
                // A value TimeSpan.Parse cannot read throws FormatException and ends the load with
                // the collections only partly rebuilt.
                loggingInterval = TimeSpan.Parse(GetXMLAttributeString(xeGaps, INTERVAL_ATTRIBUTE_NAME, ""));
                loggingType = (LoggingFunctionType)LoggingFunctionType.Parse(GetXMLAttributeString(xeGaps, LF_TYPE_ATTRIBUTE_NAME, ""));
				
				loggingFunction = GetXMLAttributeString(xeGaps, LF_ATTRIBUTE_NAME, "");
				Gaps gapRange = new Gaps(loggingFunction, loggingInterval, loggingType);
               
                foreach (XmlElement xeGap in xeGaps.GetElementsByTagName(GAP_ELEMENT_NAME))
				{
					gapStart = DateTime.Parse(GetXMLAttributeString(xeGap, START_ATTRIBUTE_NAME, ""), System.Globalization.DateTimeFormatInfo.InvariantInfo);
					gapEnd = DateTime.Parse(GetXMLAttributeString(xeGap, END_ATTRIBUTE_NAME, ""), System.Globalization.DateTimeFormatInfo.InvariantInfo);
					
			        gapRange.AddGap(gapStart, gapEnd);
                }

				m_GapList.Add(gapRange);
			}

            foreach (XmlElement listOfGapStats in xmlListOfStatistics)
            {
                XmlNodeList xmlGapStatistics = listOfGapStats.GetElementsByTagName(GAP_RECORD_ELEMENT_NAME); 
                
                foreach(XmlElement xeStatGap in xmlGapStatistics)
                {
                    DateTime statsDate = DateTime.Parse(GetXMLAttributeString(xeStatGap, GAP_SENTDATE_ATTRIBUTE_NAME, ""), System.Globalization.DateTimeFormatInfo.InvariantInfo);
                    int numStats = int.Parse(GetXMLAttributeString(xeStatGap, GAP_MESSAGES_COUNT_ATTRIBUTE_NAME, ""));
                    
                    // Goes through AddStatistics, so counts of zero or less are dropped and
                    // repeated dates are summed.
                    AddStatistics(statsDate, numStats);
                }
            }
		}

		/// <summary>
		/// Linear search on the logging function's FullDescription; returns the first match, or
		/// null when the function has no recorded gaps.
		/// </summary>
		public Gaps SelectGapRange(LoggingFunction selectedLogFun)
		{
			foreach (Gaps aGapRange in m_GapList)
			{
				if (aGapRange.LogFunctionEquals(selectedLogFun.FullDescription))
				{
					return aGapRange;
				}
			}
			return null;
		}

		/// <summary>
		/// if Gaps list is empty (no gaps) - the list entry is removed
		/// </summary>
		/// <param name="newGap">Gaps collection </param>
		/// <returns> returns true if list has changed</returns>
		public bool UpdateGapList(Gaps newGap)
		{
			// remove the old entry 
			int nRemoved = m_GapList.RemoveAll(p => p.LogFunctionEquals(newGap));

			// no gaps-period found
			if (newGap.GapPeriods.Count == 0)
			 return nRemoved > 0;

			// add new gap
			m_GapList.Add(newGap);

			// Reached only when newGap has at least one period, so newGap replaces whatever was
			// removed and the list counts as changed.
			return true;
		}

		/// <summary>
		/// With 3 already stored under a date, adding 2 leaves 5; a count of zero or below changes
		/// nothing, so no zero records are saved.
		/// </summary>
		public void AddStatistics(DateTime currentDate, int currentNumber)
		{
			if (currentNumber <= 0)
				return;

			if (m_GapStatistics.ContainsKey(currentDate))
			{
				m_GapStatistics[currentDate] += currentNumber;
				return;
			}

			m_GapStatistics.Add(currentDate, currentNumber);
		}

	}
	#endregion
}
