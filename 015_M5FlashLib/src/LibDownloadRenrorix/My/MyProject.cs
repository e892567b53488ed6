using System.Configuration;

namespace LibDownloadRenrorix.My
{
    /// <summary>
    /// VB "My" objects of the LibDownloadRenrorix project: My.Computer (file system) and My.Application (program
    /// folder), shared in global::My.MyProject.
    /// </summary>
    internal sealed class MyProject : global::My.MyProject
    {
    }

    /// <summary>
    /// My.Settings of the LibDownloadRenrorix project.
    /// </summary>
    internal sealed class MySettings : global::My.MySettings<MySettings>
    {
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
