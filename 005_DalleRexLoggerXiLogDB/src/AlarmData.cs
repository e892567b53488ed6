using System;
using System.Collections;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using Valmebex.Logger.XiLog.HW;

namespace DalleRex.Logger.XiLog.DB
{
    /// <summary>
    /// Parses one alarm SMS into a single GSM system event for a site; all parsing runs in the
    /// constructor, so Get and Save only return or store the result.
    /// </summary>
    public class AlarmData
    {
        private DataBase m_objDatabase;

        string m_strAlarmMsg;
        string m_strAlarmMsgBody;

        string m_strSiteName;
        string[] m_strParameters;
        DateTime m_dtDateTime;

        public string SiteName
        {
            get { return m_strSiteName; }
            set { m_strSiteName = value; }
        }

        private readonly string m_strAlarm = XiLogRes.GetResourceString("srAlarm");
        private readonly string m_strAlarmCleared = XiLogRes.GetResourceString("srAlarmCleared");

        public AlarmData(string a_strPhoneNumber, string a_strAlarmMsg, DataBase a_objDatabase)
        {
            m_strAlarmMsg = a_strAlarmMsg;           
            m_objDatabase = a_objDatabase;

            // Order matters: GetSiteName fills m_strParameters, which GetDateTime and
            // GetMessageBody both read; without a quoted name they fall back to the current time
            // and a null body.
            GetSiteName();
            GetDateTime();
            GetMessageBody();

            // if XiLog name is empty, use the phone number instead.
            if (String.IsNullOrEmpty(m_strSiteName))
            {
                m_strSiteName = a_strPhoneNumber;
            }
            Process();
        }

        private void Process()
        {
            // Only the text before the first colon is checked for the alarm keyword; a message
            // with no colon yields the whole string as one element.
            string[] astrAlarm = m_strAlarmMsg.Split(new char[] { ':' });

            if (astrAlarm.Length > 0)
            {
                string strMsg = astrAlarm[0].Replace("!", "");
                // its possible for there to be multiple alarm messages 
                // so do not use '=='.
                if (strMsg.StartsWith(m_strAlarmCleared, true, null))
                {
                    ProcessAlarmCleared();
                }
                else if (strMsg.StartsWith(m_strAlarm, true, null))
                {
                    ProcessAlarm();
                }
            }
        }

        private void ProcessAlarm()
        {
            // Prefixes the body with the alarm keyword, e.g. "Alarm: High Pressure Alarm ".
            m_strAlarmMsgBody = String.Format("{0}: {1}", m_strAlarm, m_strAlarmMsgBody);
        }

        private void ProcessAlarmCleared()
        {
            m_strAlarmMsgBody = String.Format("{0}: {1}", m_strAlarmCleared, m_strAlarmMsgBody);
        }

        public EventData Get()
        {
            ArrayList arEvents = new ArrayList();
            SystemEventEntry objSystemEvent = new SystemEventEntry(m_dtDateTime, SystemEventState.GSM, m_strAlarmMsgBody);
            arEvents.Add(objSystemEvent);

            return new EventData(arEvents) { SiteName = m_strSiteName, };
        }

        public void Save()
        {
            // With no database the event is built by Get only on demand and nothing is stored.
            if( m_objDatabase != null)
            {
                EventData objEvent = Get();
                m_objDatabase.AddEventData(objEvent);
            }
        }

        // Extract the SiteName from the eg
        // !Alarm:"Test_03" 17/05/2011 9:00:00PM High Pressure Alarm
        // so the 'Test_03' will be extracted
        private void GetSiteName()
        {
            int nFirstQuote = m_strAlarmMsg.IndexOf("\"");
            int nSecondQuote = m_strAlarmMsg.IndexOf("\"", nFirstQuote + 1);
            // A quote at index 0 is not accepted, so the name must come after some prefix such as
            // "!Alarm:".
            if( nFirstQuote > 0 && nSecondQuote > 0)
            {
                m_strSiteName = m_strAlarmMsg.Substring(nFirstQuote + 1, nSecondQuote - nFirstQuote - 1);
               
                // Splitting on single spaces after the closing quote gives an empty first element,
                // so the date is index 1, the time index 2 and the text follows from index 3.
                m_strParameters = m_strAlarmMsg.Substring(nSecondQuote + 1).Split(new char[] { ' ' });
            }
        }

        // Extract the date/time from the eg
        // !Alarm:"Test_03" 17/05/2011 9:00:00PM High Pressure Alarm
        // so 17/05/2011 9:00:00PM will be extracted as the datetime
        private void GetDateTime()
        {
            // Fewer than four tokens means no usable date, so the current local time is used
            // instead.
            if (m_strParameters == null || m_strParameters.Length < 4)
            {
                m_dtDateTime = DateTime.Now;
                return;
            }

            string[] astrDate = m_strParameters[1].Split(new char[] { '/' });
            string[] astrTime = m_strParameters[2].Split(new char[] { ':' });
            // int.Parse throws FormatException on a malformed date or time, and the exception
            // leaves the constructor.
            int nYear = int.Parse(astrDate[2]);

            // The "AM"/"PM" suffix stays on the time token: 9:00:00PM is hour 21, 12:00:00AM hour 0.
            int nHour = int.Parse(astrTime[0]);
            if (m_strParameters[2].EndsWith("PM") && nHour < 12)
            {
                nHour += 12;
            }
            else if (m_strParameters[2].EndsWith("AM") && nHour == 12)
            {
                nHour = 0;
            }

            // Only hours and minutes are used; seconds are set to zero.
            m_dtDateTime = new DateTime(nYear, int.Parse(astrDate[1]), int.Parse(astrDate[0]),
                nHour, int.Parse(astrTime[1]), 0, 0);
        }

        // Extract the message from the eg
        // !Alarm:"Test_03" 17/05/2011 9:00:00PM High Pressure Alarm
        // so High Pressure Alarm will be extracted as the message
        private void GetMessageBody()
        {
            if (m_strParameters == null)
            {
                return;
            }

            m_strAlarmMsgBody = "";
            // Tokens from index 3 on form the body, each followed by a space, so the body keeps a
            // trailing space.
            for (int i = 3; i < m_strParameters.Length; i++)
            {
                m_strAlarmMsgBody += m_strParameters[i];
                m_strAlarmMsgBody += " ";
            }            
        }
    }
}
