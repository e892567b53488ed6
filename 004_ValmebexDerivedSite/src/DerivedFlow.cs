using System;
using System.Text;
using System.Windows.Forms;
using System.Resources;

using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using Valmebex.Measure;

namespace Valmebex.DerivedSite
{
    /// <summary>
    /// DerivedFlow is the value of the cumulative or derived flow for the particular interval set for DerivedFlow.
    /// This interval must be equal to or an integer multiple of the intervals of the SumFlows.
    /// </summary>
    public class DerivedFlow : Flow
    {
        private bool m_bIsNew;

        #region Ctor

        public DerivedFlow(DerivedSite derivedSite, bool bCumulative, PWObject pwObject)
        {
            m_DerivedSite = derivedSite;
            m_bCumulative = bCumulative;
            m_pwOriginalObject = pwObject;
            // Set when an existing stored object is supplied.
            m_bIsNew = (pwObject != null);
            CreateLoggingFunction();
        }

        public DerivedFlow Clone(DerivedSite derivedSite)
        {
            DerivedFlow newObject = new DerivedFlow(derivedSite, m_bCumulative, m_pwOriginalObject);
            CloneInitialise(newObject);
            return newObject;
        }
        #endregion

        #region Public Methods

        public override bool IsEqualTo(Flow flow)
        {
            DerivedFlow derivedFlow = flow as DerivedFlow;
            return (derivedFlow != null && base.IsEqualTo(flow) && derivedFlow.m_bIsNew == m_bIsNew);
        }

        public void SetDetails(string siteName)
        {
            m_LoggingFunction.SiteName = siteName;
        }

        public GapFillMethod GapFillMethod
        {
            get
            {
                return m_DerivedSite.GetGapFillMethod();
            }
        }
        #endregion

        #region Overrides

        public override int CompareTo(object x)
        {
            // Throws if the other object is not a DerivedFlow.
            return GetName().CompareTo((x as DerivedFlow).GetName());
        }

        public override void Refresh()
        {
            CreateLoggingFunction();
            RefreshValues();
        }

        public override string ToString()
        {
            return GetType().Name + "{" + GetName() + "}";
        }
    
        public override bool IsDerivedFlow()
        {
            return true;
        }

        public override DateTime GetStartDateTime()
        {
            return m_DerivedSite.GetStartDateTime(m_bCumulative);
        }

        public override DateTime GetEndDateTime()
        {
            return m_DerivedSite.GetEndDateTime(m_bCumulative);
        }

        public override int GetIntervalSeconds()
        {
            return m_DerivedSite.GetIntervalSeconds(m_bCumulative);
        }

        public override Unit GetUnits()
        {
            return m_DerivedSite.GetUnits(m_bCumulative);
        }

        public override string GetName()
        {
            return m_LoggingFunction.FullDescription;
        }

        public void Save()
        {
            m_DerivedSite.GetDataBase().AddLoggingFunction(m_LoggingFunction, false);
        }

        public void Remove()
        {
            // Only a flow loaded from a stored object has anything to remove from the database.
            if (m_pwOriginalObject != null)
            {
                m_DerivedSite.GetDataBase().RemovePWObject(m_pwOriginalObject);
            }
        }
        #endregion

        #region Private Methods

        private void ReconstructBlocks(double[] values, bool[] filled, System.Collections.Hashtable hasValues)
        {
            // Samples per day, e.g. 86400 / 900 = 96; the flattened arrays are cut into blocks of
            // this length, one per day.
            int sampleCount = Constants.seconds_in_day / m_DerivedSite.GetIntervalSeconds(m_bCumulative); // number of samples within one day interval
            // Trailing slots that do not make a whole day are not put in any block.
            int blockCount = values.Length / sampleCount;

            m_LoggingFunction.ClearDataBlocks();
            m_MissingDateRanges.Clear();

            DateTime blockDateTime = GetStartDateTime();
            bool bHasGaps = false;
            int index = 0;
            for(int blockIndex=0; blockIndex<blockCount; blockIndex++)
            {
                DataBlock block = DataBlock.NewDataBlock(this, m_LoggingFunction, blockDateTime, sampleCount, ref index, values, filled, hasValues);
                bHasGaps = bHasGaps || (block != null && block.m_bHasGaps);
                m_LoggingFunction.AddDataBlock(block);
                if (BlockHasMissingRange(block))
                {
                    m_MissingDateRanges.Add(new DateRange(block.DataStart, block.DataFinish));
                }
                blockDateTime = blockDateTime.AddDays(1);
            }

            // A cumulative flow with any gap keeps no blocks at all.
            if (bHasGaps && IsCumulative())
            {
                m_LoggingFunction.ClearDataBlocks();
            }
        }
    
