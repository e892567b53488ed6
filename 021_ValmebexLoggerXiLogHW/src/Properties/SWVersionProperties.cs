/*
 * Holds a software version as a double and compares it with another version or with a plain
 * number, using ordinary floating-point comparison on the stored value.
 */
using System;

namespace Valmebex.Logger.XiLog.HW.Properties
{
    public class SWVersionProperties
    {
        private double m_Version;

        public SWVersionProperties(double version)
        {
            m_Version = version;
        }

        public double Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }


        /// <summary>
        /// Uses the default double formatting, which follows the current culture, so 1.5 may print
        /// as "1,5" on some systems.
        /// </summary>
        public override string ToString()
        {
            return (m_Version.ToString());
        }


        /// <summary>
        /// Both operands must be non-null, since the field is read directly without a check.
        /// </summary>
        public static bool operator <(SWVersionProperties lhs, SWVersionProperties rhs)
        {
            return (lhs.m_Version < rhs.m_Version);
        }
        public static bool operator >(SWVersionProperties lhs, SWVersionProperties rhs)
        {
            return (lhs.m_Version > rhs.m_Version);
        }

        public static bool operator <(SWVersionProperties lhs, double rhs)
        {
            return (lhs.m_Version < rhs);
        }
        public static bool operator >(SWVersionProperties lhs, double rhs)
        {
            return (lhs.m_Version > rhs);
        }
        /// <summary>
        /// The &lt;= and &gt;= operators exist only against a double; between two instances only
        /// &lt; and &gt; are defined.
        /// </summary>
        public static bool operator <=(SWVersionProperties lhs, double rhs)
        {
            return (lhs.m_Version <= rhs);
        }
        public static bool operator >=(SWVersionProperties lhs, double rhs)
        {
            return (lhs.m_Version >= rhs);
        }


    }
}
