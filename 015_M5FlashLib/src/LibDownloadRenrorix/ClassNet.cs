using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace LibDownloadRenrorix
{
    /// <summary>
    /// File download from the update server.
    /// </summary>
    public class ClassNet
    {
        /// <summary>
        /// Downloads src (an http address) into the file dest and returns the number of bytes received, 0 when
        /// the download fails. The progress bar runs to the size the server gives, else to expectedSize; lblDesc
        /// shows the bytes received. An existing dest is replaced only when overwrite is set; showMsgErr shows a
        /// failure in a message box.
        /// </summary>
        public static int DownloadFile(string src, string dest, Label lblDesc, SmoothProgressBar.SmoothProgressBar pbar, int expectedSize, bool overwrite, bool showMsgErr)
        {
            string tmp = dest + ".part";
            try
            {
                if (!overwrite && File.Exists(dest))
                {
                    return 0;
                }
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(src);
                request.Timeout = 30000;
                request.ReadWriteTimeout = 30000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(tmp, FileMode.Create, FileAccess.Write))
                {
                    int total = response.ContentLength > 0 ? (int)response.ContentLength : expectedSize;
                    Safe.Control.Run(pbar, () =>
                    {
                        pbar.Minimum = 0;
                        pbar.Maximum = Math.Max(total, 1);
                        pbar.Value = 0;
                    });
                    byte[] buffer = new byte[8192];
                    int count = 0;
                    int n;
                    while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, n);
                        count += n;
                        int done = count;
                        Safe.Control.Run(pbar, () => pbar.Value = done);
                        Safe.Control.Text(done.ToString() + " / " + total.ToString() + " bytes", lblDesc);
                    }
                    output.Close();
                    File.Copy(tmp, dest, true);
                    File.Delete(tmp);
                    return count;
                }
            }
            catch (Exception ex)
            {
                if (File.Exists(tmp))
                {
                    File.Delete(tmp);
                }
                Safe.Control.Text("Download failed: " + ex.Message, lblDesc);
                if (showMsgErr)
                {
                    MessageBox.Show(src + "\r\n\r\n" + ex.Message, "DownloadFile", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            return 0;
        }
    }
}
