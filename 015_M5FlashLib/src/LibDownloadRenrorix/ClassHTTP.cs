namespace LibDownloadRenrorix
{
    /// <summary>
    /// The update server.
    /// </summary>
    public class ClassHTTP
    {
        /// <summary>
        /// Folder addresses on the update server (ending with '/'), from the settings PathRenrorix and PathFTDI.
        /// </summary>
        public static class ConnParams
        {
            public static string FtpPath_Renrorix = My.MySettings.Default.PathRenrorix;
            public static string FtpPath_FTDI = My.MySettings.Default.PathFTDI;
        }
    }
}
