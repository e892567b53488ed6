using System;
using System.IO;

namespace LibPaths
{
    /// <summary>
    /// Per-user folders of the converter programs, under the user's application data folder.
    /// </summary>
    public static class ClassPATH
    {
        /// <summary>
        /// Creates (when missing) and returns the folder of the converter programs: &lt;AppData&gt;\Renrorix.
        /// </summary>
        public static string CreaDirAppdataRenrorix()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Renrorix");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Creates (when missing) and returns the folder of the software download: &lt;AppData&gt;\Renrorix\Download.
        /// </summary>
        public static string CreaDirAppdataDownload()
        {
            string path = Path.Combine(CreaDirAppdataRenrorix(), "Download");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
