/*
 * Wraps a DataBase instance to store logging functions and to turn a phone number into the
 * configuration of the first site registered for that number.
 */
using System.Collections;
using DalleRex.DataBaseLibrary;
using DalleRex.CommonData;

namespace DalleRex.Logger.XiLog.DB
{
    public class DatabaseHelper
    {
        private DataBase m_DB;

        public DatabaseHelper(DataBase DB)
        {
            m_DB = DB; 
        }

        protected DataBase Database
        {
            get { return m_DB; }
        }

        public void Save(LoggingFunction log)
        {
            if( log == null )
            {
                return;
            }

            m_DB.AddLoggingFunction(log, false);
        }

        public XiLogConfig FindSiteNameUsingPhoneNumber(string phoneNumber)
        {
            // Only the first site found is used; an empty result, or a first entry that is not a
            // PWObject, returns null, so callers must check for null before use.
            ArrayList arSites = m_DB.Manager.LookUpPhoneNumberSites(phoneNumber);
            if( arSites.Count > 0)
            {
                PWObject objSite = arSites[0] as PWObject;
                XiLogConfig objCfg = new XiLogConfig(m_DB);
                if( objSite != null )
                {
                    m_DB.GetConfigData(objSite, objCfg);
                    return objCfg;
                }
            }
            return null;
        }
    }
}
