using System.Configuration;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.Devices;

namespace My
{
    /// <summary>
    /// VB "My" objects shared by the libraries of this assembly: My.Computer (file system, clock) and My.Application
    /// (program folder, version, culture). LibM5, which has no My namespace of its own, reaches it as My.MyProject;
    /// each library with its own My namespace derives its MyProject from it.
    /// </summary>
    [HideModuleName]
    internal abstract class MyProject
    {
        private static readonly Computer m_Computer = new Computer();
        private static readonly ApplicationBase m_Application = new ApplicationBase();

        internal static Computer Computer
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

    /// <summary>
    /// The one shared default instance of a library's MySettings (the class name is the settings section).
    /// </summary>
    internal abstract class MySettings<TSettings> : ApplicationSettingsBase where TSettings : MySettings<TSettings>, new()
    {
        private static TSettings defaultInstance = ((TSettings)(ApplicationSettingsBase.Synchronized(new TSettings())));

        public static TSettings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }

    /// <summary>
    /// My.Settings of the firmware loaders (M5FlashLib, LibM5FlashUsr); each keeps its own value under its class name.
    /// </summary>
    internal abstract class MyFirmwareSettings<TSettings> : MySettings<TSettings> where TSettings : MyFirmwareSettings<TSettings>, new()
    {
        /// <summary>
        /// Folder of the last firmware file used, offered first by the firmware file dialog (user setting).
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

    /// <summary>
    /// My.Settings of a library: its MySettings.Default.
    /// </summary>
    [HideModuleName]
    internal abstract class MySettingsProperty<TSettings> where TSettings : MySettings<TSettings>, new()
    {
        internal static TSettings Settings
        {
            get
            {
                return MySettings<TSettings>.Default;
            }
        }
    }
}
