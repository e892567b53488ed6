/*
 * Connects a WinForms panel to the M5FlashLib library to program firmware over a serial port and
 * show progress. Init rebuilds the COM handle and library for a port and file path and sets the
 * panel up for Auto or Manual mode. StartFlash registers sGraphManage as the library's progress
 * callback, locks the panel and starts programming. sGraphManage reads the library's progress
 * fields and turns them into the progress bar, label and log entries; btnFinish unlocks the panel
 * when a run ends in success or error. The log and label helpers pass their work to the UI thread
 * when called from another thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;

using M5FlashLib;
using static M5FlashLib.Board;
using static M5FlashLib.FSMFlash;


namespace LibM5FlashUsr
{
    public partial class M5Flash
    {
        /// <summary>
        /// The library instance that holds the port, file path and progress state. Init replaces
        /// it, so all progress reads go to whichever instance Init built last.
        /// </summary>
        private M5FlashLib.M5FlashLib vfM5Flash;
        private COMHandle COMHandle;

        /// <summary>
        /// Error report text built in the catch blocks of Init and sReset just before it is shown
        /// in a message box.
        /// </summary>
        private string vfStrErrorString = "";
        /// <summary>
        /// The last progress text written to the log. sGraphManage compares against it so the same
        /// text is logged once, not on every callback.
        /// </summary>
        private string vfBootProgressHandle = "";
        /// <summary>
        /// Start folder for the browse dialog. Init overwrites it from the Path_Firmware setting.
        /// </summary>
        public string vfCurrentDirectory = "c:\\";

        // LOG Section.
        private const bool vfBootLogVerbose = true;
        /// <summary>
        /// Colour Init applies to the group boxes, labels and progress bar.
        /// </summary>
        private Color vfColorWritter;


        /// <summary>
        /// Sets how Init prepares the file controls.
        /// </summary>
        public enum enumTypeFlash : int
        {
            /// <summary>
            /// The path passed to Init is shown read-only, and the browse and download pictures are
            /// hidden.
            /// </summary>
            Auto = 0,
            /// <summary>
            /// The path box is cleared and editable, and the browse and download pictures are
            /// shown.
            /// </summary>
            Manual = 1
        }

        private enumTypeFlash TypeFlash = enumTypeFlash.Manual;

        /// <summary>
        /// Raised from btnRestartCom_Click after the optional device reset, so the host can reopen
        /// its connection.
        /// </summary>
        public delegate void RestartCommEventHandler();
        public event RestartCommEventHandler RestartComm;

        /// <summary>
        /// The instances created here only exist until Init builds new ones, so call Init before
        /// StartFlash or the browse button.
        /// </summary>
        public M5Flash()
        {
            Load += M5Boot_Main;
            COMHandle = new COMHandle(PrintStatus);
            vfM5Flash = new M5FlashLib.M5FlashLib(PrintStatus, COMHandle);
            InitializeComponent();
        }

        /// <summary>
        /// Used as the status sink for COMHandle and the library; its empty body drops those
        /// messages.
        /// </summary>
        private void PrintStatus(string s)
        {
        }

        private EnumProgramCaller _ProgramCaller = EnumProgramCaller.RENRORIX;
        /// <summary>
        /// The setter also writes the caller name to lblProgCaller.
        /// </summary>
        public EnumProgramCaller ProgramCaller
        {
            get
            {
                return _ProgramCaller;
            }
            set
            {
                Safe.Control.Text(value.ToString(), lblProgCaller);
                _ProgramCaller = value;
            }
        }

        /// <summary>
        /// Load handler wired in the constructor. It clears lblProgCaller, so a caller name set
        /// before Load is not shown until the next set.
        /// </summary>
        private void M5Boot_Main(object sender, EventArgs e)
        {
            this.TableLayoutPanel1.Dock = DockStyle.Fill;
            // Shows the assembly version in the bottom corner of the upload group.
            this.lblVer.Text = My.MyProject.Application.Info.Version.ToString();
            Safe.Control.Text("", lblProgCaller);
        }

        public void PrintLog(string text)
        {
            this.LogText(text);
        }

        /// <summary>
        /// Resets the log, label and progress bar before each new run. Any exception is shown in a
        /// message box and is not rethrown.
        /// </summary>
        public void Init(string ComPortName, string pathM5F, enumTypeFlash typeFlash)
        {
            try
            {
                COMHandle = new COMHandle(PrintStatus);
                vfM5Flash = new M5FlashLib.M5FlashLib(PrintStatus, COMHandle);
                // Must run on the new instance before the path and port fields are set below.
                vfM5Flash.sM5FlashInit();
                this.TypeFlash = typeFlash;
                Safe.Control.Text("", TxtLog);
                Safe.Control.Text("", UploadLabel);
                ProgressBar1.Value = 0;

                // In Manual mode the library keeps this path even though the text box is cleared,
                // so the browse dialog offers it as the previous file.
                vfM5Flash.vfPathNameFileName = pathM5F;
                vfM5Flash.vfComPort = ComPortName;
                Safe.Control.Text(ComPortName, txtComPortName);

                switch (this.TypeFlash)
                {
                    case enumTypeFlash.Auto:
                        Safe.Control.Text(pathM5F, TxtFileDirectory);
                        Safe.Control.Enabled(false, TxtFileDirectory);
                        Safe.Control.Visible(false, PB_Browse);
                        Safe.Control.Visible(false, PB_Download);
                        break;
                    case enumTypeFlash.Manual:
                        Safe.Control.Text("", TxtFileDirectory);
                        Safe.Control.Enabled(true, TxtFileDirectory);
                        Safe.Control.Visible(true, PB_Browse);
                        Safe.Control.Visible(true, PB_Download);
                        break;
                }

                vfCurrentDirectory = My.MySettingsProperty.Settings.Path_Firmware;
                TxtLog.BackColor = Color.White;
                vfColorWritter = Color.RoyalBlue;
                GB_Configuration.ForeColor = vfColorWritter;
                GB_Upload.ForeColor = vfColorWritter;
                Label2.ForeColor = vfColorWritter;
                Label3.ForeColor = vfColorWritter;
                ProgressBar1.ProgressBarColor = vfColorWritter;
                TxtLog.BackColor = Color.White;

                LogTextColor("M5 Flash", Color.Blue);
                LogTextColor(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), Color.Blue);
            }
            catch (Exception ex)
            {
                // Collects the control name, source, stack trace and message into a single report.
                vfStrErrorString = "Form name: " + this.Name + "\r\n\r\n" +
                                   "Error source: " + ex.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
            }
        }

        /// <summary>
        /// Lets the user pick a firmware file and stores the trimmed path in the library.
        /// </summary>
        private void PB_Browse_Click(object sender, EventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            string tmpStr = "";

            open.InitialDirectory = vfCurrentDirectory;
            // FilterIndex is 1-based, so 2 preselects the *.m5f filter.
            open.Filter = "All Files (*.*)|*.*|Firmware Files (*.m5f)|*.m5f|Firmware Files (*.m5t)|*.m5t";
            open.FilterIndex = 2;
            open.RestoreDirectory = true;
            // Keeps the current path so a cancelled dialog can put it back.
            if (!string.IsNullOrEmpty(vfM5Flash.vfPathNameFileName))
            {
                tmpStr = vfM5Flash.vfPathNameFileName;
            }

            // Only reports an error when OK was pressed, FileSystem.Dir finds no such file, and no
            // previous path exists.
            if (open.ShowDialog() == DialogResult.OK
                    && string.IsNullOrEmpty(FileSystem.Dir(open.FileName)) && tmpStr == "")
            {
                LogText("");
                LogTextColor("ERROR ------------------------------------------------", Color.Red);
                LogTextColor("File Not Found - Error", Color.Red);
                LogTextColor("ERROR END --------------------------------------------", Color.Red);
                LogText("");
                return;
            }

            // A cancelled dialog leaves FileName empty, so the previous path is restored.
            if (string.IsNullOrEmpty(open.FileName))
            {
                TxtFileDirectory.Text = tmpStr;
            }
            else
            {
                TxtFileDirectory.Text = open.FileName;
            }
            vfM5Flash.vfPathNameFileName = TxtFileDirectory.Text.Trim();
        }

        private void PB_Download_Click(object sender, EventArgs e)
        {
            StartFlash(_ProgramCaller);
        }

        /// <summary>
        /// True from StartFlash until btnFinish runs or the path check below refuses to start.
        /// Progress statuses 0 and 3 leave it set.
        /// </summary>
        private bool _IsFlashing = false;
        public bool IsFlashing
        {
            get
            {
                return _IsFlashing;
            }
        }

        /// <summary>
        /// Refuses to start when the library path is blank. Otherwise it locks the panel so the
        /// file and restart cannot change mid-run.
        /// </summary>
        public void StartFlash(EnumProgramCaller ProgramCaller)
        {
            this.ProgramCaller = ProgramCaller;
            _IsFlashing = true;
            if (vfM5Flash.vfPathNameFileName.Trim() == "")
            {
                MessageBox.Show("Select a file, before.", "Attention!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                _IsFlashing = false;
                return;
            }
            Safe.Control.Enabled(false, TxtFileDirectory);
            Safe.Control.Visible(false, PB_Browse);
            Safe.Control.Visible(false, PB_Download);
            Safe.Control.Enabled(false, btnRestartCom);
            Safe.Control.Visible(true, lblAdvise);
            LogText("");
            LogText("Start...");
            LogText("");
            // Registered before M5FlashExe so every progress update from the run reaches
            // sGraphManage.
            vfM5Flash.vfGraphManageLib = new M5FlashLib.M5FlashLib.sGraphManageLib(sGraphManage);
            // Runs in program-only mode for the RX21A micro type, reporting the given caller.
            vfM5Flash.M5FlashExe(eFlashModes.cfPROGRAMONLY, EnumMicroType.RX21A, ProgramCaller);
            // A run refused before it starts (port, path or file check) sets the error status
            // without the progress callback; show it and unlock the panel the same way.
            if (vfM5Flash.vfProgressSts == (uint)M5FlashLib.M5FlashLib.eStatus.cfERR)
            {
                sGraphManage();
            }
        }

        /// <summary>
        /// Progress callback that may run off the UI thread, which is why the label and log helpers
        /// marshal. The progress bar takes the library's value first, so the percent shown in the
        /// label matches the bar.
        /// </summary>
        private void sGraphManage()
        {
            bool IsrThreadOn = true;
            Safe.Control.Run(ProgressBar1, () => ProgressBar1.Value = vfM5Flash.vfProgressBarValue);

            // Status 1 ends in success and status 2 in error, and both unlock the panel. Statuses
            // 0 and 3 change nothing. Any other value just shows the percent.
            switch (vfM5Flash.vfProgressSts)
            {
                // For example, with the bar at 100 the label reads "Upload: 100% - SUCCESS",
                // followed by the start time, end time, duration and file size from the library.
                case 1:
                    UploadLabelTextGreen("Upload: " + ProgressBar1.Value + "% - SUCCESS");
                    LogText("");
                    LogTextColor("Firmware Programming SUCCESS!!!", Color.Green);

                    LogText("");
                    LogText("Start programming:    " + vfM5Flash.vfInfoProgr.StartTime);
                    LogText("End programming:      " + vfM5Flash.vfInfoProgr.EndTime);
                    LogText("Programming duration: " + vfM5Flash.vfInfoProgr.Duration + "ms");
                    LogText("Firmware size:        " + vfM5Flash.vfInfoFile.Length + "bytes");
                    LogText("");

                    btnFinish();
                    break;
                case 3:
                case 0:
                    break;
                // Logs the library's error description between red marker lines.
                case 2:
                    UploadLabelTextRed("Upload: " + ProgressBar1.Value + "% - ERROR");
                    LogText("");
                    LogTextColor("ERROR ------------------------------------------------", Color.Red);
                    LogTextColor(vfM5Flash.vfErrorDesc, Color.Red);
                    LogTextColor("ERROR END --------------------------------------------", Color.Red);
                    LogText("");
                    btnFinish();
                    break;
                default:
                    UploadLabelTextGreen("Upload: " + ProgressBar1.Value + "%");
                    break;
            }

            // Log check.
            if ((vfBootProgressHandle ?? "") != (vfM5Flash.vfFlashProgressText ?? "") && (IsrThreadOn | vfM5Flash.vfFlashProgressVerb))
            {
                // IsrThreadOn is always true, so the verbose flag does not matter and only a
                // change of text is tested. A null text counts as empty, so going from null to ""
                // logs nothing.
                LogText(vfM5Flash.vfFlashProgressText);
                vfBootProgressHandle = vfM5Flash.vfFlashProgressText;
            }
        }

        /// <summary>
        /// Undoes the lock from StartFlash and clears IsFlashing.
        /// </summary>
        private void btnFinish()
        {
            Safe.Control.Enabled(true, TxtFileDirectory);
            Safe.Control.Visible(true, PB_Browse);
            Safe.Control.Visible(true, PB_Download);
            Safe.Control.Enabled(true, btnRestartCom);
            Safe.Control.Visible(false, lblAdvise);
            _IsFlashing = false;
        }

        /// <summary>
        /// Calls the library's end routine.
        /// </summary>
        public void sKillThread()
        {
            vfM5Flash.sM5FlashEnd();
        }

        public delegate void LogTextCallback(string text);
        /// <summary>
        /// If called off the UI thread, it re-invokes itself synchronously through Invoke.
        /// </summary>
        private void LogText(string text)
        {
            if (this.TxtLog.InvokeRequired)
            {
                LogTextCallback d = new LogTextCallback(LogText);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                // The colour is reset to black before appending, so the new line does not take the
                // colour of a previous red or green line.
                this.TxtLog.SelectionColor = Color.Black;
                this.TxtLog.AppendText(text + "\r\n");
                // Moves the caret to the end and scrolls, so the newest line stays in view.
                this.TxtLog.Select(this.TxtLog.TextLength, 0);
                this.TxtLog.ScrollToCaret();
            }
        }

        public delegate void LogTextColorCallback(string text, Color color);
        private void LogTextColor(string text, Color color)
        {
            if (this.TxtLog.InvokeRequired)
            {
                LogTextColorCallback d = new LogTextColorCallback(LogTextColor);
                this.Invoke(d, new object[] { text, color });
            }
            else
            {
                this.TxtLog.SelectionColor = color;
                this.TxtLog.AppendText(text + "\r\n");
                this.TxtLog.Select(this.TxtLog.TextLength, 0);
                this.TxtLog.ScrollToCaret();
            }
        }

        public delegate void ButtDownEnCallback(bool State);
        private void ButtDownEn(bool State)
        {
            if (this.PB_Download.InvokeRequired)
            {
                ButtDownEnCallback d = new ButtDownEnCallback(ButtDownEn);
                this.Invoke(d, new object[] { State });
            }
            else
            {
                this.PB_Download.Enabled = State;
            }
        }

        public delegate void UploadLabelTextRedCallback(string text);
        /// <summary>
        /// Sets the red colour and the text together on the UI thread, so the label never shows one
        /// without the other.
        /// </summary>
        private void UploadLabelTextRed(string text)
        {
            if (this.UploadLabel.InvokeRequired)
            {
                UploadLabelTextRedCallback d = new UploadLabelTextRedCallback(UploadLabelTextRed);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                this.UploadLabel.ForeColor = Color.Red;
                this.UploadLabel.Text = text;
            }
        }

        public delegate void UploadLabelTextGreenCallback(string text);
        private void UploadLabelTextGreen(string text)
        {
            if (this.UploadLabel.InvokeRequired)
            {
                UploadLabelTextGreenCallback d = new UploadLabelTextGreenCallback(UploadLabelTextGreen);
                this.Invoke(d, new object[] { text });
            }
            else
            {
                this.UploadLabel.ForeColor = Color.Green;
                this.UploadLabel.Text = text;
            }
        }

        /// <summary>
        /// Runs the library in reset-only mode. Errors are shown in a message box and are not
        /// rethrown.
        /// </summary>
        private void sReset(EnumProgramCaller PrgCaller)
        {
            try
            {
                vfM5Flash.M5FlashExe(eFlashModes.cfRESETONLY, EnumMicroType.RX21A, PrgCaller);
            }
            catch (Exception ex)
            {
                vfStrErrorString = "Form name: " + this.Name + "\r\n\r\n" +
                                   "Error source: " + ex.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + ex.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
            }
        }

        private void btnRestartCom_Click(object sender, EventArgs e)
        {
            try
            {
                // Resets the device only when the last programming result was not successful. Any
                // exception here is swallowed, so RestartComm still fires.
                if (!vfM5Flash.vfInfoProgr.Result) sReset(_ProgramCaller);
            }
            catch (Exception)
            {
            }
            // Copies the event to a local first, so an unsubscribe between the null check and the
            // call cannot leave it null.
            RestartCommEventHandler handler = RestartComm;
            if (handler != null)
            {
                handler();
            }
        }
    }
}
