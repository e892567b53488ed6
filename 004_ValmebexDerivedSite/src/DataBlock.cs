/*
 * Cuts one run of samples out of flat value and flag arrays into a serialisable logged data block.
 * The caller passes a shared index by reference, and each block advances it, so repeated calls
 * walk the arrays block by block.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;

namespace Valmebex.DerivedSite
{
    [Serializable()]
    public class DataBlock : LoggedDataBlock
    {
        /* Ctor */

        public static DataBlock NewDataBlock(Flow flow, LoggingFunction loggingFunction, DateTime startTime, int noOfSamples, ref int index, double[] values, bool[] filled, System.Collections.Hashtable hasValues)
        {
            return new DataBlock(flow, loggingFunction, startTime, noOfSamples, ref index, values, filled, hasValues);
        }

        /// <summary>
        /// A slot has a value if its local filled flag is set, or else only if every per-flow array
        /// in hasValues marks it; an empty table counts as true.
        /// </summary>
        public static bool HasValue(System.Collections.Hashtable hasValues, bool[] filled, int index)
        {
            // local filled is already set in any case
            if (filled[index])
            {
                return true;
            }
            foreach (bool[] filled2 in hasValues.Values)
            {
                // if any filled2 is not set then not all have values
                if (!filled2[index])
                {
                    return false;
                }
            }
            return true;
        }

        private DataBlock(Flow flow, LoggingFunction loggingFunction, DateTime startTime, int noOfSamples, ref int index, double[] values, bool[] filled, System.Collections.Hashtable hasValues)
        {
            m_bHasValues = false;
            m_objOwnerLoggingFunction = loggingFunction;
            DataStart = startTime;
            DataReadings = new System.Collections.ArrayList(noOfSamples);
            m_bFilled = new bool[noOfSamples];
            for (int i = index; i < index + noOfSamples; i++)
            {
                // Slots lacking a value from some flow are stored as NO_VALUE.
                DataReadings.Add(HasValue(hasValues, filled, i) ? values[i] : LoggingFunction.NO_VALUE); // flatten
                m_bFilled[i - index] = filled[i];
                // Only real readings set m_bHasValues, while gaps and filled slots both set
                // m_bHasGaps.
                m_bHasValues = m_bHasValues || (((double)DataReadings[i - index] != LoggingFunction.NO_VALUE) && (!filled[i]));
                m_bHasGaps = m_bHasGaps || (((double)DataReadings[i - index] == LoggingFunction.NO_VALUE) || filled[i]);
            }
            // For example, starting at 0 with 96 samples leaves index at 96 for the next block.
            index = index + noOfSamples;
        }

        private DataBlock()
        {
            // Needed to serialise
            DataStart = DateRange.GetMinDateTime(); //Added for XML serialisation, otherwise not able to save baseline groups
        }
    }
}
