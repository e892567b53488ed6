/*
 * Turns logged UDP packets into semicolon-separated CSV rows and appends them to files under
 * c:\temp\UDP. _thPush takes a classDataLog, sets its tick gap from the previous entry, and keeps
 * the last NmaxLineSave entries in a list shared under _lockObj. _thPop builds a timestamped file
 * name, appends the header through NewFile, then _save drains the list through PrintFD and appends
 * the rows. header and PrintFD share one column layout: five fixed fields, then frame slots 0–15,
 * keyboard (16) and timing (17), then the check text. Most failures are swallowed; a few show a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using LibM5;
using static LibM5Display.usrM5Display;

namespace LibM5Display
{
    public class ClassLogBuffer
    {
        // dati del log che vengono memorizzati nella lista


        #region  log list *******************************************************

        public const bool EXECUTELOG = false;

        /// <summary>
        /// Base directory that both NewFile and _save join with the file name, so the header and
        /// the rows land in the same file.
        /// </summary>
        private const string Path = @"c:\temp\UDP";
        private const string PathBuff = @"c:\temp\UDP\buffer";
        private const bool Esegui = true;
        /// <summary>
        /// Cap on the pending list: pushing an 11th entry drops the oldest one, so _save writes at
        /// most 10 rows.
        /// </summary>
        public const int NmaxLineSave = 10; // n lines

        private object _lockObj;
        /// <summary>
        /// Tick of the previous pushed entry. It starts at 0, so the first entry's dtTick equals
        /// its own tick.
        /// </summary>
        private double _lastTick;

        /// <summary>
        /// One Tx or Rx packet. It holds the decoded frames, the packet counter, the tick, the
        /// number of bytes read and the check text that PrintFD writes as a single row.
        /// </summary>
        public class classDataLog
        {
            public List<classUdp_frame> listUdp_frame;
            public int npack;
            public double tick;
            public int nbytesLetti;
            public string dtms;
            public enumTipoUdp TipoUdp;
            public enum enumTipoUdp
            {
                Tx, Rx
            }
            /// <summary>
            /// Filled by _thPush as this tick minus the previous entry's tick, and printed with one
            /// decimal.
            /// </summary>
            public double dtTick; // ms 
            public string checkFrame;



            public classDataLog()
            {
                listUdp_frame = new List<classUdp_frame>();
                npack = 0;
                dtTick = 0;
                checkFrame = "";
            }
        }

        private List<classDataLog> _listLog;

        /// <summary>
        /// crea il nome file con la data le ore il minuto i secondi estenzione CSV
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public string CreateNomeFile(DateTime d)
        {

            // Seconds are the finest resolution, so two calls in the same second give the same
            // name. The "H" format does not pad the hour, so 9 o'clock gives "9.05.07". Dots
            // separate the time parts because colons are not allowed in Windows file names.
            string rt = default;
            try
            {

                

                // default
                rt = "UDP_" + Strings.Format(d, "dd-MM-yyyy") + "_" + Strings.Format(d, "H.mm.ss") + ".csv";
                

            }
            catch (Exception ex)
            {



            }

            return rt;
        }

        /// <summary>
        /// add log elemento alla lista
        /// </summary>
        /// <param name="npack"></param>
        /// <param name="dtms"></param>
        /// <param name="tick"></param>
        /// <param name="list"></param>
        public void Add(classDataLog.enumTipoUdp TipoUdp, int npack, double tick, List<classUdp_frame> list, int nbytesLetti, string dtms, ref usrM5Display.classCheckFrame checkFrame)
        {
            try
            {

            }
            catch (Exception ex)
            {

                MessageBox.Show( ex.Message+ "\r\n" + ex.StackTrace,"ClassLogBuffer.Add",MessageBoxButtons.OK,MessageBoxIcon.Error);
            }
        }

        private void _thPush(object o)
        {
            try

            {
                // Any argument that is not a classDataLog throws here, and the catch discards the
                // entry.
                var d = (classDataLog)o;

                // Computing the gap, moving _lastTick and trimming all happen under one lock, so
                // concurrent pushes cannot interleave their ticks.
                lock (_lockObj)
                {
                    d.dtTick = (d.tick - _lastTick);
                    _lastTick = d.tick;
                    _listLog.Add(d);
                    // cancella le linee           
                    if (_listLog.Count > NmaxLineSave)
                    {
                        _listLog.RemoveAt(0);
                    }

                }

            }
            catch (Exception ex)
            {


            }


        }

        private void _thPop(object o)
        {
            try
            {

                // A DateTime passes straight through; a string is parsed, and a failed parse ends
                // the call before any file is touched.
                var d = Convert.ToDateTime(o);

                // ci puo' essere il rischio che non salva perche' ancora si devono riaprire
                string nomefile = CreateNomeFile(d);
                // The header is appended before the rows. A second call within the same second
                // reaches the same file, which then gets another header line followed by more
                // rows.
                NewFile(d,nomefile);


                var ts1 = new Stopwatch();
                ts1.Reset(); ts1.Start();



                // salva
                _save(nomefile);

                ts1.Reset(); ts1.Start();

            }
            catch (Exception ex)
            {


            }
        }

        private void _save(string NomeFile)
        {
            try
            {

                StringBuilder sb = new StringBuilder();

                // CombinePath joins Path and the bare name, for example c:\temp\UDP\UDP_…csv.
                string nomefile = My.MyProject.Computer.FileSystem.CombinePath(Path, NomeFile);


                // The rows are built and the list is cleared inside one lock, so each entry is
                // written exactly once and entries pushed meanwhile wait for the next save.
                lock (_lockObj)
                {


                    if (_listLog.Count > 0)
                    {
                        for (var i = 0; i <= _listLog.Count - 1; i++)
                        {

                            sb.Append(PrintFD(_listLog[i]));
                        }

                        _listLog.Clear();

                    }

                }

                // The file is opened in append mode. An empty list appends an empty string, so the
                // file is left as it was.
                My.MyProject.Computer.FileSystem.WriteAllText(nomefile, sb.ToString(),true);
            }
            catch (Exception ex)
            {

            }
        }

        #endregion



        

        #region conversione in stringa ***********************************************

        private string header()
        {
            string rt = default;
            try
            {

                string s;

                // The first five column titles match the five fixed fields that PrintFD writes at
                // the start of each row.
                s = "type[Tx/Rx]; n pack;  tick [sec];  dt [ms]; n bytes;  ";
                // intestazione codice funzioni 0..15
                int i = 0;
                do
                {
                    // Only F_00 carries the legend "[num:ReqType:BL]", which describes the cell
                    // format PrintFD uses for every frame slot.
                    if (i == 0)
                    {
                        s += "F_" + Strings.Format(i, "00") + " [num:ReqType:BL];";
                    }
                    else
                    {
                        s += "F_" + Strings.Format(i, "00") + ";";

                    }
                    i += 1;
                } while (i <= 15);

                // intestazione tasti e timing
                s += "Kyeboard [K:ReqType:BL]; Timing [T:Tx/Rx:ReqType:DL:BL];Req type;";


                // intestazione richiedi tutti i parametri
                // da 0 .. 15
                int fvid = 0;
                do
                {
                    s += "Req Fvid_" + Strings.Format(fvid, "00") + ";";
                    fvid += 1;
                } while (fvid <= 15);

              

                // The closing title has no trailing ";", so the line ends with "Req timing"
                // followed by CRLF.
                s += "Req kbd;  Req timing";


                s += "\r\n";






                rt = s;

            }
            catch (Exception ex)
            {


            }

            return rt;
        }

        /// <summary>
        /// Builds one CSV row. Each frame is first mapped to a slot number in l and to a cell in lf
        /// at the same index; the cells are then emitted in slot order 0..17. For example, a Tx
        /// packet with npack 5, tick 1234, dtTick 12.5, 40 bytes and frames numbered 3 and keyboard
        /// gives "Tx;05;1.234;12.5;40;;;;03:…;…;K:…;;" followed by the check text.
        /// </summary>
        private StringBuilder PrintFD(classDataLog p)
        {
            StringBuilder rt = default;

            try
            {
                var l = new List<int>();
                var lf = new List<StringBuilder>();
                for (int i = 0; i <= p.listUdp_frame.Count - 1; i++)
                {
                    var sb = new StringBuilder();

                    // keyboard 
                    if (p.listUdp_frame[i].kbd_data)
                    {
                        l.Add(16); // wr kbd
                        sb.Append("K"); sb.Append(':'); sb.Append(p.listUdp_frame[i].req_type.ToString()); sb.Append(':'); sb.Append(Strings.Format(p.listUdp_frame[i].blk_len, "000")); sb.Append(";");
                    }
                    else if (p.listUdp_frame[i].interfaceTimingRequest)
                    {
                        l.Add(17); // wr timing
                        // The timing cell format is T:direction:ReqType:d_len (3 digits):blk_len
                        // (2 digits).
                        sb.Append("T"); sb.Append(':'); sb.Append(p.TipoUdp.ToString()); sb.Append(":"); sb.Append(p.listUdp_frame[i].req_type.ToString()); sb.Append(':'); sb.Append(Strings.Format(p.listUdp_frame[i].d_len, "000")); sb.Append(':'); sb.Append(Strings.Format(p.listUdp_frame[i].blk_len, "00")); sb.Append(";");
                    }
                    else
                    {
                        // The frame number is used directly as the slot. Any value above 17 is
                        // never looked up by the slot loop, so that frame does not appear in the
                        // row.
                        l.Add((int)p.listUdp_frame[i].frame_num);
                        sb.Append(Strings.Format(p.listUdp_frame[i].frame_num, "00")); sb.Append(':'); sb.Append(p.listUdp_frame[i].req_type.ToString()); sb.Append(':'); sb.Append(Strings.Format(p.listUdp_frame[i].blk_len, "000")); sb.Append(";");
                    }

                    lf.Add(sb);
                }

                // costruisce la stringa
                var ts = new StringBuilder();
                ts.Append(p.TipoUdp.ToString()); ts.Append(";");
                ts.Append(Strings.Format(p.npack, "00")); ts.Append(";");
                // time
                ts.Append(Strings.Format(p.tick/1000, "0.000")); ts.Append(";");
                ts.Append(Strings.Format(p.dtTick, "0.0")); ts.Append(";");
                // nbytes letti
                ts.Append(p.nbytesLetti.ToString()); ts.Append(";");


                // da l (lista dei numeri ricevuti ele scrive in ordine)
                var importedIndexes = new List<int>();
                // Each slot 0..17 gets the cell of the first frame with that slot, or an empty
                // cell if no frame has it, so every frame lands in its own column.
                int j = 0;
                do
                {

                    // mette nella posizione corretta
                    int posidx = ExistIndex(l, j);
                    // ExistIndex returns only the first match, so when two frames share a slot,
                    // only the first one's cell is written.
                    if (posidx >= 0)
                    {
                        ts.Append(lf[posidx]);
                        importedIndexes.Add(j);
                    }
                    else
                    {
                        // An empty slot still gets its ";", which keeps the later columns aligned
                        // with the header.
                        ts.Append(";");
                        importedIndexes.Add(j);
                    }

                    j += 1;
                } while (j <= 17);

                // finisce la riga aggiungendo i ";"
                var uscitedaqui = 18 - importedIndexes.Count;
                // The loop above adds one entry to importedIndexes for each of the 18 slots, so
                // uscitedaqui is 0 and this loop appends nothing.
                var XX = 1;
                while (XX <= uscitedaqui)
                {
                    ts.Append(";");

                    XX += 1;
                }

                // aggiunge il check file
                if (p.TipoUdp == classDataLog.enumTipoUdp.Tx)
                {
                    ts.Append(p.checkFrame);
                   


                }
                if (p.TipoUdp == classDataLog.enumTipoUdp.Rx)
                {
                    ts.Append(p.checkFrame);
                    


                }
                // CR and LF are appended separately, giving the same CRLF line ending as the
                // header.
                ts.Append("\r");
                ts.Append("\n");




                rt = ts;

            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "ClassLogBuffer.PrintFD", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return rt;
        }



        private string GetBool(bool val)
        {
            string rt = default;

            try
            {

                // Maps true to "1" and false to "0".
                if (val)
                {
                    rt = "1";
                }
                else
                {
                    rt = "0";
                }
            }
            catch (Exception ex)
            {


            }

            return rt;
        }

        /// <summary>
        /// Linear search that returns the position of the first element equal to idx, or -1 when no
        /// element matches, including when the list is empty.
        /// </summary>
        private int ExistIndex(List<int> l, int idx)
        {
            int rt = default;

            try
            {
                int i = 0;
                while (i <= l.Count - 1)
                {
                    if (l[i] == idx)
                    {
                        rt = i;
                        return rt;
                    }

                    i += 1;
                }
                rt = -1;

            }
            catch (Exception ex)
            {


            }

            return rt;
        }
        #endregion

        #region new file *************************************************************
        /// <summary>
        /// crea il file di log con la data e lo inizializza di nuovo
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public bool NewFile(DateTime d, string nomefile)
        {
            // Returns true once the header has been appended, or false after showing the error in
            // a message box.
            bool rt = default;

            try
            {
                var nomeFile = My.MyProject.Computer.FileSystem.CombinePath(Path, nomefile);

                // The header is appended rather than overwritten, so an existing file with the
                // same name keeps its earlier content.
                My.MyProject.Computer.FileSystem.WriteAllText(nomeFile, header(), true);



                rt = true;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Create new file log UDP", MessageBoxButtons.OK, MessageBoxIcon.Error);


            }


            return rt;
        }
        #endregion

        #region new log


        public ClassLogBuffer()
        {
            // The lock and the list must exist before any push or save, because both methods lock
            // _lockObj and use _listLog.
            _lockObj = new object();
            _lastTick = 0;

            _listLog = new List<classDataLog>();

            try
            {

            }
            catch (Exception ex)
            {


            }
        }

        public void StartSaveLastLines(DateTime d)
        {

            try
            {

            }
            catch (Exception ex)
            {


            }
        }


        /// <summary>
        /// Snapshot of one UDP receive buffer together with the time it was created and its byte
        /// counters.
        /// </summary>
        public class classBuffUdpLog
        {
            /// <summary>
            /// attreso di stringa da salvare in csv
            /// </summary>

            public List<byte> buff;
            public DateTime dataOra;
            public int BytesUDPDisponibili;
            public double dt;
            public int nbytesLetti;


            public bool ReceivedAllBytes;

            public classBuffUdpLog(byte[] buffUpsRx, double dt, int BytesUDPDisponibili, int nbytesLetti, bool ReceivedAllBytes)
            {
                // The fields are reset before the try. If buffUpsRx is null, AddRange throws and
                // the object keeps an empty buffer, zero counts and false, but dataOra is already
                // set.
                buff = new List<byte>();
                this.BytesUDPDisponibili = 0;
                this.nbytesLetti = 0;

                this.ReceivedAllBytes = false;

                try
                {



                    this.dataOra = DateAndTime.Now;
                    buff = new List<byte>();
                    // AddRange copies the bytes, so later changes to the caller's array do not
                    // change the snapshot.
                    buff.AddRange(buffUpsRx);

                    this.BytesUDPDisponibili = BytesUDPDisponibili;
                    this.dt = dt;
                    this.nbytesLetti = nbytesLetti;

                    this.ReceivedAllBytes = ReceivedAllBytes;
                }
                catch (Exception ex)
                {


                }
            }

            /// <summary>
            /// crea il nome file con la data le ore il minuto i secondi estenzione CSV
            /// </summary>
            /// <param name="d"></param>
            /// <returns></returns>
            public static string GetNomeFile(DateTime d)
            {

                // Unlike CreateNomeFile, this uses a "buffUDP_" prefix and a zero-padded hour
                // ("HH"), so 9 o'clock gives "09".
                string rt = default;
                try
                {

                    // default
                    rt = "buffUDP_" + Strings.Format(d, "dd-MM-yyyy") + "_" + Strings.Format(d, "HH.mm.ss") + ".csv";

                }
                catch (Exception ex)
                {



                }

                return rt;
            }



            public static void SaveBuffUdp(List<classBuffUdpLog> buffList)
            {
                try

                {

                }
                catch (Exception ex)
                {


                }
            }


        }

        /// <summary>
        /// Shows s in a top-most message box through ShowNoBlock, with an empty caption; any
        /// exception is swallowed.
        /// </summary>
        public static void PrintMsg(string desc, string s)
        {
            try
            {
                //* 1 on top
                TopMostMessageBox.ShowNoBlock(s, "", MessageBoxButtons.OK, MessageBoxIcon.Information);

            }
            catch (Exception ex)
            {


            }
        }

        #endregion



    }
}
