/*
 * Provides four helpers: a TCP connect with a time limit, a stopwatch timer, a builder for
 * diagnostic command strings, and a job description for copying files. TimeOutSocket starts an
 * asynchronous connect and blocks on a ManualResetEvent that its callback signals, so the caller
 * gets the socket back, an exception, or a timeout. ClassJobFile holds the source type and the day
 * and file choices of a job. From these it derives three things: the dated folder path of a file,
 * the text command that requests the file, and the local file path where the copy is saved. All
 * three depend on TipoSource, TipoDays and TipoToday being set first.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using LibPaths;

namespace LibM5 {

    /// <summary>
    /// Bounds a connect attempt by waiting on an event that the connect callback sets, instead of
    /// relying on the socket's own connect timeout.
    /// </summary>
    public class TimeOutSocket
    {
        /// <summary>
        /// Written on the callback thread and read by SocketConnect only after WaitOne returns; the
        /// event's Set and WaitOne order the write before the read.
        /// </summary>
        private bool IsConnectionSuccessful;
        /// <summary>
        /// Holds the exception that EndConnect threw in the last attempt; SocketConnect clears it
        /// at the start of every call.
        /// </summary>
        private Exception socketexception;
        /// <summary>
        /// Created unsignalled; the callback always sets it in its finally block, so a waiter wakes
        /// on both success and failure.
        /// </summary>
        private ManualResetEvent TimeoutObject;
        public TimeOutSocket()
        {
            IsConnectionSuccessful = false;
            TimeoutObject = new ManualResetEvent(false);
        }

        /// <summary>
        /// Returns the same socket that was passed in once the connection succeeds. If the callback
        /// caught a failure, it throws a new SocketException; if there is no signal within
        /// timeoutMSec, it throws a TimeoutException. For example, timeoutMSec 3000 gives the
        /// message "Timeout connection Exception: 3000 ms".
        /// </summary>
        public Socket SocketConnect(ref Socket socketTcp, IPEndPoint remoteEndPoint, int timeoutMSec)
        {
            Socket result;
            if (this.TimeoutObject != null)
            {
                // Reset is needed when an instance is reused; otherwise the signal left by the
                // previous attempt would make WaitOne return at once.
                this.TimeoutObject.Reset();
            }
            this.socketexception = null;
            // The socket is passed as AsyncState so the callback can call EndConnect on the same
            // object.
            socketTcp.BeginConnect(remoteEndPoint, new AsyncCallback(this.CallBackMethodSocket), socketTcp);
            // Blocks the calling thread for at most timeoutMSec; the result is true only if the
            // callback ran and set the event.
            bool flag = this.TimeoutObject.WaitOne(timeoutMSec, false);
            if (flag)
            {
                if (this.IsConnectionSuccessful)
                {
                    result = socketTcp;
                    return result;
                }
                // The exception caught in the callback stays in socketexception; the exception
                // thrown here is a new one.
                throw new SocketException();
            }
            else
            {
                throw new TimeoutException("Timeout connection Exception: " + timeoutMSec.ToString() + " ms");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the connect completes, whether it succeeded or failed.
        /// </summary>
        private void CallBackMethodSocket(IAsyncResult asyncresult)
        {
            try
            {
                // Cleared first so that a failure in EndConnect cannot leave a true value from an
                // earlier attempt.
                this.IsConnectionSuccessful = false;
                Socket socket = asyncresult.AsyncState as Socket;
                if (socket != null)
                {
                    // EndConnect throws if the connect failed, so the next line runs only on
                    // success.
                    socket.EndConnect(asyncresult);
                    this.IsConnectionSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                Exception ex2 = ex;
                this.IsConnectionSuccessful = false;
                this.socketexception = ex2;
            }
            finally
            {
                // Placed in finally so the waiting thread is released on every outcome, including
                // a null AsyncState.
                this.TimeoutObject.Set();
            }
        }
    }

    /// <summary>
    /// Times intervals with a Stopwatch; each Stop reads the elapsed time and restarts timing, so
    /// repeated Stop calls measure consecutive intervals.
    /// </summary>
    public class ClassDebug
    {

        /// <summary>
        /// Created in the constructor; Start and Stop swallow any exception.
        /// </summary>
        Stopwatch _sw;
        public void Start()
        {
            try
            {
                _sw.Reset();
                _sw.Start();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Formats the elapsed time as whole milliseconds; for example, 12.6 ms with format "0"
        /// becomes "13".
        /// </summary>
        public void Stop(string desc)
        {
            try
            {
                _sw.Stop();

                classdatadebug objdbg = new classdatadebug();
                objdbg.desc = desc;
                objdbg.dtms = Strings.Format(_sw.Elapsed.TotalMilliseconds, "0");

                // Resetting here makes the next Stop measure from this point, not from the first
                // Start.
                Start();

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Serialises concurrent _saveTh calls so that appended lines are not interleaved in the
        /// file.
        /// </summary>
        object lockObj = new object();
        /// <summary>
        /// Takes a classdatadebug boxed as object and appends one line to TimeClose.txt in the
        /// folder returned by ClassPATH.CreaDirAppdataRenrorix.
        /// </summary>
        private void _saveTh(object o)
        {
            try
            {
                lock (lockObj)
                {

                    classdatadebug obj = (classdatadebug)o;
                    string path = My.MyProject.Computer.FileSystem.CombinePath(ClassPATH.CreaDirAppdataRenrorix(), "TimeClose.txt");
                    if (My.MyProject.Computer.FileSystem.FileExists(path))
                    {
                        // delete file if old
                        FileInfo fi = new FileInfo(path);
                        // Compares the creation day, month and year with today's; a file created
                        // on an earlier day is deleted, so the log keeps only the current day's
                        // lines.
                        if (fi.CreationTime.Day != DateAndTime.Now.Day || fi.CreationTime.Month != DateAndTime.Now.Month || fi.CreationTime.Year != DateAndTime.Now.Year)
                        {
                            try
                            {
                                My.MyProject.Computer.FileSystem.DeleteFile(path);
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }

                    // Each line reads "dd-MM-yyyy HH:mm:ss", a tab, for example "13 ms.", a tab,
                    // the description, then CRLF.
                    string data = Strings.Format(DateAndTime.Now, "dd-MM-yyyy") + " " + Strings.Format(DateAndTime.Now, "HH:mm:ss");
                    // The append flag is true, so lines accumulate; the file is created again
                    // after a deletion.
                    My.MyProject.Computer.FileSystem.WriteAllText(path, data + "\t" + obj.dtms + " ms.\t" + obj.desc + "\r\n", true);

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Carries the description and the formatted millisecond text to _saveTh.
        /// </summary>
        public class classdatadebug
        {
            public string desc;
            public string dtms;
            public classdatadebug()
            {
                desc = "";
                dtms = "";
            }
        }

        /// <summary>
        /// With Autostart true, timing begins at construction, so the first Stop measures from
        /// creation.
        /// </summary>
        public ClassDebug(bool Autostart)
        {
            _sw = new Stopwatch();
            if (Autostart)
                Start();
        }
    }

    /// <summary>
    /// Turns a diagnostic mode value into a "DIAGF=" command string.
    /// </summary>
    public class ClassDiagf
    {
        /// <summary>
        /// Each group uses its own bit field: bits 0-1 for the coils, then one hex nibble per
        /// output (OUT1 is 0xF0, OUT2 is 0xF00, and so on). The *_DIAG_BITS values mask each group.
        /// Codes inside an output nibble are the numbers 1 to 6, not single bits, so OR-ing two
        /// codes of one group gives a different code: 0x010|0x020 = 0x030, which is
        /// FORCE_OUT1_FREQ.
        /// </summary>
        public enum enumDiagf : int
        {
            NORMAL_WORKING = 0x00,
            FORCE_PHASE_A = 0x01,
            FORCE_PHASE_B = 0x02,
            FORCE_COILS_OFF = 0x03,
            /// <summary>
            /// Same value as FORCE_COILS_OFF, because 0x03 covers both phase bits.
            /// </summary>
            COILS_DIAG_BITS = 0x03,
            FORCE_OUT1_ON = 0x010,
            FORCE_OUT1_OFF = 0x020,
            FORCE_OUT1_FREQ = 0x030,
            FORCE_OUT1_INP1 = 0x040,
            FORCE_OUT1_INP2 = 0x050,
            FORCE_OUT1_FREQ2 = 0x060,
            OUT1_DIAG_BITS = 0x0F0,
            FORCE_OUT2_ON = 0x0100,
            FORCE_OUT2_OFF = 0x0200,
            FORCE_OUT2_FREQ = 0x0300,
            FORCE_OUT2_INP1 = 0x0400,
            FORCE_OUT2_INP2 = 0x0500,
            FORCE_OUT2_FREQ2 = 0x0600,
            OUT2_DIAG_BITS = 0x0F00,
            FORCE_OUT3_ON = 0x01000,
            FORCE_OUT3_OFF = 0x02000,
            FORCE_OUT3_FREQ = 0x03000,
            FORCE_OUT3_INP1 = 0x04000,
            FORCE_OUT3_INP2 = 0x05000,
            FORCE_OUT3_FREQ2 = 0x06000,
            OUT3_DIAG_BITS = 0x0F000,
            FORCE_OUT4_ON = 0x010000,
            FORCE_OUT4_OFF = 0x020000,
            FORCE_OUT4_FREQ = 0x030000,
            FORCE_OUT4_INP1 = 0x040000,
            FORCE_OUT4_INP2 = 0x050000,
            FORCE_OUT4_FREQ2 = 0x060000,
            OUT4_DIAG_BITS = 0x0F0000,

            // anolog output mf1
            FORCE_AOUT_4MA = 0x0100000,
            FORCE_AOUT_20MA = 0x0200000,
            /// <summary>
            /// Aliases, so the first analog output can be named with or without its number.
            /// </summary>
            FORCE_AOUT1_4MA = FORCE_AOUT_4MA,
            FORCE_AOUT1_20MA = FORCE_AOUT_20MA,

            // analog mf2
            FORCE_AOUT2_4MA = 0x400000,
            FORCE_AOUT2_20MA = 0x800000,
            AOUT_DIAG_BITS = 0xF00000,

            FORCE_SH_HOLD = 0x01000000,
            FORCE_SH_SAMPLE = 0x02000000,
            SH_DIAG_BITS = 0x03000000,

            FORCE_INPUTS_GND = 0x04000000,
            FORCE_INPUTS_OPEN = 0x08000000,
            INPUTS_DIAG_BITS = 0x0C000000,

            FORCE_ADC_GND = 0x010000000,
            /// <summary>
            /// The mask equals the only code in its group.
            /// </summary>
            ADC_DIAG_BITS = 0x010000000,

            /// <summary>
            /// As an int, -1 has every bit set.
            /// </summary>
            DIAG_MODE_ACTIVE = -1,
        }

        /// <summary>
        /// Writes the enum's int value in decimal: FORCE_OUT2_ON (0x100) gives "DIAGF=256",
        /// FORCE_OUT1_ON|FORCE_OUT2_OFF (0x210) gives "DIAGF=528", and DIAG_MODE_ACTIVE gives
        /// "DIAGF=-1".
        /// </summary>
        public static string CreateCommand(enumDiagf tipo)
        {
            string result = "";
            try
            {
                result = "DIAGF=" + ((int)tipo).ToString();
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        public ClassDiagf()
        {
        }
    }

    /// <summary>
    /// Describes one transfer job; the three mode properties decide the source path, the download
    /// command, the destination path and whether to append. Clone is shallow, so a clone shares the
    /// three List instances with the original.
    /// </summary>
    public class ClassJobFile : System.ICloneable
    {
        public const string SrnumStr = "'SRNUM'";
        public const int minDateYear = 2010;

        /// <summary>
        /// File name used for Events when ISevents2 is false, and the starting value of
        /// CustomConvPath.
        /// </summary>
        public const string DefaultCustomConvPath = "EVENTS.TXT";
        public enum enumSource
        {
            Events,
            Datalogger,
            SensorVerify,
            CustomPath
        }

        public enum enumTipoDays
        {
            Today,
            Range
        }

        public enum enumTipoToday
        {
            Last,
            All
        }

        /// <summary>
        /// In Range mode, CreaCmdNomeFileDownload reads entries from this list by index.
        /// </summary>
        public List<string> listFilesSource;
        public List<string> listFilesDest;
        public List<string> listCmdRenrorix;
        private enumSource _tipoSource;
        public enumSource TipoSource
        {
            get
            {
                return this._tipoSource;
            }
            set
            {
                this._tipoSource = value;
            }
        }
        private enumTipoDays _tipoDays;
        public enumTipoDays TipoDays
        {
            get
            {
                return this._tipoDays;
            }
            set
            {
                this._tipoDays = value;
            }
        }
        private enumTipoToday _tipoToday;
        public enumTipoToday TipoToday
        {
            get
            {
                return this._tipoToday;
            }
            set
            {
                this._tipoToday = value;
            }
        }

        public string SN;
        public string CustomConvPath;
        public string PathSavePc;

        /// <summary>
        /// Returns a fixed folder ending in a backslash; CreaPathNomeFileDest strips that final
        /// backslash before joining.
        /// </summary>
        public string CreaDefaultPathSavePc()
        {
            string result = "";

            try
            {
                result = "c:\\M5data\\";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ClassJobFile.CreaSavePath", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            return result;
        }

        public DateTime dateFrom;
        public DateTime dateTo;

        /// <summary>
        /// For the three device sources, returns a relative path of the form "yyyy\MM\dd\" plus the
        /// file name, for example "yyyy\MM\dd\DATA_LOG.CSV". For CustomPath it returns
        /// nomeFileCustom; an enum value not listed gives "".
        /// </summary>
        public string CreaNomeFileSource(string nomeFileCustom, string sn, DateTime d, bool ISevents2)
        {
            string result = "";

            try
            {
                result = "";

                switch (_tipoSource)
                {
                    case enumSource.Events:
                        // ISevents2 selects EVENTS2.TXT instead of DefaultCustomConvPath.
                        if (ISevents2)
                        {
                            result = CreaNomeCartellaSource(sn, d) + "EVENTS2.TXT";
                        }
                        else
                        {
                            result = CreaNomeCartellaSource(sn, d) + DefaultCustomConvPath;
                        }
                        break;

                    case enumSource.Datalogger:
                        result = CreaNomeCartellaSource(sn, d) + "DATA_LOG.CSV";
                        break;

                    case enumSource.SensorVerify:
                        result = CreaNomeCartellaSource(sn, d) + "STESTLOG.CSV";
                        break;

                    // A custom path is returned as given, with no dated folder.
                    case enumSource.CustomPath:

                        result = nomeFileCustom;
                        break;
                }
            }
            catch (Exception ex)
            {
            }

            return result;
        }

        /// <summary>
        /// Returns true only for Events, Datalogger or SensorVerify in Today mode with Last
        /// selected. Today with All, Range mode and CustomPath all give false.
        /// </summary>
        public bool AppendFile()
        {
            bool result = false;

            try
            {

                switch (_tipoSource)
                {
                    case enumSource.Events:
                    case enumSource.Datalogger:
                    case enumSource.SensorVerify:

                        if (TipoDays == enumTipoDays.Today)
                        {
                            switch (TipoToday)
                            {
                                case enumTipoToday.Last:
                                    result = true;
                                    break;

                                case enumTipoToday.All:
                                    result = false;
                                    break;
                            }
                        }
                        else
                            result = false;
                        break;

                    case enumSource.CustomPath:

                        result = false;
                        break;
                }
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// In Today mode, picks a fixed five-letter command by source and by Last or All, with
        /// separate events2 variants. In Range mode, it sends "FSEND=" with listFilesSource[idx].
        /// CustomPath sends "FSEND=" with CustomConvPath. For example, Datalogger in Range mode
        /// with entry "yyyy\MM\dd\DATA_LOG.CSV" gives "FSEND=yyyy\MM\dd\DATA_LOG.CSV".
        /// </summary>
        public string CreaCmdNomeFileDownload(int idx, bool ISevents2)
        {
            string result = null;

            try
            {
                result = "";

                switch (_tipoSource)
                {
                    case enumSource.Events:

                        if (TipoDays == enumTipoDays.Today)
                        {
                            switch (TipoToday)
                            {
                                case enumTipoToday.Last:
                                    if (ISevents2)
                                    {
                                        result = "RLEV2";
                                    }
                                    else
                                    {
                                        result = "RLEVT";
                                    }
                                    break;

                                case enumTipoToday.All:
                                    if (ISevents2)
                                    {
                                        result = "RAEV2";
                                    }
                                    else
                                    {
                                        result = "RAEVT";
                                    }
                                    break;
                            }
                        }
                        else
                            result = "FSEND=" + listFilesSource[idx];

                        break;

                    case enumSource.Datalogger:

                        if (TipoDays == enumTipoDays.Today)
                        {
                            switch (TipoToday)
                            {
                                case enumTipoToday.Last:
                                    result = "RLLDT";
                                    break;

                                case enumTipoToday.All:
                                    result = "RALDT";
                                    break;
                            }
                        }
                        else
                            result = "FSEND=" + listFilesSource[idx];
                        break;

                    case enumSource.SensorVerify:

                        if (TipoDays == enumTipoDays.Today)
                        {
                            switch (TipoToday)
                            {
                                case enumTipoToday.Last:
                                    result = "RLSVD";
                                    break;

                                case enumTipoToday.All:
                                    result = "RASVD";
                                    break;
                            }
                        }
                        else
                            result = "FSEND=" + listFilesSource[idx];
                        break;

                    case enumSource.CustomPath:

                        result = "FSEND=" + this.CustomConvPath;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Returning null on an exception separates a failure from the "" kept for
                // combinations that match no case.
                result = null;
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "ClassUpDownLoad.CreaCmdNomeFile", MessageBoxButtons.OK, MessageBoxIcon.Hand);

            }
            return result;
        }

        public string CreaPathNomeFileDest(string nomeFileCustom, string pathSave, string Sn, DateTime d, bool ISevents2)
        {
            string result = null;

            try
            {
                string nomeFile = "";
                string nomeFileSrcHDr = "";
                nomeFileSrcHDr += Sn;
                nomeFileSrcHDr += "_";
                nomeFileSrcHDr += Strings.Format(d.Year, "0000");
                nomeFileSrcHDr += "_";
                nomeFileSrcHDr += Strings.Format(d.Month, "00");
                nomeFileSrcHDr += "_";
                nomeFileSrcHDr += Strings.Format(d.Day, "00");
                nomeFileSrcHDr += "_";

                // Only one trailing backslash is removed, so "c:\dir\\" still ends in one; an
                // empty pathSave skips the check and produces "\" plus the file name.
                pathSave = pathSave.Trim();
                // taglia slash finale
                if (Strings.Trim(pathSave) != "" && Conversions.ToString(pathSave[checked(pathSave.Length - 1)]) == @"\")
                    pathSave = pathSave.Substring(0, checked(pathSave.Length - 1));

                switch (_tipoSource)
                {
                    case enumSource.Events:

                        if (ISevents2 == true)
                        {
                            nomeFile = pathSave + @"\" + nomeFileSrcHDr + "EVENTS2.TXT";
                        }
                        else
                        {
                            nomeFile = pathSave + @"\" + nomeFileSrcHDr + DefaultCustomConvPath;
                        }


                        break;

                    case enumSource.Datalogger:

                        nomeFile = pathSave + @"\" + nomeFileSrcHDr + "DATA_LOG.CSV";
                        break;

                    case enumSource.SensorVerify:

                        nomeFile = pathSave + @"\" + nomeFileSrcHDr + "STESTLOG.CSV";
                        break;

                    case enumSource.CustomPath:

                        // CustomPath keeps only the file name part of nomeFileCustom and adds no
                        // serial or date prefix; for example, "folder\EVENTS.TXT" gives
                        // pathSave\EVENTS.TXT.
                        nomeFile = pathSave + @"\" + My.MyProject.Computer.FileSystem.GetName(nomeFileCustom.Trim());
                        break;


                }
                result = nomeFile;
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// Builds the relative folder "yyyy\MM\dd\" with a zero-padded month and day; the text
        /// comes from d alone.
        /// </summary>
        private string CreaNomeCartellaSource(string SN, DateTime d)
        {
            string result = "";
            try
            {
                string SNidr;
                SNidr = "";
                SNidr += Strings.Format(d.Year, "0000");
                SNidr += @"\";
                SNidr += Strings.Format(d.Month, "00");
                SNidr += @"\";
                SNidr += Strings.Format(d.Day, "00");
                SNidr += @"\";

                result = SNidr;
            }
            catch (Exception ex)
            {
            }

            return result;
        }


        /// <summary>
        /// A new job starts as Events, Today and Last, with both dates set to the current moment
        /// and the save folder from CreaDefaultPathSavePc.
        /// </summary>
        public ClassJobFile()
        {
            this.listFilesSource = new List<string>();
            this.listFilesDest = new List<string>();
            this.listCmdRenrorix = new List<string>();

            _tipoSource = enumSource.Events;
            _tipoDays = enumTipoDays.Today;
            _tipoToday = enumTipoToday.Last;

            this.SN = "";
            this.CustomConvPath = DefaultCustomConvPath;
            this.PathSavePc = CreaDefaultPathSavePc();

            this.dateFrom = DateAndTime.Now;
            this.dateTo = DateAndTime.Now;

        }

        /// <summary>
        /// MemberwiseClone copies field values: enums, DateTimes and string references behave
        /// independently, but the lists are shared objects.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
