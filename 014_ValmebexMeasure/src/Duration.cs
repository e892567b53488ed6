/*
 * Holds an index, an integer value and a unit string, set only by the constructor, and formats
 * them as "value units" through Info or as "index:value units" through ToString. For example, 3,
 * 15, "min" gives "15 min" and "3:15 min".
 */
using System;

namespace Valmebex.Measure
{
    public class Duration 
    {
        public Duration(int a_intIndex, int a_intValue, string a_strUnits)
        {
            intIndex = a_intIndex;
            intValue = a_intValue;
            strUnits = a_strUnits;
        }

        public int Index
        {
            get
            {
                return intIndex;
            }
        }

        public int Value
        {
            get
            {
                return intValue;
            }
        }

        public string Units
        {
            get
            {
                return strUnits;
            }
        }

        public string Info
        {
            get
            {
                return string.Format("{0} {1}", intValue, strUnits);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}:{1} {2}", intIndex, intValue, strUnits);
        }

        /// <summary>
        /// These defaults are always replaced, because the three-argument constructor is the only
        /// one.
        /// </summary>
        private int intIndex = -1;
        private int intValue = -1;
        private string strUnits = "";
    }
}
