using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.Devices;

namespace LibDownloadRenrorix.My
{
    /// <summary>
    /// VB "My" objects of the LibDownloadRenrorix project: My.Computer (file system), My.Application (program
    /// folder) and My.Settings.
    /// </summary>
    [HideModuleName]
    internal static class MyProject
    {
        private static readonly MyComputer m_Computer = new MyComputer();
        private static readonly ApplicationBase m_Application = new ApplicationBase();

        internal static MyComputer Computer
        {
            get
            {
                return m_Computer;
            }
        }

        internal static ApplicationBase Application
        {
            get
            {
                return m_Application;
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class MyComputer : Computer
    {
        [DebuggerHidden]
        public MyComputer()
        {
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
        /// Folder on the update server that holds ManifestRenrorix.ini, UpdateRenrorix.exe and the program files.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1/Renrorix/")]
        public string PathRenrorix
        {
            get
            {
                return ((string)(this["PathRenrorix"]));
            }
        }

        /// <summary>
        /// Folder on the update server that holds ManifestFtdi.ini and the FTDI driver files.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://127.0.0.1/Renrorix/FTDI/")]
        public string PathFTDI
        {
            get
            {
                return ((string)(this["PathFTDI"]));
            }
        }
    }
}
