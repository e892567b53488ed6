/*
 * Downloads update files from a server into a local destination folder and reports progress on
 * WinForms labels and progress bars. The flow starts with StartDownLoadFilesInManifestList, which
 * queues _downLoadFilesInManifestList on a thread-pool thread. That thread optionally fetches the
 * two manifest files and the UpdateRenrorix.exe program, then builds one entry list from both
 * local manifests and passes it to _downLoadFilesList, which creates folders, downloads each entry
 * and raises DownLoadFilesListFinish. _pathDestinationLocal roots every local path, and the public
 * _exitCiclo flag is checked between steps so the run can stop early.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Management;
using System.Security.AccessControl;
using System.Reflection;

namespace LibDownloadRenrorix
{
    using SmoothProgressBar = global::SmoothProgressBar.SmoothProgressBar;

    public class ClassUpdate // 1.0.0.7
    {
        /// <summary>
        /// Local names of the two manifests; each is also appended to its server folder path to
        /// form the download source.
        /// </summary>
        public const string NomeFileManifestRenrorix = "ManifestRenrorix.ini";
        public const string NomeFileManifestFtdi = "ManifestFtdi.ini";

        /// <summary>
        /// Stop request shared with the worker thread: cleared when a run starts, and read between
        /// manifest steps and after each downloaded file, so setting it true ends the run after the
        /// current file.
        /// </summary>
        public bool _exitCiclo = false;

        /// <summary>
        /// Maps the manifest kind to its full local file name under the destination root; any other
        /// enum value, or an exception from CombinePath, yields null.
        /// </summary>
        public string nomeFileManifestLocal(ClassManifest.enumTipo tipo)
        {
            string nomeFileManifestLocal = null;

            try
            {
                switch (tipo)
                {
                    case ClassManifest.enumTipo.Renrorix:
                        nomeFileManifestLocal = My.MyProject.Computer.FileSystem.CombinePath(_pathDestinationLocal, NomeFileManifestRenrorix);
                        break;
                    case ClassManifest.enumTipo.Ftdi:
                        nomeFileManifestLocal = My.MyProject.Computer.FileSystem.CombinePath(_pathDestinationLocal, NomeFileManifestFtdi);
                        break;
                }
            }
            catch (Exception ex)
            {
            }

            return nomeFileManifestLocal;
        }

        /// <summary>
        /// Local full name of UpdateRenrorix.exe, placed in the destination root next to the main
        /// manifest; null if CombinePath throws.
        /// </summary>
        public string nomeFileUploaderLocal()
        {
            string nomeFileUploaderLocal = null;

            try
            {
                nomeFileUploaderLocal = My.MyProject.Computer.FileSystem.CombinePath(_pathDestinationLocal, "UpdateRenrorix.exe");
            }
            catch (Exception ex)
            {
            }

            return nomeFileUploaderLocal;
        }

        /// <summary>
        /// Carries the worker-thread arguments of StartDownLoadFilesInManifestList in one object,
        /// because a thread-pool callback receives a single object parameter.
        /// </summary>
        public class datactrl
        {
            public SmoothProgressBar pbar = null;
            public Label lblPerc = null;
            public Label lblDesc = null;
            public Label lblDescDownload = null;
            public SmoothProgressBar pbarDownload = null;
            public bool DownloadManifestFile = false;
            public string lblDestPathLocalManifest = "";
            public Label lblFileDownl = null;
            public bool DownLoadUploder = false;
            public bool showMsgErr = false;
        }

        /// <summary>
        /// Raised by _downLoadFilesList with the list size and the count of files actually
        /// downloaded; when the run was started by StartDownLoadFilesInManifestList, it fires on
        /// the pool thread.
        /// </summary>
        public delegate void DownLoadFilesListFinishEventHandler(int nFilesToDownload, int NfilesDownloaded);
        public event DownLoadFilesListFinishEventHandler DownLoadFilesListFinish;

        /// <summary>
        /// Second finish event, raised only through EventFinish with whatever counts the caller
        /// supplies.
        /// </summary>
        public delegate void DownLoadFilesListFinishLogSavedEventHandler(int nFilesToDownload, int NfilesDownloaded);
        public event DownLoadFilesListFinishLogSavedEventHandler DownLoadFilesListFinishLogSaved;

        /// <summary>
        /// Set by StartDownload; until then it is null, so every print call is guarded.
        /// </summary>
        ClassLogStatusLabel statuslog;
        /// <summary>
        /// Root folder for all local output; IsInsideDestination rejects any manifest entry whose
        /// target falls outside it.
        /// </summary>
        string _pathDestinationLocal;
        /// <summary>
        /// The IndexerName attribute exposes this indexer under the name PathDestinationLocal to
        /// languages that see indexers as named properties. It returns the root for Renrorix, the
        /// FTDI subfolder for Ftdi and an empty string for anything else; ScaricalistaFilesManifest
        /// uses it as the base folder when loading each manifest.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("PathDestinationLocal")]
        public string this[ClassManifest.enumTipo tipo]
        {
            get
            {
                switch (tipo)
                {
                    case ClassManifest.enumTipo.Renrorix:
                        return _pathDestinationLocal;
                    case ClassManifest.enumTipo.Ftdi:
                        return My.MyProject.Computer.FileSystem.CombinePath(_pathDestinationLocal, "FTDI");
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Raises DownLoadFilesListFinishLogSaved only when there are subscribers, passing the two
        /// counts through unchanged.
        /// </summary>
        public void EventFinish(int nfiletodownload, int nfiledownloaded)
        {
            if (DownLoadFilesListFinishLogSaved != null)
                DownLoadFilesListFinishLogSaved(nfiletodownload, nfiledownloaded);
        }

        /// <summary>
        /// Stores the root folder; a null argument is kept as null, which IsInsideDestination then
        /// treats as the current directory.
        /// </summary>
        public ClassUpdate(string PathDestinationLocal)
        {
            _pathDestinationLocal = "";
            try
            {
                _pathDestinationLocal = PathDestinationLocal;
            }
            catch (Exception ex)
            {
            }
        }

        // estrare il nome del server da un indirizzo
        public static string GetServerName(string serverAddress)
        {
            string GetServerName = null;

            try
            {
                string tmp = "";
                int p = -1;
                if (serverAddress.StartsWith("http://"))
                {
                    tmp = serverAddress.Substring("http://".Length);
                }
                else
                {
                    GetServerName = serverAddress;
                    return GetServerName;

                }

                p = tmp.IndexOf('/');
                if (p >= 0)
                {
                    tmp = tmp.Substring(0, p);
                    GetServerName = tmp;
                    return GetServerName;
                }
                else
                {
                    GetServerName = tmp;
                    return GetServerName;
                }


            }
            catch (Exception ex)
            {
                // A null address throws on StartsWith and ends here, so the method shows a message
                // and returns null.
                MessageBox.Show(ex.Message, "GetServerName", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return GetServerName;
        }


        // downlod di ManifestRenrorix e ManifestFtdi
        public bool DownloadManifestRenrorixFtdi(bool showMsgErr)
        {
            try
            {
                bool ok1, ok2;

                ok1 = false;
                ok2 = false;
                // The Ftdi manifest is fetched only when the Renrorix one succeeded, and true
                // needs both; an exception from either gives false.
                ok1 = DownloadManifest(ClassManifest.enumTipo.Renrorix, null, null, null, showMsgErr);
                if (ok1)
                    ok2 = DownloadManifest(ClassManifest.enumTipo.Ftdi, null, null, null, showMsgErr);

                return ok1 && ok2;
            }
            catch (Exception ex)
            {
            }
            return false;
        }

        // download del manifest del tipo indicato
        public bool DownloadManifest(ClassManifest.enumTipo tipo, Label lblDestPath, Label lblDescDownload, SmoothProgressBar pbarDownload, bool showMsgErr)
        {
            try
            {
                string sourcefilename = "";
                switch (tipo)
                {
                    case ClassManifest.enumTipo.Renrorix:
                        // The server folder and file name are joined by plain concatenation, so
                        // the configured folder must end with its own separator.
                        sourcefilename = ClassHTTP.ConnParams.FtpPath_Renrorix + NomeFileManifestRenrorix;
                        break;
                    case ClassManifest.enumTipo.Ftdi:
                        sourcefilename = ClassHTTP.ConnParams.FtpPath_FTDI + NomeFileManifestFtdi;
                        break;
                    default:
                        return false;
                }

                // With a null label, as DownloadManifestRenrorixFtdi passes, this call and the
                // download call below get null controls.
                Safe.Control.Text(nomeFileManifestLocal(tipo), lblDestPath);

                if (statuslog != null)
                    statuslog.print("ClassUpdate.DownloadManifest: " + sourcefilename);

                ClassLog.Addtext("DownloadManifest: " + sourcefilename);

                string destdir;
                // The parent folder of the local manifest is created first so the download has
                // somewhere to write.
                destdir = My.MyProject.Computer.FileSystem.GetParentPath(nomeFileManifestLocal(tipo));
                if (My.MyProject.Computer.FileSystem.DirectoryExists(destdir) == false)
                {
                    My.MyProject.Computer.FileSystem.CreateDirectory(destdir);
                }

                int n = 0;
                // The return value is used as the byte count; the expected size argument is 0 here
                // because manifest sizes are not known in advance.
                n = ClassNet.DownloadFile(sourcefilename, nomeFileManifestLocal(tipo), lblDescDownload, pbarDownload, 0, true, showMsgErr);


                ClassLog.Addtext(" (" + n + " bytes) ok\r\n");
                ClassLog.Addtext("DownloadManifest: file local: " + nomeFileManifestLocal(tipo) + "\r\n");

                if (statuslog != null)
                {
                    statuslog.print("ClassUpdate.DownloadManifest: scaricati " + n.ToString() + " bytes");
                }

                // Zero bytes counts as failure even though the log line above already wrote "ok".
                if (n == 0)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                ClassLog.Addtext(" fail: " + ex.Message + "\r\n");
            }

            return false;
        }

        // download di UpdateRenrorix.exe
        public bool DownloadUploader(Label lblDestPath, Label lblDescDownload, SmoothProgressBar pbarDownload, bool showMsgErr)
        {
            try
            {
                string sourcefilename = "";

                // The uploader has a fixed name in the Renrorix server folder and goes to the
                // destination root given by nomeFileUploaderLocal.
                sourcefilename = ClassHTTP.ConnParams.FtpPath_Renrorix + "UpdateRenrorix.exe";

                Safe.Control.Text("UpdateRenrorix.exe", lblDestPath);

                if (statuslog != null)
                    statuslog.print("ClassUpdate.DownloadUploader: " + sourcefilename);

                ClassLog.Addtext("DownloadUploader: " + sourcefilename);

                string destdir;
                destdir = My.MyProject.Computer.FileSystem.GetParentPath(nomeFileUploaderLocal());
                if (My.MyProject.Computer.FileSystem.DirectoryExists(destdir) == false)
                {
                    My.MyProject.Computer.FileSystem.CreateDirectory(destdir);
                }

                int n;
                // Success here depends only on no exception being thrown; the byte count is only
                // logged and printed.
                n = ClassNet.DownloadFile(sourcefilename, nomeFileUploaderLocal(), lblDescDownload, pbarDownload, 0, true, showMsgErr);


                ClassLog.Addtext(" (" + n + " bytes) ok\r\n");

                ClassLog.Addtext("DownloadUploader: file local: " + nomeFileUploaderLocal() + "\r\n");

                if (statuslog != null)
                {
                    statuslog.print("ClassUpdate.DownloadUploader: scaricati " + n.ToString() + " bytes");
                }

                return true;
            }
            catch (Exception ex)
            {
                ClassLog.Addtext(" fail: " + ex.Message + "\r\n");
                MessageBox.Show(ex.Message, "DownloadUploader", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }


        // va scaricato, completo di sottocartelle, il contenuto del file
        // manifest ManifestRenrorix.ini inviato come parametro
        // il contenuto è a coppie di righe
        // una riga descrive il path/nomefile sul client ed un'altra riga chiama la stessa risorsa sul server
        // serve per differenziare il client dal server o le versioni
        public bool StartDownLoadFilesInManifestList(bool DownloadManifestFile, bool DownLoadUploder, Label lblPerc, Label lblDesc, SmoothProgressBar pbar, Label lblDescDownload, SmoothProgressBar pbarDownload, Label lblFileDownl, bool showMsgErr)
        {
            try
            {
                // Cleared before queuing so a stop request left over from an earlier run does not
                // end this one at once.
                _exitCiclo = false;

                datactrl o = new datactrl();
                o.DownloadManifestFile = DownloadManifestFile;
                o.lblPerc = lblPerc;
                o.lblDesc = lblDesc;
                o.pbar = pbar;
                o.lblDescDownload = lblDescDownload;
                o.pbarDownload = pbarDownload;
                o.lblFileDownl = lblFileDownl;
                o.DownLoadUploder = DownLoadUploder;
                o.showMsgErr = showMsgErr;

                // The work runs on a thread-pool thread and this call returns at once. The outcome
                // is reported through DownLoadFilesListFinish, not through the return value.
                ThreadPool.QueueUserWorkItem(new WaitCallback(this._downLoadFilesInManifestList), o);


            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "DownLoadFilesInManifestList", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        // va scaricato, completo di sottocartelle, il contenuto del file
        // manifest ManifestRenrorix.ini inviato come parametro
        // il contenuto è a coppie di righe
        // una riga descrive il path/nomefile sul client ed un'altra riga chiama la stessa risorsa sul server
        // serve per differenziare il client dal server o le versioni
        public void _downLoadFilesInManifestList(object o)
        {
            try
            {
                datactrl pCtrl;
                pCtrl = (datactrl)o;

                // Order matters: the manifests are refreshed first because
                // ScaricalistaFilesManifest builds its list from the local manifest files.
                if (pCtrl.DownloadManifestFile && !_exitCiclo)
                {
                    DownloadManifestRenrorixFtdi(pCtrl.showMsgErr);
                }

                if (pCtrl.DownLoadUploder && !_exitCiclo)
                {
                    // The uploader download reports into lblDesc and has no destination label.
                    DownloadUploader(null, pCtrl.lblDesc, pCtrl.pbarDownload, pCtrl.showMsgErr);
                }

                // Runs even when the steps above are skipped or fail, reading whatever manifest
                // files are already on disk.
                ScaricalistaFilesManifest(pCtrl);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "_downLoadFilesInManifestList", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void ScaricalistaFilesManifest(datactrl pCtrl)
        {
            try
            {
                // Both manifests add to this one list, Renrorix entries first and Ftdi entries
                // after them, so the downloads follow that order.
                List<ClassManifest.classDataManifest> listDataManifest = new List<ClassManifest.classDataManifest>();

                Safe.Control.Text("Loading local manifest ..", pCtrl.lblPerc);

                // If a stop was already requested the list stays empty, and _downLoadFilesList
                // still runs, ending with 0 of 0 files and raising the finish event.
                if (!_exitCiclo)
                {
                    ClassLog.Addtext("Creating file list from: \"" + nomeFileManifestLocal(ClassManifest.enumTipo.Renrorix) + "\"\r\n");
                    // Each manifest is loaded against its own base folder from the indexer, so
                    // Ftdi entries are rooted under the FTDI subfolder.
                    ClassManifest.LoadManifestRenrorix(this[ClassManifest.enumTipo.Renrorix], nomeFileManifestLocal(ClassManifest.enumTipo.Renrorix), ref listDataManifest);
                    ClassLog.Addtext("Creating file list from: \"" + nomeFileManifestLocal(ClassManifest.enumTipo.Ftdi) + "\"\r\n");
                    ClassManifest.LoadManifestFtdi(this[ClassManifest.enumTipo.Ftdi], nomeFileManifestLocal(ClassManifest.enumTipo.Ftdi), true, ref listDataManifest);
                }

                ClassLog.Addtext("n° files in file manifest: " + listDataManifest.Count + "\r\n");
                // The last argument true makes _downLoadFilesList raise DownLoadFilesListFinish
                // when it ends.
                _downLoadFilesList(listDataManifest, pCtrl.lblPerc, pCtrl.lblDesc, pCtrl.pbar, pCtrl.lblDescDownload, pCtrl.pbarDownload, pCtrl.lblFileDownl, true, pCtrl.showMsgErr);
                ClassLog.Addtext("Finish download: " + listDataManifest.Count + " files\r\n");

            }
            catch (Exception ex)
            {
            }

        }


        // crea i direcytory necessari in base all'elenco passato
        private void CreaDir(List<ClassManifest.classDataManifest> listDataManifest)
        {
            try
            {
                // Collects each distinct target folder once, so a folder shared by many files is
                // checked and created only one time.
                List<string> listDir = new List<string>();

                // rileva tutti e soli i path che devono essere nel path destinazione diversi
                for (int i = 0; i <= listDataManifest.Count - 1; i++)
                {
                    // Folders outside the destination root are never created; their files are also
                    // skipped later in _downLoadFilesList.
                    if (!IsInsideDestination(listDataManifest[i].pathDest))
                        continue;

                    // The IndexOf test is an exact, case-sensitive string match, so two spellings
                    // of the same folder are both kept.
                    if (listDir.Count == 0 || listDir.IndexOf(listDataManifest[i].pathDest) < 0)
                    {
                        listDir.Add(listDataManifest[i].pathDest);
                    }
                }

                // crea i directory mancanti
                for (int i = 0; i <= listDir.Count - 1; i++)
                {
                    if (My.MyProject.Computer.FileSystem.DirectoryExists(listDir[i]) == false)
                    {
                        try
                        {
                            My.MyProject.Computer.FileSystem.CreateDirectory(listDir[i]);
                        }
                        catch (Exception ex)
                        {
                            // The first folder that cannot be created shows a message and stops
                            // the loop, leaving the rest of the folders uncreated.
                            MessageBox.Show(ex.Message, "Create Directory", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

        }

        // va scaricato l'applicativo completo di sottocartelle
        // il contenuto è a coppie di righe
        // una riga descrive il path/nomefile sul client ed un'altra riga chiama la stessa risorsa sul server
        // serve per differenziare il client dal server o le versioni
        public bool _downLoadFilesList(List<ClassManifest.classDataManifest> listDataManifest, Label lblPerc, Label lblDesc, SmoothProgressBar pbar, Label lblDescDownload, SmoothProgressBar pbarDownload, Label lblFileDownl, bool generaEventoFinish, bool showMsgErr)
        {
            // Declared outside the try so the catch can name the file that failed and the finally
            // can pass the counts to the finish event.
            int i = 0;
            int cnt = 0;
            int n = 0;
            string nomeFileSource = "";
            string size = "";

            try
            {

                string fileservername = "";
                string destfilename = "";
                double perc = 0d;

                n = listDataManifest.Count;

                // The overall bar works in percent from 0 to 100, whatever the file count.
                Safe.Control.Run(pbar, () => { pbar.Maximum = 100; pbar.Minimum = 0; });

                Safe.Control.Text(Strings.Format(0, "0.0") + " %", lblPerc);
                Safe.Control.Visible(true, pbarDownload);

                // All target folders are created before the first download, since each download
                // writes straight into its folder.
                CreaDir(listDataManifest);

                for (i = 0; i <= n - 1; i++)
                {

                    nomeFileSource = listDataManifest[i].nomefileSource;
                    size = listDataManifest[i].size;

                    // The server source is plain concatenation of path and name, while the local
                    // target is built with CombinePath.
                    fileservername = listDataManifest[i].pathSource + listDataManifest[i].nomefileSource;
                    destfilename = My.MyProject.Computer.FileSystem.CombinePath(listDataManifest[i].pathDest, listDataManifest[i].nomefileSource);

                    // The combined target path is checked again, which also catches a file name
                    // that climbs out of an accepted folder; such entries are logged and skipped
                    // without counting.
                    if (!IsInsideDestination(destfilename))
                    {
                        ClassLog.Addtext("Skipped: " + nomeFileSource + " (destination outside " + _pathDestinationLocal + ")\r\n");
                        continue;
                    }

                    Safe.Control.Text("Downloading: [" + (i + 1).ToString() + "/" + n.ToString() + "] (" + size + "): " + nomeFileSource + "...", lblDesc);
                    Safe.Control.Text(Path.GetFileNameWithoutExtension(nomeFileSource), lblFileDownl);

                    ClassLog.Addtext("Downloading: " + nomeFileSource + " .. ");

                    if (statuslog != null)
                        statuslog.print("ClassUpdate._downLoadFilesList: Downloading[" + (i + 1).ToString() + "/" + n.ToString() + "] (" + size + "): " + nomeFileSource + "...");


                    // The size from the manifest entry goes to the download as the expected byte
                    // count, while the text size above is only for display.
                    int n2 = listDataManifest[i].sizeByte;
                    int bytesScaricati = ClassNet.DownloadFile(fileservername, destfilename, lblDescDownload, pbarDownload, n2, true, showMsgErr);

                    if (statuslog != null)
                    {
                        statuslog.print("ClassUpdate._downLoadFilesList: Scaricati " + bytesScaricati.ToString() + " bytes");
                    }

                    ClassLog.Addtext("ok   " + FormatBytes(bytesScaricati) + "\r\n");

                    // cnt counts only files that got here, so skipped entries make the final
                    // "Downloaded cnt of n" smaller than n.
                    cnt += 1;
                    if (n != 0)
                    {
                        // The percent uses the zero-based index after the file is done: with n =
                        // 4, the first file shows 0.0 % and the last 75.0 %, and the full 100 is
                        // set after the loop.
                        perc = (double)(100 * i) / n;
                    }

                    Safe.Control.Text(Strings.Format(perc, "0.0") + " %", lblPerc);
                    Safe.Control.Run(pbar, () => pbar.Value = (int)Math.Round(perc));

                    // The stop flag is read only after a file has finished, so a stop request
                    // never cuts a download short.
                    if (_exitCiclo)
                        break;

                }

                // Set to 100 % even when the loop ended through a stop request.
                Safe.Control.Text(Strings.Format(100, "0.0") + " %", lblPerc);
                Safe.Control.Run(pbar, () => pbar.Value = 100);
                Safe.Control.Text("Downloaded " + cnt + " of " + n + " files.", lblDesc);

                if (statuslog != null)
                    statuslog.print("ClassUpdate._downLoadFilesList: Downloaded " + cnt + " of " + n + " files.");


            }
            catch (Exception ex)
            {
                // Any exception ends the whole list rather than only the current file; the message
                // names the file that was in progress.
                Safe.Control.Text("Error downloading " + nomeFileSource + " " + ex.Message, lblDesc);

                ClassLog.Addtext("\r\nError downloading " + nomeFileSource + " " + ex.Message + "\r\n");
                MessageBox.Show(ex.Message, "_downLoadFilesList", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // evento dfi STOP
                // evento di REFRESH lista

                Safe.Control.Visible(false, pbarDownload);

                // This runs on success, on a stop and after an error, so subscribers always get
                // the total n and the count cnt reached so far.
                if (generaEventoFinish)
                {
                    if (DownLoadFilesListFinish != null)
                        DownLoadFilesListFinish(n, cnt);

                }


            }

            return false;
        }

        // verifica che il path indicato sia all'interno della cartella di destinazione
        private bool IsInsideDestination(string path)
        {
            try
            {
                // Both sides are made absolute and stripped of trailing separators, so "C:\App\"
                // and "C:\App" compare equal; an empty root means the current directory.
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(_pathDestinationLocal) ? "." : _pathDestinationLocal)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string fullPath = Path.GetFullPath(path)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                // The separator after the root stops prefix matches between siblings: with root
                // "C:\App", "C:\App\bin" passes but "C:\AppOld\x" fails. The test ignores case.
                return fullPath.Equals(basePath, StringComparison.OrdinalIgnoreCase)
                    || fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                // A path GetFullPath cannot resolve counts as outside, so the entry is skipped.
                return false;
            }
        }

        public string FormatBytes(int bytesScaricati)
        {
            string FormatBytes = null;

            try
            {
                string tmp = default;
                tmp = "";
                // Examples: 1023 gives "1023 bytes" and 3072 gives "3 Kb"; kilobytes are rounded
                // to whole numbers by the "0" format.
                if (bytesScaricati < 1024)
                {

                    tmp = Strings.Format(bytesScaricati, "0") + " bytes";

                }
                else
                {
                    tmp = Strings.Format(bytesScaricati / 1024.0, "0") + " Kb";
                }

                FormatBytes = tmp;

            }
            catch (Exception ex)
            {
            }

            return FormatBytes;
        }

        /// <summary>
        /// Reads the current ACL of the file, adds one allow or deny rule for the account and
        /// writes the ACL back; any failure is swallowed, so the file keeps its old rights.
        /// </summary>
        private void AddFileSecurity(string fileName, string account,
           FileSystemRights rights, AccessControlType controlType)
        {
            try
            {
                //
                // Get a FileSecurity object that represents the 
                // current security settings.
                //
                FileSecurity fSecurity = File.GetAccessControl(fileName);

                //
                // Add the FileSystemAccessRule to the security settings. 
                //
                fSecurity.AddAccessRule(new FileSystemAccessRule(account,
                         rights, controlType));

                //
                // Set the new access settings.
                //
                File.SetAccessControl(fileName, fSecurity);
            }
            catch (Exception ex)
            {
            }
        }

        // verifica che, per la prima riga COMPLETA diversa
        // ci sia una riga prima o dopo da aggiornare con UpdateRenrorix.exe
        private bool IsDaAggiornare(ClassManifest.enumTipo tipo)
        {
            string versione = "";
            string msgerr = "";
            string fileversione = "";
            string filedesc = "";

            List<string> listFileLocal = new List<string>();
            List<string> listFileVersioneLocal = new List<string>();

            bool diverso = false;

            // carica il manifest locale
            try
            {
                // FileShare.ReadWrite lets the manifest be read while another handle still has it
                // open for writing.
                using (FileStream f = new FileStream(nomeFileManifestLocal(tipo), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(f))
                    {
                        while (!sr.EndOfStream)
                        {
                            // Entries take three lines: a file name, its expected version and a
                            // third line that is read and dropped.
                            fileversione = sr.ReadLine().Trim();
                            filedesc = sr.ReadLine().Trim();
                            sr.ReadLine().Trim();

                            // Entries whose name starts with '-' or a digit are ignored, so such
                            // names never take part in the version check.
                            if (fileversione != null && fileversione != ""
                                && fileversione[0] != '-' && !char.IsDigit(fileversione[0])
                                && fileversione[0].ToString() != "-"
                                )
                            {
                                listFileLocal.Add(fileversione);
                                listFileVersioneLocal.Add(filedesc);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error reading file manifest: \r\n" + ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            try
            {
                string nomefile = "";

                for (int i = 0; i <= listFileLocal.Count - 1; i++)
                {
                    // Each file is looked up in the folder of the running application, not in the
                    // destination root.
                    nomefile = My.MyProject.Application.Info.DirectoryPath + "\\" + listFileLocal[i];
                    if (GetVersion(nomefile, ref versione, ref msgerr))
                    {
                        if (versione != listFileVersioneLocal[i])
                        {
                            diverso = true;
                            break;
                        }
                    }
                }

                return diverso;

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error getting file version: \r\n" + ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }


        }



        // versione del file di nome passato come parametro
        // da chiamare con il path completo
        public bool GetVersion(string fileName, ref string versione, ref string errMsg)
        {
            Assembly assmb = null;
            versione = "";
            errMsg = "";

            try
            {
                try
                {
                    // LoadFrom loads the file into the current process; a file that is missing or
                    // is not a managed assembly throws, which ends here with the message in
                    // errMsg.
                    assmb = Assembly.LoadFrom(fileName);
                }
                catch (Exception ex)
                {
                    errMsg = ex.Message;
                    return false;
                }

                if (assmb != null)
                    versione = assmb.GetName().Version.ToString();
                else
                {
                    errMsg = "Invalid assembly";
                    return false;
                }


                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("GetVersion: \r\n" + ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }


        // apre la finestra, controlla che manifestlocale differisca da quello
        // sul server
        // quindi scarica la lista dei file
        // se tutto è andato a buon fine esegue l'uploader UpdateRenrorix.exe con le stringhe di sostituzione in parametro
        public bool StartDownload(ClassLogStatusLabel statuslog)
        {
            try
            {
                // Kept so the download methods can print progress to this status label from then
                // on.
                this.statuslog = statuslog;
                DialogUpdate dlg = new DialogUpdate(this);
                // The dialog is modal, so this call returns only after the dialog closes; the
                // dialog gets this instance to drive the downloads.
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("StartUpdate: \r\n" + ex.Message, "", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }
    }
}