        private void RefreshValues()
        {
            // Cumulative and averaged derived flows draw on different input flow lists of the
            // site.
            System.Collections.ArrayList flows = m_bCumulative ? m_DerivedSite.GetCumulativeFlows() : m_DerivedSite.GetAverageFlows();
            if (flows.Count == 0)
            {
                // With no inputs the existing blocks are kept unchanged.
                return; // needn't do anything as no flows
            }
    
            double[] values;
            bool[] filled;
            System.Collections.Hashtable hasValues = new System.Collections.Hashtable();
            FlattenBlocks(out values, out filled, flows, hasValues);
    
            // Values must be summed before filling, since filling depends on which inputs supplied
            // each slot.
            RefreshBlockValues(flows, values, hasValues);
            // Gap filling applies only to averaged flows; cumulative flows are left unfilled.
            if (!IsCumulative())
            {
                FillGaps(values, filled, hasValues, GapFillMethod);
            }
            ReconstructBlocks(values, filled, hasValues);
        }

        // if a particular flow (sum) has a gap then UNSET the slot in values (so block sum is NO_VALUE) as long as GapFillMethod == NONE
        // if GapFillMethod == ZERO then set zero slots to 0
        // if GapFillMethod == FIXED then set zero slots to the fixed value
        // if GapFillMethod == COPY then copy from other block if not values slot
        private void FillGaps(double[] values, bool[] filled, System.Collections.Hashtable hasValues, GapFillMethod gapFillMethod)
        {   // only applied to Derived Flows (which are averages)
            // Set only when no method is given, but the calls that follow would still use
            // gapFillMethod.
            bool bSilentGapFill = (gapFillMethod == null);
            if (gapFillMethod.GetEType() == GapFillMethod.eType.eNone)
            {
                // With no fill method, earlier fills are cleared so those slots show as empty.
                for (int i = 0; i < values.Length; i++)
                {
                    if (filled[i])
                    {
                        filled[i] = false;
                        values[i] = LoggingFunction.NO_VALUE;
                    }
                }
            }
            if (gapFillMethod.GetEType() == GapFillMethod.eType.eZero || gapFillMethod.GetEType() == GapFillMethod.eType.eFixed)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (!DataBlock.HasValue(hasValues, filled, i))
                    {
                        filled[i] = true;
                        // Fixed fill uses the method's own value; zero fill uses 0.
                        values[i] = ((gapFillMethod.GetEType() == GapFillMethod.eType.eZero) ? 0 : gapFillMethod.m_Value);
                    }
                }
                return;
            }
            if (gapFillMethod.GetEType() == GapFillMethod.eType.eFromDate)
            {
                CopyFillGaps(values, filled, hasValues, gapFillMethod, bSilentGapFill);
                return;
            }
            return;
        }

        private bool CopyFillGaps(double[] values, bool[] filled, System.Collections.Hashtable hasValues, GapFillMethod gapFillMethod, bool bSilentGapFill)
        {
            int fromIndex = ToSampleIndex(gapFillMethod.m_FillFromDate);
            int toIndex = ToSampleIndex(gapFillMethod.m_ToDate);
            int copyFromIndex = ToSampleIndex(gapFillMethod.m_CopiedFromDate);
            // Number of slots to fill; the copy source runs the same length from copyFromIndex.
            int nCount = toIndex - fromIndex;
            
            // Check whether user wants to do silent gap fill due to machine being turned off.
            // If user has selected an anomaly HH in the range, display a message box to ask whether user still wants to gap fill

            foreach (DateRange dateRangeWithGap in m_MissingDateRanges)
            {
                // If the copy source starts in a day already known to have gaps, the user is asked
                // before copying, unless the fill is silent.
                if (dateRangeWithGap.Includes(gapFillMethod.m_CopiedFromDate))
                {
                    if (bSilentGapFill || MessageBox.Show(DerivedSiteView.GetResourceManager().GetString("srTheRangeYouAreCopyingFromContainsGaps_DoYouWishToContinue"), DerivedSiteView.GetResourceManager().GetString("srDalleRex"), MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        break;
                    }
                    // The user declined, so nothing is copied.
                    return false;
                }
            }
            // Only slots still lacking a value are overwritten, so real readings are kept.
            for (int i = 0; i < nCount && fromIndex + i < values.Length && copyFromIndex + i < values.Length; i++)
            {
                if (!DataBlock.HasValue(hasValues, filled, fromIndex + i))
                {
                    filled[fromIndex + i] = true;
                    values[fromIndex + i] = values[copyFromIndex + i];
                }
            }
            return true;
        }

        // 1. all blocks must be 24 hours and so wholly within correct day
        // 2. all blocks must have identical interval regardless of derivedFlow (error in method if not so)
        // 3. create total blocks from first block start to last block finish at correct derivedFlow interval
        // 4. for each block of original set the values of the corresponding total block minus the values of the original flow
        protected void RefreshBlockValues(System.Collections.ArrayList flows, double[] values, System.Collections.Hashtable hasValues)
        {
            m_bIsSyntheticCumulative = false;
            foreach (Flow flow in flows)
            {
                m_bIsSyntheticCumulative = m_bIsSyntheticCumulative || flow.IsSyntheticCumulative();
                foreach (LoggedDataBlock loggedDataBlock in flow.GetDataBlocks())
                {
                    RefreshBlockValues(flow, loggedDataBlock, values, hasValues);
                }
                flow.ToString();
            }

        }
    
        protected void RefreshBlockValues(Flow flow, LoggedDataBlock loggedDataBlock, double[] values, System.Collections.Hashtable hasValues)
        {
            Unit units = m_DerivedSite.GetUnits(flow.IsCumulative());
            Unit flowUnits = flow.GetUnits();
            int intervalSeconds = GetIntervalSeconds();
            // Number of input samples averaged into one derived sample, e.g. a 900 s derived
            // interval over 300 s inputs gives 3. The derived interval is meant to be a whole
            // multiple of the input interval, otherwise the integer division truncates.
            int mult = intervalSeconds / flow.GetIntervalSeconds();
            bool bSumFlow = flow.GetEType() == LoggingFunctionSkeleton.eType.eSumFlow;
            DateTime startTime = m_DerivedSite.GetStartDateTime(m_bCumulative);
            DateTime finishTime = m_DerivedSite.GetEndDateTime(m_bCumulative);
            // Trims the block to the site's range at the derived interval, keeping the inputs of the
            // last derived sample; nothing is added when no part of it falls inside.
            loggedDataBlock = GetBlockFrom(loggedDataBlock, startTime, finishTime.AddSeconds(intervalSeconds - flow.GetIntervalSeconds()), intervalSeconds);
            if (loggedDataBlock == null)
            {
                return;
            }
            int blockStartIndex = (int)((loggedDataBlock.DataStart - startTime).TotalSeconds / flow.GetIntervalSeconds());
            double sum = 0;
            // A block that starts inside a derived sample lacks the first inputs of that sample.
            bool bHasMissingValues = (blockStartIndex % mult) != 0;
            bool[] local = (bool[])hasValues[flow];
            for (int i = blockStartIndex; i < blockStartIndex + loggedDataBlock.DataReadings.Count; i++)
            {
                double val = (double)(loggedDataBlock.DataReadings[i - blockStartIndex]);
                bHasMissingValues = bHasMissingValues || (val == LoggingFunction.NO_VALUE);
                val = flowUnits.ConvertTo(val, units);
                sum += val;
                // ignore sumFlows with no values ... but not SumFlows that are unknown NO_VALUE (these to be treated as 0)
                if ((i % mult) == (mult - 1))
                {
                    sum = sum / mult;
                    if (!bHasMissingValues)
                    {   // if this flow had any missing values do NOT include in the Derived calc (the Derived will have
                        // no value but we must NOT include these values when summing to give a non blank Derived value.
                        int index = i / mult;
                        // Slots start as NO_VALUE, so the first contribution must reset the slot
                        // to zero before adding or subtracting.
                        if (values[index] == LoggingFunction.NO_VALUE)
                        {
                            values[index] = 0; // need to do this to be able to add (for non cumulative we treat LoggingFunction.NO_VALUE as 0
                        }
                        // SumFlow inputs add to the derived value and all other input types
                        // subtract from it.
                        values[index] = bSumFlow ? values[index] + sum : values[index] - sum;
                        // Records that this input supplied the slot, which HasValue later requires
                        // from every input.
                        local[index] = true;
                    }
                    sum = 0;
                    bHasMissingValues = false;
                }
            }
        }
    
        private void FlattenBlocks(out double[] values, out bool[] filled, System.Collections.ArrayList flows, System.Collections.Hashtable hasValues)
        {
            // One slot per derived interval from the start up to and including the end time.
            int sampleCount = ToSampleIndex(GetEndDateTime()) + 1;
            values = new double[sampleCount];
            filled = new bool[sampleCount];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = LoggingFunction.NO_VALUE;
                filled[i] = false;
            }
            foreach (Flow flow in flows)
            {
                bool[] local = new bool[sampleCount];
                for (int i = 0; i < values.Length; i++)
                {
                    local[i] = false;
                }
                // Each input flow gets its own per-slot flag array, keyed by the flow object.
                hasValues[flow] = local;
            }
        }

        private void CreateLoggingFunction()
        {
            m_LoggingFunction = new LoggingFunction(DerivedSiteView.GetResourceManager().GetString("srDerived"), m_DerivedSite.Name, LoggingFunctionEnum.eFlow, m_bCumulative ? ReadingsTypeEnum.eCumulative : ReadingsTypeEnum.eAverage, GetUnits().GetDataUnitsEnum(), new TimeSpan(0, 0, 0, GetIntervalSeconds(), 0));
        }
        #endregion

        protected override string GroupAndSiteName()
        {
            PWObject group1 = m_DerivedSite.GetGroup(ObjectType.eTown);
            PWObject group2 = m_DerivedSite.GetGroup(ObjectType.eRoom);
            string siteName = m_DerivedSite.Name;
            return ((group1 == null) ? "" : group1.Name + " - ") + ((group2 == null) ? "" : group2.Name + " - ") + siteName + " - ";
        }
    }
}
