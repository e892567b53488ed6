using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valmebex.GraphPlugin
{
    /// <summary>
    /// Extension methods over the traces of a graph.
    /// </summary>
    public static class TraceDataExtensions
    {
        /// <summary>
        /// The traces of the same data type as a_TraceData (equal DataTypeKey), which share its value axis; a_TraceData
        /// itself is among them when it is in the collection.
        /// </summary>
        public static List<TraceData> GetMatchingDataTypes(this ObservableCollection<TraceData> a_Traces, TraceData a_TraceData)
        {
            List<TraceData> matching = new List<TraceData>();
            string dataTypeKey = a_TraceData.DataTypeKey;
            foreach (TraceData trace in a_Traces)
            {
                if (trace.DataTypeKey == dataTypeKey)
                {
                    matching.Add(trace);
                }
            }
            return matching;
        }
    }
}
