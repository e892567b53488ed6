using System.Configuration;
using Microsoft.VisualBasic;

namespace SelreRel.My
{
    /// <summary>
    /// VB "My" objects of the SelreRel project: My.Application (culture) and My.Settings.
    /// </summary>
    [HideModuleName]
    internal static class MyProject
    {
        private static readonly MyApplication m_Application = new MyApplication();

        internal static MyApplication Application
        {
            get
            {
                return m_Application;
            }
        }
    }

    internal sealed partial class MySettings : ApplicationSettingsBase
    {
        private static MySettings defaultInstance = ((MySettings)(ApplicationSettingsBase.Synchronized(new MySettings())));

        public static MySettings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// TCP port of the converter's telnet console at the address of the RAS link.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("23")]
        public int TelnetPort
        {
            get
            {
                return ((int)(this["TelnetPort"]));
            }
        }
    }
}
