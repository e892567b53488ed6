/*
 * Holds one column's header parts and its readings keyed by timestamp; Values starts empty and
 * can't be replaced.
 */
using System;
using System.Collections.Generic;

namespace TelbeNo
{
    public class GALNOZOChannel
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int ID { get; set; }
        public Dictionary<DateTime, double> Values { get; private set; }

        public GALNOZOChannel()
        {
            Values = new Dictionary<DateTime, double>();
        }
    }
}
