using System;
using System.Collections.Generic;
using System.IO;

namespace LibDownloadRenrorix
{
    /// <summary>
    /// Manifests of the update server. A manifest lists the files to download, three lines a file: its path and
    /// name relative to the program folder (subfolders with '\'), its version, its size in bytes. A group whose
    /// first line is empty or starts with '-' or a digit is no file (a separator or a heading).
    /// </summary>
    public class ClassManifest
    {
        public enum enumTipo
        {
            Renrorix,
            Ftdi
        }

        /// <summary>
        /// One file to download: from pathSource + nomefileSource on the server into folder pathDest.
        /// </summary>
        public class classDataManifest
        {
            public string pathDest = "";
            public string pathSource = "";
            public string nomefileSource = "";
            public string size = "";
            public int sizeByte;
        }

        /// <summary>
        /// Fills the list (emptied first) with the files of ManifestRenrorix.ini, served from
        /// ClassHTTP.ConnParams.FtpPath_Renrorix and saved under destPath.
        /// </summary>
        public static void LoadManifestRenrorix(string destPath, string manifestFile, ref List<classDataManifest> list)
        {
            list.Clear();
            Load(ClassHTTP.ConnParams.FtpPath_Renrorix, destPath, manifestFile, list);
        }

        /// <summary>
        /// Adds to the list (emptied first unless append) the files of ManifestFtdi.ini, served from
        /// ClassHTTP.ConnParams.FtpPath_FTDI and saved under destPath.
        /// </summary>
        public static void LoadManifestFtdi(string destPath, string manifestFile, bool append, ref List<classDataManifest> list)
        {
            if (!append)
            {
                list.Clear();
            }
            Load(ClassHTTP.ConnParams.FtpPath_FTDI, destPath, manifestFile, list);
        }

        private static void Load(string serverPath, string destPath, string manifestFile, List<classDataManifest> list)
        {
            string[] lines = File.ReadAllLines(manifestFile);
            for (int i = 0; i + 2 < lines.Length; i += 3)
            {
                string name = lines[i].Trim();
                if (name == "" || name[0] == '-' || char.IsDigit(name[0]))
                {
                    continue;
                }
                string size = lines[i + 2].Trim();
                string folder = "";
                int p = name.LastIndexOf('\\');
                if (p >= 0)
                {
                    folder = name.Substring(0, p);
                    name = name.Substring(p + 1);
                }

                classDataManifest d = new classDataManifest();
                d.pathDest = folder == "" ? destPath : Path.Combine(destPath, folder.Replace('\\', Path.DirectorySeparatorChar));
                d.pathSource = serverPath + (folder == "" ? "" : folder.Replace('\\', '/') + "/");
                d.nomefileSource = name;
                int.TryParse(size, out d.sizeByte);
                d.size = size + " bytes";
                list.Add(d);
            }
        }
    }
}
