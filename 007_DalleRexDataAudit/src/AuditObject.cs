using System;
using DalleRex.CommonData;

namespace DalleRex.DataAudit {
    /// <summary>
    /// holds data value and associated time stamp
    /// </summary>
    public class AuditObject {
        public double DataValue;
        /// <summary>
        /// The constructor always overwrites this default, so it only shows if a caller builds the
        /// object another way.
        /// </summary>
        public DateTime Date = new DateTime(2004, 1, 1);

        public AuditObject(double a_dDataValue, DateTime a_dDate) {
            DataValue = a_dDataValue;
            Date = a_dDate;
        }
        
        /// <summary>
        /// Sorts so only missing data value objects are in array
        /// , which are cleared of all other values
        /// </summary>
        public bool SortMissingData() {
            // Exact equality against the shared missing-value marker; the sentinel must be stored
            // unchanged for this to match.
            if (DataValue == LoggingFunction.NO_VALUE) {
                return true;
            }
            else {
                return false;
            }
        }
        /// <summary>
        /// Sorts so that only 0 valued data points are present in the array
        /// </summary>
        public bool SortZeroData() {
            // Exact comparison, so tiny nonzero values from rounding are not treated as zero.
            if(DataValue == 0.0) {
                return true;
            }
            else {
                return false;
            }
        }
    }
}
