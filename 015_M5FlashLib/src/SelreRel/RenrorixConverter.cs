/*
 * Runs one LibM5 device session reached through a RAS phonebook entry or an IP link. A caller
 * picks the entry with GetEntry, then calls Start, which builds the ClassM5Dut and on a pool
 * thread creates its objects and hooks the RasDut Connected and Disconnected events. Commands go
 * out either one at a time or from the ThRead polling loop, whose replies classDataConv parses and
 * passes to the Print delegate. Closing is tied to the host form: FormClosing cancels the first
 * close, exitRenrorixTh closes the socket and the RAS link on a worker thread, then closes the
 * form again. M5Dut, entryName, connType and the two exit flags are read and written by both the
 * caller's thread and pool threads.
 */
using LibCtrl;
using LibM5;
using LibM5DriverInstall;
using LibM5Display;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace SelreRel
{
    /// <summary>
    /// Holds one M5Dut session plus the form controls it reports to. Every public entry point
    /// catches its own exceptions, so failures show up as a message box, an empty or null return
    /// value, or nothing at all.
    /// </summary>
    public class RenrorixConverter
    {
        /// <summary>
        /// Constructor with no UI. connType starts as USB, so GetEntry falls back to the active COM
        /// port unless it is given another type. All control fields stay null and are passed as
        /// null to CreateOjects.
        /// </summary>
        public RenrorixConverter()
        {
            LibM5Language.ClassLingua.LoadTable();
            connType = new LibConnectionType.ClassConnection();
            connType.TipoCon = LibConnectionType.ClassConnection.enumTipoConn.USB;
        }

        /// <summary>
        /// Only stores the controls and the connection object. Nothing is created or dialled until
        /// Start, which hands these references to M5Dut.CreateOjects. connType is kept by
        /// reference, so GetEntry changes the caller's object.
        /// </summary>
        public RenrorixConverter(LibCtrl.ClassLedCircle LedStatusRas, Label lblRasStat, ListBox listboxConnRas, Control txtPhoneBook, Control lblErrorRas, TextBox txtLogRas, TextBox txtlinkStat, Label lblDeviceIp,
            Label lblNumBytesRx, usrM5Display displayM5,Form formMain, LibConnectionType.ClassConnection connType)
        {
            LibM5Language.ClassLingua.LoadTable();
            
            this.LedStatusRas = LedStatusRas;
            this.lblRasStat = lblRasStat;
            this.listboxConnRas = listboxConnRas;
            this.txtPhoneBook = txtPhoneBook;
            this.lblErrorRas = lblErrorRas;
            this.txtLogRas = txtLogRas;
            this.txtlinkStat = txtlinkStat;
            this.lblDeviceIp = lblDeviceIp;
            this.lblNumBytesRx = lblNumBytesRx;
            this.displayM5 = displayM5;
            this.formMain = formMain;
            this.connType = connType;
        }

        /// <summary>
        /// Raised from RasConnected after RenrorixTcp.AddrIP has been refreshed, on whatever thread
        /// RasDut uses for its own event.
        /// </summary>
        public event ConnectedEventHandler Connected;

        public delegate void ConnectedEventHandler();

        /// <summary>
        /// Forwarded unchanged from RasDut.Disconnected by RasdisConnected.
        /// </summary>
        public event DisconnectedEventHandler Disconnected;

        public delegate void DisconnectedEventHandler();

        /// <summary>
        /// Minimum gap in milliseconds between two decoded prints in ThRead. With 300 and dtms =
        /// 100, about one reply in three reaches Print.
        /// </summary>
        public int dtPrintDelegate_ms = 300;


        /// <summary>
        /// One shared parser. ThRead overwrites its values on every reply and passes this same
        /// object to Print, so a handler sees the latest values, not a copy.
        /// </summary>
        public classDataConv DataConv = new classDataConv();
        /// <summary>
        /// Used only by SendRenrorixCmd. Its AddrIP is filled in when RasDut reports a connection.
        /// </summary>
        public ClassM5Tcp RenrorixTcp = new ClassM5Tcp();


        /// <summary>
        /// False while Start has not run or CreateOjects has not yet made RasDut, so it can be
        /// polled safely before the session exists.
        /// </summary>
        public bool IsConnected
        {
                get
            {
                if (M5Dut != null && M5Dut.RasDut != null)
                    return M5Dut.RasDut.IsConnected;
                else
                    return false;
            }
        }

        /// <summary>
        /// Empty string until RasDut exists, otherwise whatever RasDut currently reports.
        /// </summary>
        public string IpAdddress
        {
            get
            {
                if (M5Dut != null && M5Dut.RasDut != null)
                    return M5Dut.RasDut.IpAddress;
                else
                    return "";
            }
        }
        /// <summary>
        /// Gate for ThRead: the loop keeps running and sleeping when this is false, but sends
        /// nothing.
        /// </summary>
        public bool EnableSocket=false; 
        /// <summary>
        /// Number of polling sends after which ThRead closes the socket. With 0 the counter resets
        /// every pass and the socket is never closed this way.
        /// </summary>
        public int nmaxCmsd = 0;

        /// <summary>
        /// Reads and writes ClassAcode.Pwd through the type name, so every instance of this class
        /// shares the same value.
        /// </summary>
        public string Acode
        {
            get
            {
                var acode = ClassAcode.Pwd;
                return acode;
            }
            set
            {
                ClassAcode.Pwd = value;
            }
        }
        string entryName = "";
        /// <summary>
        /// Set by StartExitRenrorix while a shutdown thread is queued or running.
        /// </summary>
        bool _isRenrorixExiting = false;
        /// <summary>
        /// Once true, FormClosing stops cancelling, so the next close request goes through.
        /// </summary>
        bool _isRenrorixQuitStarted = false;
        public LibM5.ClassM5Dut M5Dut;

        /// <summary>
        /// Can be called before Start. With no M5Dut only the field is stored, and _thSTart later
        /// hands it to CreateOjects. With a live RasDut the entry is also pushed to it.
        /// </summary>
        public void SetEntryName(string entryName)
        {
            try
            {
                if (M5Dut != null)
                {
                    if (M5Dut.RasDut != null)
                        M5Dut.RasDut.SetEntry(entryName);
                }
                this.entryName = entryName;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// M5Dut is created on the calling thread so later calls see a non-null object at once.
        /// RasDut, however, exists only after _thSTart has run CreateOjects on the pool thread.
        /// Calling Start again replaces M5Dut without closing the old one.
        /// </summary>
        public void Start()
        {
            try
            {
                M5Dut = new LibM5.ClassM5Dut();
                ThreadPool.QueueUserWorkItem(new WaitCallback(_thSTart));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Reads the entries of the given phonebook file. It returns null, not an empty list, if
        /// the read throws.
        /// </summary>
        public List<LibRasBook.ClassRasBook.classEntry> GetRasBookEntries(string Phonebook)
        {
            try
            {
                List<LibRasBook.ClassRasBook.classEntry> _listClassEntry = new List<LibRasBook.ClassRasBook.classEntry>();
                LibRasBook.ClassRasBook rasBook = new LibRasBook.ClassRasBook();
                _listClassEntry = rasBook.GetFileEntryList(Phonebook);
                return _listClassEntry;
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive match on EntryName, and the first match wins. It returns "" for a
        /// null list or no match, and null only on an exception.
        /// </summary>
        public string GetPortFromEntry(List<LibRasBook.ClassRasBook.classEntry> classEntryList, string EntryName)
        {
            try
            {
                if (classEntryList != null)
                {
                    for (int i = 0, loopTo = classEntryList.Count - 1; i <= loopTo; i++)
                    {
                        if (string.Compare(classEntryList[i].EntryName, EntryName) == 0)
                        {
                            return classEntryList[i].ComPort;
                        }
                    }
                    return "";
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Updates the shared connType (type, file, custom name, and the COM port found for the
        /// custom name) before it picks the entry name. Those values are written even when the
        /// chosen name ends up empty.
        /// </summary>
        public string GetEntry(LibConnectionType.ClassConnection.enumTipoConn tipo, string PhoneBookFile, string EntryNameCustom)
        {
            try
            {
                List<LibRasBook.ClassRasBook.classEntry> _listClassEntry = new List<LibRasBook.ClassRasBook.classEntry>();
                _listClassEntry = GetRasBookEntries(PhoneBookFile);
                connType.TipoCon = tipo;
                connType.PhoneBookFile = PhoneBookFile;
                connType.EntryNameCustom = EntryNameCustom;
                connType.COMPortCustom = GetPortFromEntry(_listClassEntry, EntryNameCustom);
                string _entryName = "";
                // USB looks for an entry whose port is plugged in right now. Custom and Ip both
                // use the name given. Any other type leaves the name empty.
                switch (connType.TipoCon)
                {
                    case LibConnectionType.ClassConnection.enumTipoConn.USB:
                        {
                            _entryName = GetEntrybyActiveConnection();
                            break;
                        }

                    case LibConnectionType.ClassConnection.enumTipoConn.Custom:
                        {
                            _entryName = connType.EntryNameCustom;
                            break;
                        }

                    case LibConnectionType.ClassConnection.enumTipoConn.Ip:
                        {
                            _entryName = connType.EntryNameCustom;
                            break;
                        }
                }

                // A non-empty name is pushed to RasDut through SetEntryName. An empty one is
                // replaced by the text "USB not plugged!", which is then stored in entryName and
                // returned. This happens even for Custom or Ip with an empty custom name.
                if (string.Compare(_entryName, "") != 0)
                {
                    SetEntryName(_entryName);
                }
                else
                {
                    _entryName = "USB not plugged!";
                }
                entryName = _entryName;
                return _entryName;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        /// <summary>
        /// The first close request is cancelled, and the shutdown runs on a worker thread.
        /// exitRenrorixTh closes the form again after setting _isRenrorixQuitStarted, and that second close
        /// goes through. With no formMain the form closes at once.
        /// </summary>
        public void FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (formMain == null)
                    return;

                if (!_isRenrorixQuitStarted)
                {
                    e.Cancel = true;
                    StartExitRenrorix((Form)sender);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs after the close has gone through: it stops the ConnM5 thread, writes false to
        /// RasDut's indexer under this caller's tag, then waits up to 4000 ms for the disconnect. A
        /// null ConnM5 or RasDut throws, and the throw is swallowed.
        /// </summary>
        public void FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (M5Dut != null)
                {
                    M5Dut.ConnM5.StopTh("", true);
                    M5Dut.RasDut["RenrorixConvert.FormClosed"] = false;
                    M5Dut.RasDut._waitDisconnectFunc(4000, false);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// _isRenrorixExiting keeps repeated close requests from queuing more than one shutdown thread.
        /// It is cleared in exitRenrorixTh's finally block, so a failed shutdown can be tried again.
        /// </summary>
        public void StartExitRenrorix(Form f)
        {
            try
            {
                // The flag is checked and set without a lock, so it only guards against repeated
                // calls from the same UI thread.
                if (!_isRenrorixExiting)
                {
                    _isRenrorixExiting = true;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(exitRenrorixTh),f);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "StartExitRenrorix", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// The form is hidden first, so the window disappears while the teardown below can take up
        /// to the 10000 ms disconnect wait plus the 8000 ms dispose timeout. Each exit path sets
        /// _isRenrorixQuitStarted before Safe.Form.Close, so the re-entered FormClosing does not
        /// cancel again.
        /// </summary>
        private void exitRenrorixTh(object o)
        {
            try
            {
                string _rx = "";
                string _tx = "";
                Form f =null;
                if (o != null)
                    f=(Form)o;
                if (f != null)
                    Safe.Form.Hide(f);

                // With no RasDut there is nothing to disconnect, so the form is closed at once.
                if (M5Dut == null || M5Dut.RasDut == null)
                {
                    _isRenrorixQuitStarted = true;
                    if (f != null)
                        Safe.Form.Close(f);
                    return;
                }

                // Timing helper, stopped under the tag "FormClosing" once the RAS dispose has
                // finished.
                LibM5.ClassDebug dbg = new ClassDebug(true);
                // The device socket is shut before the RAS link, so the session is closed over a
                // link that is still up.
                QuitRenrorixConn();
                // An Ip connection skips the RAS disconnect and closes the form at once.
                if (connType.TipoCon == LibConnectionType.ClassConnection.enumTipoConn.Ip)
                {
                    _isRenrorixQuitStarted = true;
                    if (f != null)
                        Safe.Form.Close(f);
                    return;
                }
                // Writing false to RasDut's indexer with a caller tag comes before each disconnect
                // wait in this class. ButtonRestartRas writes true the same way.
                M5Dut.RasDut["exitRenrorixTh"] = false;
                M5Dut.RasDut._waitDisconnectFunc(10000, false);

                // disposeTh gets the form and an 8000 ms timeout packed in one dataDispose object.
                LibM5.ClassConnRas.dataDispose _data = new LibM5.ClassConnRas.dataDispose();
                _data.form=f;
                _data.timeoutms= 8000;
                M5Dut.RasDut.disposeTh(_data);

                dbg.Stop("FormClosing");

                // Handles are released and the dialer disposed only after disposeTh has returned.
                // The form is then closed last.
                M5Dut.RasDut.ReleaseHandles();
                if (M5Dut.RasDut.dialer != null)
                    M5Dut.RasDut.dialer.Dispose();
                _isRenrorixQuitStarted = true;
                if (f != null)
                    Safe.Form.Close(f);
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "FormRenrorix.exitRenrorixTh", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                _isRenrorixExiting = false;
            }
        }

        /// <summary>
        /// Variant of exitRenrorixTh that works on formMain instead of the form passed in. It does
        /// the RAS teardown only when RasDut reports a connection, waits 4000 ms instead of 10000,
        /// and stays silent on errors.
        /// </summary>
        private void exitRenrorixTh__(object o)
        {
            try
            {
                string _rx = "";
                string _tx = "";

                if (formMain != null)
                    Safe.Form.Hide(formMain);

                if (M5Dut != null)
                {
                    if (M5Dut.RasDut != null)
                        M5Dut.RasDut["RenrorixConverter.exitRenrorixTh"] = false;
                }
                LibM5.ClassDebug dbg = new ClassDebug(true);
                QuitRenrorixConn();
                var sw = new Stopwatch();
                sw.Reset();
                sw.Start();
                
                
                // M5Dut and RasDut are dereferenced here before the null checks below, so a null
                // there lands in the empty catch. The finally block still clears
                // _isRenrorixExiting, but the form is not closed.
                if (M5Dut.RasDut.IsConnected)
                {
                    if (M5Dut != null)
                    {
                        if (M5Dut.RasDut != null)
                             M5Dut.RasDut._waitDisconnectFunc(4000, false);
                    }

                    LibM5.ClassConnRas.dataDispose _data = new LibM5.ClassConnRas.dataDispose();
                    _data.form = formMain;
                    _data.timeoutms = 8000;

                    if (M5Dut != null)
                    {
                        if (M5Dut.RasDut != null)
                            M5Dut.RasDut.disposeTh(_data);
                    }
                    dbg.Stop("FormClosing");
                    if (M5Dut != null)
                    {
                        if (M5Dut.RasDut != null)
                             M5Dut.RasDut.ReleaseHandles();
                    }
                    if (M5Dut != null)
                    {
                        if (M5Dut.RasDut != null)
                            if (M5Dut.RasDut.dialer != null)
                                M5Dut.RasDut.dialer.Dispose();
                    }
                }
                _isRenrorixQuitStarted = true;
                if (formMain != null)
                    Safe.Form.Close(formMain);
            }

            catch (Exception ex)
            {
            }
            finally
            {
                _isRenrorixExiting = false;
            }
        }

        /// <summary>
        /// Stops the cycle communication, then sends "LTERM" through ConnM5. If that send returns
        /// false the socket is closed at once, and it is closed again afterwards either way, so the
        /// socket always ends closed. A null M5Dut or ConnM5 throws into the empty catch.
        /// </summary>
        public void QuitRenrorixConn()
        {
            try
            {
                string _rx = "";
                string _tx = "";


                if (M5Dut.ConnM5 != null)
                {
                    M5Dut.RasDut.DisconnectUdpeCicloComm();
                }
                if (!M5Dut.ConnM5.SendAsync("LTERM"))
                {
                    if (M5Dut.ConnM5 != null)
                    {
                        M5Dut.ConnM5.CloseSocket();
                    }
                }
                if (M5Dut.ConnM5 != null)
                {
                    M5Dut.ConnM5.CloseSocket();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same as QuitRenrorixConn but without the "LTERM" send: only the cycle communication is
        /// stopped and the socket closed.
        /// </summary>
        public void QuitRenrorixConn__()
        {
            try
            {
                string _rx = "";
                string _tx = "";

                if (M5Dut.ConnM5 != null)
                {
                    M5Dut.RasDut.DisconnectUdpeCicloComm();
                }

                if (M5Dut.ConnM5 != null)
                {
                    M5Dut.ConnM5.CloseSocket();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Same steps as QuitRenrorixConn__: cycle communication stopped, then the socket closed,
        /// with no "LTERM" sent.
        /// </summary>
        public void QuitRenrorixConn_ok()
        {
            try
            {
                string _rx = "";
                string _tx = "";

                if (M5Dut.ConnM5 != null)
                {
                    M5Dut.RasDut.DisconnectUdpeCicloComm();
                }

                if (M5Dut.ConnM5 != null)
                {
                    M5Dut.ConnM5.CloseSocket();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same steps as QuitRenrorixConn, including the "LTERM" send and the socket being closed
        /// in both outcomes.
        /// </summary>
        public void QuitRenrorixConn_29_09_2017()
        {
            try
            {
                string _rx = "";
                string _tx = "";

                if (M5Dut.ConnM5 != null)
                {
                    M5Dut.RasDut.DisconnectUdpeCicloComm();
                }
                if (!M5Dut.ConnM5.SendAsync("LTERM"))
                {
                    if (M5Dut.ConnM5 != null)
                    {
                        M5Dut.ConnM5.CloseSocket();
                    }
                }
                if (M5Dut.ConnM5 != null)
                {
                    M5Dut.ConnM5.CloseSocket();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Unlike GetRasBookEntries, this reads the default phonebook through GetEntryList. An
        /// empty phonebook shows a non-blocking notice that asks the user to install the driver,
        /// and the method returns "", which GetEntry turns into "USB not plugged!".
        /// </summary>
        public string GetEntrybyActiveConnection()
        {
            try
            {
                string validEntryName = "";
                string COMport = "";
                LibRasBook.ClassRasBook rasBook = new LibRasBook.ClassRasBook();
                List<LibRasBook.ClassRasBook.classEntry> _listClassEntry = new List<LibRasBook.ClassRasBook.classEntry>();
                _listClassEntry = rasBook.GetEntryList();
                if (_listClassEntry.Count == 0)
                {
                    TopMostMessageBox.ShowNoBlock("Not found any entry in " + LibRasBook.ClassRasBook.CreaPathPhonebook() + "\r\n\r\nPlease, install M5 driver.", "Attention!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    // With several active ports the choice is made by
                    // GetFirstEntryActiveByComActive. For example, active ports COM5 then COM3,
                    // against entries on COM3 and COM5, pick the COM5 entry, because the port
                    // order comes first.
                    var _listcom = new List<string>();
                    _listcom = GetListComActive();
                    if (_listcom.Count > 0)
                    {
                        COMport = _listcom[0];
                        validEntryName = GetFirstEntryActiveByComActive(_listClassEntry, _listcom, ref COMport);
                        _listcom[0] = COMport;
                    }
                }
                return validEntryName;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "FormRenrorix.GetValidEntryName", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }

        /// <summary>
        /// First asks the FTDI helper for COM ports. Only when that list is empty does it ask
        /// ClassMdmInstall for FTDI ports and keep those flagged Plugged, using their Name as the
        /// port string.
        /// </summary>
        private List<string> GetListComActive()
        {
            try
            {
                var _listcom = new List<string>();
                string _com = "";
                _listcom = LibM5.USB.FTDI_ComPorts.GetComPortList(ref _com);
                if (_listcom.Count == 0)
                {
                    var _instmdm = new ClassMdmInstall();
                    var _listFTDI = new List<ClassMdmInstall.classPortPlugged>();
                    _listFTDI = _instmdm.GetFTDIPlugged(false);
                    for (int i = 0, loopTo = _listFTDI.Count - 1; i <= loopTo; i++)
                    {
                        if (_listFTDI[i].Plugged)
                        {
                            _listcom.Add(_listFTDI[i].Name);
                        }
                    }
                }
                return _listcom;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "GetListComActive", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }

        /// <summary>
        /// The outer loop runs over the active ports and the inner one over the entries, so active
        /// port order decides the winner. The comparison ignores case, so "com3" matches "COM3",
        /// and COMport gets the entry's own spelling. With no match it returns "" and sets COMport
        /// to "". After an exception it shows a message and returns null.
        /// </summary>
        public string GetFirstEntryActiveByComActive(List<LibRasBook.ClassRasBook.classEntry> l, List<string> _listComActive, ref string COMport)
        {
            try
            {
                for (int i = 0, loopTo = _listComActive.Count - 1; i <= loopTo; i++)
                {
                    for (int j = 0, loopTo1 = l.Count - 1; j <= loopTo1; j++)
                    {
                        if (string.Compare(l[j].ComPort.ToUpper(), _listComActive[i].ToUpper()) == 0)
                        {
                            COMport = l[j].ComPort;
                            return l[j].EntryName;
                        }
                    }
                }
                COMport = "";
                return "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "GetFirstEntryActiveByComActive", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }

        /// <summary>
        /// Pool-thread body shared by both disconnect buttons. M5Dut starts the disconnect with a
        /// 6000 ms limit.
        /// </summary>
        private void _DisconnectRas(object o)
        {
            try
            {
                M5Dut.StartDisconnectRas(6000, "RenrorixConcerter._DisconnectRas");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "DisconnectRas", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Npacks is meant for classDataConv.cmds. dtms is the sleep in milliseconds at the end of
        /// every ThRead pass, connected or not.
        /// </summary>
        public int Npacks = 1;
        public int dtms = 100;
        LibCtrl.ClassLedCircle LedStatusRas;
        Label lblRasStat;
        ListBox listboxConnRas;
        Control txtPhoneBook;
        Control lblErrorRas;
        TextBox txtLogRas;
        TextBox txtlinkStat;
        Label lblDeviceIp;
        Label lblNumBytesRx;
        usrM5Display displayM5;
        Form formMain;
        LibConnectionType.ClassConnection connType;

        /// <summary>
        /// The error box for a null M5Dut does not stop the method, so CreateOjects then throws
        /// into the catch and its message. A fresh usrM5Display is made when none was given, so
        /// CreateOjects always gets a display.
        /// </summary>
        private void _thSTart(object o)
        {
            try
            {
                if (M5Dut == null)
                {
                    MessageBox.Show("Me.M5Dut Is Nothing", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                if (displayM5 == null)
                    displayM5 = new usrM5Display();
                // Uses entryName as it stands now, so GetEntry or SetEntryName must run before
                // Start for the chosen entry to be dialled.
                M5Dut.CreateOjects(entryName, LedStatusRas, lblRasStat, null, listboxConnRas, txtPhoneBook, lblErrorRas, null, displayM5, "", null, txtLogRas, null, lblDeviceIp, null, lblNumBytesRx, txtlinkStat, connType,formMain);

                // The state is set to Connecting before the handlers are attached, so a Connected
                // raised in between would not reach this class. The RasDut null check comes after
                // it has already been used.
                M5Dut.RasDut.AbilitaConnessione = true;
                M5Dut.RasDut.CambiaStato(LibM5.ClassConnRas.Stati.Connecting);
                if (M5Dut.RasDut == null)
                {
                    MessageBox.Show("Me.M5Dut.RasDut Is Nothing", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                M5Dut.RasDut.Connected += RasConnected;
                M5Dut.RasDut.Disconnected += RasdisConnected;
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "_thSTart", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Forwards RasDut's disconnect to this class's Disconnected event. Errors thrown by
        /// handlers are swallowed.
        /// </summary>
        private void RasdisConnected()
        {
            try
            {
                Disconnected?.Invoke();
            }

            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Connected is raised even if setting the IP address fails, so a handler may find
        /// RenrorixTcp.AddrIP stale.
        /// </summary>
        private void RasConnected()
        {
            try
            {
                // Copies the live address into RenrorixTcp so that SendRenrorixCmd reaches the
                // device RasDut just connected to.
                RenrorixTcp.AddrIP = M5Dut.RasDut.IpAddress;
            }
            catch (Exception ex)
            {
            }
            Connected?.Invoke();
        }
        /// <summary>
        /// _dtimeTosave is empty only before the first write, so it marks whether the log file has
        /// been created. _timestart holds the time of the last written line.
        /// </summary>
        string _dtimeTosave = "";
        DateTime _timestart;
        /// <summary>
        /// Logs the PC clock against the converter clock. The first call creates a new timestamped
        /// file under c:\temp\RenrorixDtime\ and writes a line at once. After that a line is added only
        /// when 600 s (10 minutes) have passed since the last written line.
        /// </summary>
        void SaveDtime(string rx)
        {
            try
            {
                var now = DateAndTime.Now;
                string ore = Strings.Format(now.Hour, "00") + ":" + Strings.Format(now.Minute, "00") + ":" + Strings.Format(now.Second, "00");
                if (string.Compare(_dtimeTosave, "") == 0)
                {
                    if (!Microsoft.VisualBasic.FileIO.FileSystem.DirectoryExists(@"c:\temp\RenrorixDtime\"))
                    {
                        Microsoft.VisualBasic.FileIO.FileSystem.CreateDirectory(@"c:\temp\RenrorixDtime\");
                    }
                    // The file name carries the start date and time, so each run of the log gets a
                    // new file. nf keeps that path for later appends.
                    nf = Microsoft.VisualBasic.FileIO.FileSystem.CombinePath(@"c:\temp\RenrorixDtime\", "DTIME_" + Strings.Format(now, "dd_MM_yyyy") + "_" + Strings.Format(now, "HH.mm.ss") + ".txt");
                    Microsoft.VisualBasic.FileIO.FileSystem.WriteAllText(nf, "Ora PC;Ora convertitore;diff\r\n", false);
                    _timestart = now;
                    _saveDtime(nf, now, rx);
                    _dtimeTosave = ore;
                }
                else
                {
                    if (DateTime.Compare(now, _timestart.Add(new TimeSpan(0,0,600))) >= 0)
                    {
                        _timestart = now;
                        _saveDtime(nf, now, rx);
                        _dtimeTosave = ore;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Expects the third ';' field of rx in the form Y/M/D-h:m:s, in that order, because those
        /// parts feed the DateTime constructor as year, month, day, hour, minute, second. The line
        /// holds the PC time, that field, and converter minus PC as hh:mm:ss. TimeSpan's Days are
        /// not printed, so a gap of one day and 5 s shows as 00:00:05. With fewer than three fields
        /// the whole rx is written and the difference is left empty.
        /// </summary>
        private void _saveDtime(string nf, DateTime dat, string rx)
        {
            try
            {
                string d = "";
                var spl= rx.Split(';');
                string diff = "";
                if (spl!=null && spl.Length >= 3)
                {
                    d = spl[2];
                    var spl1 = d.Split('-');
                    var spldata = spl1[0].Split('/');
                    var splore = spl1[1].Split(':');
                    DateTime dconv = new DateTime(Conversions.ToInteger(spldata[0]), Conversions.ToInteger(spldata[1]), Conversions.ToInteger(spldata[2]), Conversions.ToInteger(splore[0]), Conversions.ToInteger(splore[1]), Conversions.ToInteger(splore[2]));
                    var t = dconv.Subtract(dat);
                    diff= Strings.Format(t.Hours, "00") + ":" + Strings.Format(t.Minutes, "00") + ":" + Strings.Format(t.Seconds, "00");
                    }
                else
                {
                    d = rx;
                    diff = "";
                }
                string now = Strings.Format(dat, "dd/MM/yyyy") + " " + Strings.Format(dat, "HH:mm:ss");
                Microsoft.VisualBasic.FileIO.FileSystem.WriteAllText(nf, now + ";" + d + ";" + diff + "\r\n", true);
            }
            catch (Exception ex)
            {
            }

        }

        string nf = "";
        bool _thcicloRun = false;
        public bool LtermBeforeCLosing = false;
        /// <summary>
        /// Endless polling loop, meant for its own thread. It ends only on an exception, which
        /// shows a message box, and the finally block then clears _thcicloRun. Every pass sleeps
        /// dtms, so with the default 100 ms a connected device is asked about ten times a second.
        /// </summary>
        private void ThRead(object o)
        {
 
            try
            {
                _thcicloRun = true;
                string _rx = "";
                // The opening "---" is sent with a null classDataConv, so a Print handler must
                // accept null.
                if (Print != null)
                    Print.Invoke("---", null);
                int ripetiz = 0;
                string _dtime = "";
                DateTime dat = DateAndTime.Now;
                bool miPrimoEseguonuovo = true;
                string disc="";
                long nLoop = 0;
                var sw = new Stopwatch();
                var _chrono = new Stopwatch();
                _chrono.Reset();
                _chrono.Start();
                sw.Reset();
                sw.Start();
                while (true)
                {
                    nLoop += 1;
                    // Resets the pass counter before it can overflow. It is only shown in the "Not
                    // connected" text.
                    if (nLoop >= long.MaxValue - 2)
                        nLoop = 0;
                    if (M5Dut.RasDut.IsConnected)
                    {
                        if (EnableSocket)
                        {
                            ripetiz += 1;
                            if (miPrimoEseguonuovo)
                            {
                                miPrimoEseguonuovo = false;
                            }
                            // The second ref argument gets the reply and the fourth gets the
                            // timing string, which is stored as dtRead_ms. tick_ms is the time
                            // since the last successful reply, because sw restarts only on
                            // success.
                            if (M5Dut.SendAsyncWait(DataConv.cmdCiclo, ref _rx, null, ref _dtime))
                            {
                                DataConv.dtRead_ms = _dtime;
                                DataConv.tick_ms = Strings.Format(sw.Elapsed.TotalMilliseconds, "0");
                                sw.Reset();
                                sw.Start();
                                if (Print != null)
                                {
                                    // Decoded replies are throttled by _chrono and sent with
                                    // BeginInvoke, so the loop does not wait for the handler.
                                    // Error and "Not connected" messages use Invoke, which is
                                    // synchronous and not throttled.
                                    if (_chrono.Elapsed.TotalMilliseconds >= dtPrintDelegate_ms)
                                    {
                                        _chrono.Reset();
                                        _chrono.Start();
                                        Print.BeginInvoke(DataConv.DecodeRx(_rx), DataConv, null, null);
                                    }
                                }
                            }
                            else
                            {
                                if (Print != null)
                                    Print.Invoke("Error", DataConv);
                            }

                            // Counts every send, successful or not. For example, with nmaxCmsd = 5
                            // the socket is closed on the 5th, 10th, ... send and the counter
                            // starts again.
                            if (ripetiz >= nmaxCmsd)
                            {
                                ripetiz = 0;
                                if (nmaxCmsd> 0)
                                { 
                                    M5Dut.ConnM5.CloseSocket();
                                }
                            }
                        }
                    }
                    else
                    {
                        if (Print != null)
                            Print.Invoke("Not connected\r\n" + nLoop.ToString(), DataConv);
                    }
                        System.Threading.Thread.Sleep(dtms);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "RenrorixConverter.ThRead", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                _thcicloRun = false;
            }
        }

        /// <summary>
        /// Sends "DCVLS" and appends the PC time plus the reply to path, with the reply's commas
        /// turned into ';' so the fields line up. A failed send writes nothing.
        /// </summary>
        private void SaveDCVLS(string path)
        {
            try
            {
                string _tx = "DCVLS";
                string _rx = "";
                string _dtime = "";
                DateTime dat = DateAndTime.Now;

                if (M5Dut.SendAsyncWait(_tx, ref _rx, null, ref _dtime))
                {
                    string ore = Strings.Format(dat.Hour, "00") + ":" + Strings.Format(dat.Minute, "00") + ":" + Strings.Format(dat.Second, "00");
                    Microsoft.VisualBasic.FileIO.FileSystem.WriteAllText(path, ore + ";" + _rx.Replace(',', ';') + "\r\n", true);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// One bundle passes the command and its controls to the pool thread, because a
        /// WaitCallback takes only a single object.
        /// </summary>
        private class classDataBtn
        {
            public string cmdRenrorix = "";
            public Button btnSendCmdRenrorix;
            public Control txtRxRenrorix;
            public CheckBox chkTcpCiclo;
        }
        /// <summary>
        /// Only the checkbox is disabled here. The button is enabled again in _thSendRenrorixCmd's
        /// finally block.
        /// </summary>
        public void ButtonSendCmdRenrorix(string cmdRenrorix,Button btnSendCmdRenrorix,Control txtRxRenrorix,CheckBox chkTcpCiclo )
        {
            try
            {
                var dat = new classDataBtn();
                dat.cmdRenrorix = cmdRenrorix;
                dat.btnSendCmdRenrorix = btnSendCmdRenrorix;
                dat.txtRxRenrorix = txtRxRenrorix;
                dat.chkTcpCiclo = chkTcpCiclo;
                Safe.Control.Enabled(false,chkTcpCiclo);
                ThreadPool.QueueUserWorkItem(new WaitCallback(_thSendRenrorixCmd), dat);
            }   
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Unlike the button path, this sends through RenrorixTcp, whose address is set by RasConnected.
        /// </summary>
        public bool SendRenrorixCmd(string RenrorixCmd, ref string Rx)
        {
            try
            {
                string _tx = "";
                if (M5Dut.RasDut.IsConnected)
                {
                    if (RenrorixTcp.Send(RenrorixCmd, ref Rx, ref _tx))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    TopMostMessageBox.Show("Can't send commands", "Converter disconnected", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }
            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show(ex.Message, "SendRenrorixCmd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return false;
        }

        /// <summary>
        /// Unlike ThRead, the reply goes into _tx and the timing string into _rx, because of where
        /// they sit in the SendAsyncWait call. The box shows the reply followed by the timing, or
        /// "Error! " with whatever came back.
        /// </summary>
        private void _thSendRenrorixCmd(object o)
        {
            classDataBtn dat = null;
            try
            {
                if (o!=null)
                    dat = (classDataBtn)o;
                string _tx = "";
                string _rx = "";

                Safe.Control.Text("",dat.txtRxRenrorix);
                if (M5Dut.RasDut.IsConnected)
                {
                    if (M5Dut.SendAsyncWait(dat.cmdRenrorix, ref _tx, null, ref _rx))
                    {
                        Safe.Control.Text(_tx + " " + _rx, dat.txtRxRenrorix);
                    }
                    else
                    {
                        Safe.Control.Text("Error! " + _tx, dat.txtRxRenrorix);
                    }
                }
                else
                {
                    TopMostMessageBox.Show("Can't send commands", "Converter disconnected", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }

            }
            catch (Exception ex)
            {
                TopMostMessageBox.Show(ex.Message, "_thSendRenrorixCmd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Both controls are enabled again in every outcome. That includes the disconnected
                // case, where only a message box was shown.
                Safe.Control.Enabled(true, dat.chkTcpCiclo);
                Safe.Control.Enabled(true, dat.btnSendCmdRenrorix);
            }
        }

        /// <summary>
        /// Writes true to RasDut's indexer before the restart is queued. thRestartRas then pushes
        /// the current entryName again before it starts the restart wait.
        /// </summary>
        public void ButtonRestartRas()
        {
            try
            {
                if (M5Dut != null&& M5Dut.RasDut!=null)
                  M5Dut.RasDut["RenrorixCoverter.ButtonRestartRas"] = true;
                ThreadPool.QueueUserWorkItem(new WaitCallback(thRestartRas));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "btnRestartRas", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void thRestartRas(object o)
        {
            try
            {
                if (M5Dut != null)
                {
                    if (M5Dut.RasDut != null)
                    {
                        M5Dut.RasDut.SetEntry(entryName);
                        M5Dut.StartWaitRestartRas();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "FormRenrorix.RestartRas", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Checks both M5Dut and RasDut before it writes the indexer and queues _DisconnectRas.
        /// </summary>
        public void DisconnectRas()
        {
            try
            {
                if (M5Dut != null && M5Dut.RasDut!=null)
                {
                    M5Dut.RasDut["RenrorixCoverter.DisconnectRas"] = false;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(_DisconnectRas));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "DisconnectRas", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Checks only M5Dut before it uses RasDut's indexer. A null RasDut throws into the catch,
        /// which shows a message box.
        /// </summary>
        public void ButtonDisconnectRas()
        {
            try
            {
                if (M5Dut != null)
                {
                    M5Dut.RasDut["RenrorixCoverter.ButtonDisconnectRas"] =false;
                    ThreadPool.QueueUserWorkItem(new WaitCallback(_DisconnectRas));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "btnDisconnectRas", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Called from the ThRead worker thread, sometimes asynchronously, so a handler that
        /// updates controls must marshal to the UI thread itself.
        /// </summary>
        public delegate void PrintDel(string s, classDataConv DataConv);
        public PrintDel Print;
        /// <summary>
        /// Parsed state of the latest polling reply. Values persist between calls: a field that is
        /// missing or has no comma keeps its old value.
        /// </summary>
        public class classDataConv
        {
            public double FRVTU = 0;
            public double VTPPV = 0;
            public double FRVPC = 0;
            public double FRVPX = 0;
            public int numAlarm = 0;
            public string Alarm = "";
            public string umFRVTU = "";
            public string umVTPPV = "";
            public string umFRVPC = "";
            public string umFRVPX = "";

            private string[] _s;
            public bool misOk = false;
            public string dtRead_ms = "";
            public string tick_ms = "";
            /// <summary>
            /// Sent as one request each ThRead pass. Its five queries match the five positions
            /// DecodeRx reads.
            /// </summary>
            public string cmdCiclo = "FRVTU?;VTPPV?;FRVPC?;FRVPX?;ALARM?";

            /// <summary>
            /// Returns "---" when rx is null or its first ';' is missing or at index 0. With fewer
            /// than five parts, rx comes back unchanged. Otherwise each part that has a comma is
            /// split into unit,value at position 0 to 3, or number,text at position 4. Only parts 0
            /// and 1 reach the returned text. For example, "V,1.2;A,3;B,4;C,5;2,X" gives "1.2
            /// V\r\n3 A", and numAlarm becomes 2. A part past index 4 that has a comma clears
            /// misOk. It returns null on a parse error.
            /// </summary>
            public string DecodeRx(string rx)
            {
                try
                {
                    if (rx == null || rx.IndexOf(';') <= 0)
                    {
                        return "---";
                    }
                    _s = rx.Split(';');
                    if (_s != null)
                    {
                        if (_s.Length >= 5)
                        {
                            string ss = "";
                            for (int i = 0, loopTo = _s.Length - 1; i <= loopTo; i++)
                            {
                                if (_s[i].IndexOf(',') >= 0)
                                {
                                    var spl = _s[i].Split(',');
                                    if (spl.Length >= 2)
                                    {
                                        if (i == 0)
                                        {
                                            umFRVTU = spl[0];
                                            FRVTU = ClassConvertToDuble.ToDouble(spl[1]);
                                            misOk = true;
                                            ss = ss + spl[1] + " " + spl[0] + "\r\n";
                                        }
                                        else if (i == 1)
                                        {
                                            umVTPPV = spl[0];
                                            VTPPV = ClassConvertToDuble.ToDouble(spl[1]);
                                            ss = ss + spl[1] + " " + spl[0];
                                        }
                                        else if (i == 2)
                                        {
                                            umFRVPC = spl[0];
                                            FRVPC = ClassConvertToDuble.ToDouble(spl[1]);
                                        }
                                        else if (i == 3)
                                        {
                                            umFRVPX = spl[0];
                                            FRVPX = ClassConvertToDuble.ToDouble(spl[1]);
                                        }
                                        else if (i == 4)
                                        {
                                            numAlarm = Conversions.ToInteger(spl[0]);
                                                        Alarm = spl[1];
                                        }
                                        else
                                        {
                                            misOk = false;
                                        }
                                    }
                                }
                            }
                            return ss;
                        }
                        else
                        {
                            return rx;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                return null;
            }

            /// <summary>
            /// Repeats the three-query block npacks times with ';' only between blocks. With 2 it
            /// gives "FRVTU?;VTTPV?;DTIME?;FRVTU?;VTTPV?;DTIME?", and with 0 or less it gives "".
            /// </summary>
            public string cmds(int npacks)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    var loopTo = npacks;
                    for (int i = 1; i <= loopTo; i++)
                    {
                        sb.Append("FRVTU?;VTTPV?;DTIME?");
                        if (!(i == npacks))
                        {
                            sb.Append(';');
                        }
                    }
                    string res = sb.ToString();
                    return res;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
        }
    }
}
