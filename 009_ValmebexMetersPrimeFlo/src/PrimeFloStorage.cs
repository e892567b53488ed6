/*
 * Holds one device block from a readback: header settings in Config and the measured values in
 * LoggedData, in arrival order. Both start out created and empty, so the parser can fill them
 * without null checks.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Meters.PrimeFlo
{
    public class PrimeFloStorage
    {
        
        private Boolean m_blnDuplicate = false;
        public Boolean Duplicate
        {
            get { return this.m_blnDuplicate; }
            set { this.m_blnDuplicate = value; }
        }

        private PrimeFloConfig config = new PrimeFloConfig();
        public PrimeFloConfig Config
        {
            get
            {
                return this.config;
            }

            set
            {
                this.config = value;
            }
        }


        private List<Double> loggedData = new List<Double>();

        public List<Double> LoggedData
        {
            get { return this.loggedData; }
            set { this.loggedData = value; }
        }

    }
}
