using System.Drawing;
using System.Resources;
using Microsoft.VisualBasic;

namespace LibM5FlashUsr.My
{
    /// <summary>
    /// VB "My" objects of the LibM5FlashUsr project: My.Application (assembly info), shared in global::My.MyProject.
    /// </summary>
    internal sealed class MyProject : global::My.MyProject
    {
    }

    /// <summary>
    /// My.Settings of the LibM5FlashUsr project: Path_Firmware.
    /// </summary>
    internal sealed class MySettings : global::My.MyFirmwareSettings<MySettings>
    {
    }

    internal sealed class MySettingsProperty : global::My.MySettingsProperty<MySettings>
    {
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
        private static readonly ResourceManager m_ResourceManager = new ResourceManager("LibM5FlashUsr.Resources", typeof(Resources).Assembly);

        internal static Bitmap refresh
        {
            get
            {
                return ((Bitmap)(m_ResourceManager.GetObject("refresh")));
            }
        }
    }
}
