/*
 * Holds one pending clock change for an XiLog logger, along with the time last read from it. Each
 * Set method records which kind of change to apply and marks the object dirty. Download then sends
 * only that change and clears the flag, and does nothing if no change is pending. Upload reads the
 * logger's clock into Time and also clears the flag, which drops any pending change. The
 * constructor and Reset set Time to today's midnight in local time.
 */
using System;
using Valmebex.Logger;
using Valmebex.Logger.Text;

namespace Valmebex.Logger.XiLog.HW.Properties
{
    public class XiLogClock
    {
        private enum State { PCClock, SetTime, Retard, Advance };

        private State m_State;
        /// <summary>
        /// Only read in the SetTime case, which is reached only through SetTime, and SetTime
        /// overwrites this value first.
        /// </summary>
        private DateTime m_SetTime = DateTime.Now;
        private DateTime m_CurrentTime;
        /// <summary>
        /// Shared by Advance and Retard; the sign of the adjustment comes from the state, not from
        /// this value.
        /// </summary>
        private int m_Minutes;
        bool m_bDirty;

        public XiLogClock()
        {
            this.Reset();
        }

        public override string ToString()
        {
            return "DT=" + m_CurrentTime.ToLongTimeString();
        }

        public void Reset()
        {
            DateTime now = DateTime.Now;
            // Drops the time of day, so 14:32 becomes 00:00 on the same date; state and the dirty
            // flag are left unchanged.
            m_CurrentTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, 0);
        }

        public Boolean IsDirty
        {
            get { return m_bDirty; }
            set { m_bDirty = value; }
        }

        public DateTime Time
        {
            get { return m_CurrentTime; }
            set { m_CurrentTime = value; }
        }

        public void Download(XiLogLogger logger)
        {
            DateTime dt;

            if (m_bDirty == true)
            {
                dt = DateTime.Now;
                switch (m_State)
                {
                    case State.PCClock:
                        // Reads the PC clock when Download runs, not when SetPC was called.
                        logger.SetLoggerDateTime(DateTime.Now);
                        break;
                    case State.Advance:
                        // Arguments are days, hours, minutes, seconds and milliseconds, so 90
                        // minutes gives 01:30:00.
                        logger.SetTimeAdvance(new TimeSpan(0, 0, m_Minutes, 0, 0));
                        break;
                    case State.Retard:
                        logger.SetTimeRetard(new TimeSpan(0, 0, m_Minutes, 0, 0)); ;
                        break;
                    case State.SetTime:
                        dt = m_SetTime;
                        logger.SetLoggerDateTime(dt);
                        break;
                }
                // Cleared only after the logger call returns, so if that call throws, the change
                // stays pending.
                m_bDirty = false;
            }
        }

        public void Upload(XiLogLogger logger)
        {
            // The connection is checked before the clock is read.
            logger.CheckConnected();
            m_CurrentTime = logger.GetLoggerDateTime();
            m_bDirty = false;
        }

        public void SetPC()
        {
            m_State = State.PCClock;
            m_bDirty = true;
        }

        public void SetAdvance(int minutes)
        {
            m_State = State.Advance;
            m_bDirty = true;
            m_Minutes = minutes;
        }

        public void SetRetard(int minutes)
        {
            m_State = State.Retard;
            m_bDirty = true;
            m_Minutes = minutes;
        }

        public void SetTime(DateTime dt)
        {
            m_bDirty = true;
            m_SetTime = dt;
            m_State = State.SetTime;
        }

    }
}
