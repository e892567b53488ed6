using System.Configuration;
using System.Drawing;
using System.Resources;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.ApplicationServices;

namespace LibM5FlashUsr.My
{
    /// <summary>
    /// VB "My" objects of the LibM5FlashUsr project: My.Application (assembly info) and My.Settings.
    /// </summary>
    [HideModuleName]
    internal static class MyProject
    {
        private static readonly ApplicationBase m_Application = new ApplicationBase();

        internal static ApplicationBase Application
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
        /// Folder offered first by the firmware file dialog (user setting).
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

namespace LibM5FlashUsr.My.Resources
{
    /// <summary>
    /// My.Resources of the LibM5FlashUsr project (resource base name LibM5FlashUsr.Resources).
    /// </summary>
    [HideModuleName]
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("LibM5FlashUsr.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap refresh
        {
            get
            {
                return ((Bitmap)(ResourceManager.GetObject("refresh")));
            }
        }
    }
}
