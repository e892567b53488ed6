using System;

namespace DalleRex.DataAudit {
    /// <summary>
    /// Used to pass information between classes to display points queried in audit and issues argument.
    /// </summary>
    public class QueryPointEventArgs : EventArgs {
        /// <summary>
        /// Fields are set only in the constructor and exposed read-only, so handlers receive a
        /// fixed snapshot of the chosen point.
        /// </summary>
        private DateTime m_objDateTime;
        private double m_dblDataValue;
        private string m_sSiteName;

        /// <summary>
        /// Holds data to be passed to various points in class.
        /// </summary>
        public QueryPointEventArgs(DateTime a_objDateTime, double a_dblDataValue, string a_sSiteName) {
            m_objDateTime = a_objDateTime;
            m_dblDataValue = a_dblDataValue;
            m_sSiteName = a_sSiteName;
        }
        /// <summary>
        /// Holds time associated with data point.
        /// </summary>
        public DateTime PointTime {
            get {
                return m_objDateTime;
            }
        }
        /// <summary>
        /// Holds data value for data point.
        /// </summary>
        public double PointData {
            get {
                return m_dblDataValue;
            }
        }
        /// <summary>
        /// Holds string identifying site data point is associated with.
        /// </summary>
        public string SiteDetails {
            get {
                return m_sSiteName;
            }
        }
    }
}
