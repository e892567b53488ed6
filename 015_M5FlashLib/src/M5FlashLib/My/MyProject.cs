using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.Devices;

namespace M5FlashLib.My
{
    /// <summary>
    /// VB "My" objects of the M5FlashLib project: My.Computer (file system, clock) and My.Settings.
    /// </summary>
    [HideModuleName]
    internal static class MyProject
    {
        private static readonly MyComputer m_Computer = new MyComputer();

        internal static MyComputer Computer
        {
            get
            {
                return m_Computer;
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
        /// Name of the last firmware file used (user setting).
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Path_Firmware
        {
            get
            {
                return ((string)(this["Path_Firmware"]));
            }
            set
            {
                this["Path_Firmware"] = value;
            }
        }
    }

    [HideModuleName]
    internal static class MySettingsProperty
    {
        internal static MySettings Settings
        {
            get
            {
                return MySettings.Default;
            }
        }
    }
}
