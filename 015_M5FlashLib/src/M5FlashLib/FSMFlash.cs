/*
 * Drives a microcontroller board through reset pins and a serial link to read loader and firmware
 * versions, flash a new image, or only reset it, one state-machine step per call. The caller sets
 * vfUserBootModeActive, vfComPort and vfPathNameFileName, then calls sUserloaderFSMStart
 * repeatedly; it returns cfFSM_END after success and cfFSM_INIT once an error has unwound. A
 * handler returning cf_WAIT is re-run on the next call, and each transition restarts the timer and
 * receive buffer shared by WaitTimer and fReceiveData. Flashing nests fProgrammingFSM, which
 * answers each device block request with a slice of the loaded file; messages go to
 * vfFSMProgressHandle and vfFSMErrorHandle.
 */
using Microsoft.VisualBasic.CompilerServices;
using Microsoft.VisualBasic.Devices;
using Microsoft.VisualBasic;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.VisualBasic.ApplicationServices;
using M5FlashLib.My;

namespace M5FlashLib
{
    public class FSMFlash
    {

        /// <summary>
        /// Prefixed to the text of every error box built in the catch blocks, so a box can be
        /// traced to this class.
        /// </summary>
        public const string Name = "FSMFlash";


        // ---------------------------                  
        // --- Enum & Structure   ---
        // ---------------------------                   
        // FSM WAIT STATE Enum
        private const int cfWAITSTATEINRESET = 0;
        /// <summary>
        /// Delays and timeouts in milliseconds, each compared by WaitTimer with the time passed
        /// since the last StartTimer. A delay of 0, as with cfWAITSTATEINRESET, passes only once at
        /// least 1 ms has elapsed, because WaitTimer needs the elapsed time to exceed the delay,
        /// not equal it.
        /// </summary>
        private const int cfWAITSTATEOPENCOM = 100;
        /// <summary>
        /// Starting value of vfStartTimer in the constructor, before any transition has called
        /// StartTimer.
        /// </summary>
        private const int cfWAKEUPFROMRESET = 0;
        private const int cfWAITSTATETHREAD = 1;
        /// <summary>
        /// Pause taken by sTransitionFSM before every main-state change, so each transition costs
        /// at least 50 ms on top of the caller's polling interval.
        /// </summary>
        private const int cfWAITSTATEFSM = 50;
        /// <summary>
        /// Reply timeout passed to fReceiveData. Because the timer is restarted only by a
        /// transition, a whole reply must arrive within 10 s of that transition, not within 10 s of
        /// its last byte.
        /// </summary>
        private const ushort cfWAITSTATEREAD = 10000;
        private const ushort cfWAITSTATEREADHEAD = 10000;
        /// <summary>
        /// Final pause in fWaitRestartState before the run is reported as restarted.
        /// </summary>
        private const ushort cfWAITSTATERESTART = 200;
        private const ushort cfWAITSTATERESET = 100;
        /// <summary>
        /// Pause after closing the port in fCloseSerialState, before any pin state runs.
        /// </summary>
        private const ushort cfWAITSTATECLOSESERIAL = 200;
        // FSM User Boot FSM Enum
        private const ushort cfFSM_INIT = 0;
        /// <summary>
        /// Main state codes held in vfActualState and returned by sUserloaderFSMStart.
        /// sTransitionFSM takes them through a byte, so every code has to stay at or below 255.
        /// cfFSM_INIT is both the starting state and the state every error path ends in, and
        /// cfFSM_ABORT always leads to it on the next call.
        /// </summary>
        private const ushort cfFSM_USBCONN = 16;
        private const ushort cfFSM_COMBAUDRATE = 21;
        private const ushort cfFSM_OPENCOM = 24;
        private const ushort cfFSM_SELMICRO = 25;
        private const ushort cfFSM_RESET = 32;
        private const ushort cfFSM_USERBOOTMODE = 33;
        private const ushort cfFSM_LOADERVERSION = 48;
        private const ushort cfFSM_FIRMWAREVERSION = 64;
        private const ushort cfFSM_BOOTMODE = 80;
        private const ushort cfFSM_PROGRAMMING = 96;
        private const ushort cfFSM_CLOSESERIAL = 101;
        private const ushort cfFSM_RESETSWAFTERPROGRAMMING = 112;
        private const ushort cfFSM_RESETHWAFTERPROGRAMMING = 117;
        private const ushort cfFSM_SINGLECHIPMODE = 119;
        private const ushort cfFSM_WAITRESTART = 128;
        private const ushort cfFSM_ABORT = 240;
        private const ushort cfFSM_END = 255;
        // Boot ACK Confirmation code Enum
        private const byte cf_OK = 0x1;
        /// <summary>
        /// Results the step handlers give back to sUserloaderFSMStart. cf_WAIT (0) leaves the state
        /// unchanged so the same handler runs again; it is also the byte default, so a handler
        /// whose catch block sets no result returns it. cf_END and cf_FWINMEM come only from WE
        /// status replies, and cf_IDENTIFY only from a VL timeout during identification.
        /// </summary>
        private const byte cf_END = 0x10;
        private const byte cf_BOOTMODE = 0x20;
        private const byte cf_FWINMEM = 0x30;
        private const byte cf_IDENTIFY = 0x40;
        private const byte cf_ERROR = 0x80;
        private const byte cf_WAIT = 0x0;
        // Boot command define
        private const string cfFSM_LOADERVERSIONCMD = "VL";
        /// <summary>
        /// Two-character command codes, sent as ASCII in bytes 2 and 3 of a packet. A reply must
        /// echo the code the receiver expects or carry WE, the device's status reply, which
        /// fReceiveData accepts in place of any expected command.
        /// </summary>
        private const string cfFSM_FIRMWAREVERSIONCMD = "VF";
        private const string cfFSM_STARTPROGRAMMINGCMD = "WS";
        private const string cfFSM_DATAPROGRAMMINGCMD = "BS";
        private const string cfFSM_ABORTPROGRAMMINGCMD = "BA";
        private const string cfFSM_RESPPROGRAMMINGCMD = "BR";
        private const string cfFSM_DEVICERESETCMD = "RD";
        private const string cfFSM_DEVICEBOOTCMD = "RL";
        private const string cfFSM_ERRORCMD = "WE";
        // Pst Pst checksum TAB
        private ushort[] afPppChecksumTab;
        // INQUIRY BaudRate command Enum
        private const ushort cfINQ_BR_9600 = 0x60;
        /// <summary>
        /// Baud-rate codes, not bit rates. fCheckBaudRate accepts only cfINQ_BR_1500000, which is
        /// also the constructor default of vfProgrammingBaudRate; any other constant here fails the
        /// port check.
        /// </summary>
        private const ushort cfINQ_BR_19200 = 0xC0;
        private const ushort cfINQ_BR_38400 = 0x180;
        private const ushort cfINQ_BR_57600 = 0x240;
        private const ushort cfINQ_BR_76800 = 0x300;
        private const ushort cfINQ_BR_115200 = 0x480;
        private const ushort cfINQ_BR_1500000 = 0x3A98;
        // Programming State Code Enum
        private const ushort cfPRG_INIT = 0x0;
        /// <summary>
        /// States of the nested programming machine, kept in vfProgrammingState.
        /// fWaitProgrammingState reads cfPRG_INIT after a step as failure, cfPRG_END as success and
        /// any other value as still running.
        /// </summary>
        private const ushort cfPRG_REQHEADDATAPROGRAM = 0x210;
        private const ushort cfPRG_REQDATAPROGRAM = 0x212;
        private const ushort cfPRG_REQDATAPROGRAMEND = 0x220;
        private const ushort cfPRG_END = 0x2FF;
        // Programming Indices Enum
        private const ushort cfPRG_CMD_I = 0x0;
        /// <summary>
        /// Packet offsets. cfPRG_CMD_I (0) is the base from which payload is read at +4, past two
        /// length bytes and two command characters; cfPRG_ADDR_I (1) is the length MSB position
        /// during parsing; cfPRG_DATA_I - 1 gives the 4 bytes covered by the checksum of a 6-byte
        /// command.
        /// </summary>
        private const ushort cfPRG_ADDR_I = 0x1;
        private const ushort cfPRG_DATA_I = 0x5;

        // Allocate memory dimension (4 MByte)
        private const uint cfALLOCMEMORYSIZE = 4096000; // (4*1024*1000)
        /// <summary>
        /// Progress-bar positions on the 0 to 10000 scale used throughout this class: flashing
        /// starts at 1000 and is capped at 9000. cfPRG_BLOCKSIZE only serves to estimate how many
        /// block requests to expect when sizing each bar step; the device chooses the real block
        /// sizes.
        /// </summary>
        private const int cfBAR_STARTPROGR = 1000;
        private const int cfBAR_ENDPROGR = 9000;
        private const int cfPRG_BLOCKSIZE = 2048;

        // ERROR CODE
        private const ushort cfERR_NOERR = 0;
        /// <summary>
        /// Status codes carried in byte 4 of a WE reply and turned into text by sErrorMsg.
        /// fReceiveData handles 0 and cfERR_FWINMEM (3) itself, returning cf_END and cf_FWINMEM
        /// instead of an error.
        /// </summary>
        private const ushort cfERR_FILENOTFOUNT = 1;
        private const ushort cfERR_FWNOTVALID = 2;
        private const ushort cfERR_FWINMEM = 3;
        private const ushort cfERR_FILEHEADER = 4;
        private const ushort cfERR_USERABORTREC = 5;
        private const ushort cfERR_FILECORRUPTED = 6;
        private const ushort cfERR_BLOCKERASEOP = 7;
        private const ushort cfERR_BLOCKERASEVR = 8;
        private const ushort cfERR_BLOCKWRITEOP = 9;
        private const ushort cfERR_BLOCKWRITEVR = 10;
        private const ushort cfERR_ROMCRC = 11;
        private const ushort cfERR_USERABORTNOTREC = 12;

        // REMOTE PROCESSOR ERROR CODE
        private const ushort REM_PROC_ERR_OFFSET = 0x10;
        private const ushort cfERR_NOERR_RP = cfERR_NOERR;
        private const ushort cfERR_FILENOTFOUNT_RP = cfERR_FILENOTFOUNT * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_FWNOTVALID_RP = cfERR_FWNOTVALID * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_FWINMEM_RP = cfERR_FWINMEM * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_FILEHEADER_RP = cfERR_FILEHEADER * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_USERABORTREC_RP = cfERR_USERABORTREC * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_FILECORRUPTED_RP = cfERR_FILECORRUPTED * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_BLOCKERASEOP_RP = cfERR_BLOCKERASEOP * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_BLOCKERASEVR_RP = cfERR_BLOCKERASEVR * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_BLOCKWRITEOP_RP = cfERR_BLOCKWRITEOP * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_BLOCKWRITEVR_RP = cfERR_BLOCKWRITEVR * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_ROMCRC_RP = cfERR_ROMCRC * REM_PROC_ERR_OFFSET;
        private const ushort cfERR_USERABORTNOTREC_RP = cfERR_USERABORTNOTREC * REM_PROC_ERR_OFFSET;

        // Structures
        private USERBOOTPACKET vfUserBootReq;
        /// <summary>
        /// Parse state of the reply being received. fReceiveData fills Length from the first two
        /// bytes, Cmd from the next two and CheckSum from the last two; the payload itself stays in
        /// vfRxBuffer.buffer from index 4.
        /// </summary>
        private USERBOOTPACKET vfUserBootResp;
        /// <summary>
        /// Current main state. It is written by sTransitionFSM, set to cfFSM_INIT by sPrg_InitVar
        /// and forced to cfFSM_ABORT from outside the poll loop by sWriteAbort.
        /// </summary>
        public ushort vfActualState;
        public ushort FSM_status_prev;
        public ushort vfInitState;
        public ushort vfExitState;
        public ushort vfErrorState;
        public ushort vfAbortState;

        // Communications variables
        public ushort vfProgrammingBaudRate;
        /// <summary>
        /// Copied into vfCOMHandle.vfComPort by fPrg_FlashNewComCheck and passed to fBolOpenPort; a
        /// null or empty name stops the run at cfFSM_INIT.
        /// </summary>
        public string vfComPort;

        // Timer
        private int vfStartTimer;
        private int vfAutoAdjBitRateRepeat;
        /// <summary>
        /// Sequence numbers appended to the Tx and Rx log lines when VerboseEn is set; sPrg_InitVar
        /// zeroes both at the start of a run.
        /// </summary>
        private int vfTxCounter;
        private int vfRxCounter;

        // Firmware programming variables
        private string[] cf_FileTypeTable;
        private byte vfFileType;
        /// <summary>
        /// State of fProgrammingFSM. Steps change it only through sTransProgramFSM, and
        /// sPrg_InitVar puts it back to cfPRG_INIT for each run.
        /// </summary>
        private ushort vfProgrammingState;
        /// <summary>
        /// Address and length of the block most recently requested by the device; fCheckTransferEnd
        /// may shorten the length before sSendProgramData uses both.
        /// </summary>
        private PROGRAMDATASTRUCT vfProgramData;
        private uint vfProgramAddress;
        private uint vfStartAddress;
        private uint vfMemoryProgrammed;
        /// <summary>
        /// Length of the loaded file, taken from vfM5FHandle when the firmware check passes.
        /// </summary>
        public int vfApplicationSize;
        /// <summary>
        /// Amount added to the progress bar for each block request, computed in
        /// fPrg_FlashNewFwCheck from the file length.
        /// </summary>
        private int vfProgressValue;
        /// <summary>
        /// Reply timeout handed by reference to fPrg_ReqDataProgramState for the next programming
        /// reply; fProgrammingFSM sets it before each transition.
        /// </summary>
        private int vfWaitTime;

        // Class Handle
        public COMHandle vfCOMHandle;
        /// <summary>
        /// Loads and checks the firmware file; its vfFileData and vfFileLength supply the bytes and
        /// the limit used for each block.
        /// </summary>
        private M5FHandle vfM5FHandle;
        /// <summary>
        /// Assembly buffer for one incoming reply. Its index persists between calls, so
        /// fReceiveData can build a packet over several polls; every transition resets it.
        /// </summary>
        private RxBufferM5f vfRxBuffer;

        // Handle message
        private string vfStrErrorString;
        private string vfPathNameFileNameBin;
        public string vfPathNameFileName;
        /// <summary>
        /// Last error text for the caller. sPrg_InitVar clears it at the start of each run, and the
        /// step that fails overwrites it.
        /// </summary>
        public string vfFSMErrorHandle;
        /// <summary>
        /// Progress output held as a struct field. The steps write its members in place, so a
        /// caller that copies the field gets a snapshot that later steps do not update.
        /// </summary>
        public PROGRESSHANDLE vfFSMProgressHandle;
        public string[] vfCOMReport;
        public int vfCOMReportNum;

        // Run Time variables
        public bool vfBootResetMcu;     // BOOL Flag for RESET MCU indication, TRUE = RESET MCU
        public bool vfBootProgrMcu;     // BOOL Flag for ERASE and REPROGRAM MCU indication, TRUE = ERASE & PROGRAMMING MCU
        public bool vfBootIdentify;     // BOOL Flag for IDENTIFY the S/W loaded indication, TRUE = IDENTIFY the SW. currently loaded in MCU
        public eFlashModes vfUserBootModeActive; // ERASE, PROGRAMMING and RESET of the MCU are active

        // Microcontroller and loader versioning
        public enum EnumProgramCaller
        {
            TESTBENCH,    // Control sent from the Test Bench 
            RENRORIX           // Control sent from RENRORIX (Unit Test)
        }
        /// <summary>
        /// EnumProgramCaller.RENRORIX makes every pin state fail with the permission message.
        /// </summary>
        public EnumProgramCaller FlashProgramCaller; // Test Bench? Path/File Send? Unit TEST?
        /// <summary>
        /// Set from vfM5FHandle.vfProcFamilyM5f in fPrg_FlashNewFwCheck, family 0 giving false;
        /// modes that skip the file check keep the previous value. fSelMicroState hands it to
        /// sRtsIOEnable.
        /// </summary>
        public bool vfCPUSelect;           // 0 = CPU1, 1 = CPU2 selected
        private char[] vfLoaderVersion;
        private char[] vfFirmwareVersion;
        /// <summary>
        /// Product name looked up in Board.board_connect with the current Board.BoardConnected
        /// index after board detection succeeds.
        /// </summary>
        public string vfProduct;
        /// <summary>
        /// Version strings indexed by micro, 0 or 1; sPrg_InitVar empties both slots at the start
        /// of a run, and the version states fill them as replies arrive.
        /// </summary>
        public string[] vfLoaderVersionRead;
        public string[] vfFirmwareVersionRead;
        /// <summary>
        /// Which microcontroller of a two-micro board is addressed: 0 first, then 1 for the second
        /// identification round started in cfFSM_WAITRESTART. It also picks the reset mask in
        /// fUserBootModeState and the version slot written.
        /// </summary>
        public byte micro;

        // Callback function to Log/Display messages

        public COMHandle.StampaDel Stampa;



        // -------------------------
        // --- FSM runFSMFlash   ---
        // -------------------------

        // FSM Main State Function
        private void sTransitionFSM(ref byte aInqCmd)
        {
            // Moves the main machine to a new state: after the 50 ms pause it stores the state,
            // restarts the timer and resets the receive buffer, so the next handler's delays and
            // reply timeouts count from this moment. Callers send any command after this call, so
            // the reply is parsed from a fresh buffer and its timeout starts just before the send.
            try
            {
                // Serial state update
                System.Threading.Thread.Sleep(cfWAITSTATEFSM);
                // FSM state update
                vfActualState = aInqCmd;
                StartTimer();
                vfRxBuffer.sReset();
            }
            catch (Exception ex)
            {
                // Every catch block in this class builds this same text and shows it in a modal
                // message box, which holds the calling thread until the box is dismissed.
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        // FSM Main Function - State Manager 
        public ushort sUserloaderFSMStart()
        {
            // Runs one step: dispatches on vfActualState, lets that state's handler work and, on
            // cf_OK or cf_ERROR, picks the next state; on cf_WAIT nothing changes and the same
            // handler runs on the next call. Before the serial port is open an error goes straight
            // to cfFSM_INIT; after it, errors pass through cfFSM_ABORT, which costs one more call.
            // The return value is the state after the step.
            ushort sUserloaderFSMStart = default;
            ushort vCurrState;
            // temp first holds a handler result and is then reused for the next state code. It
            // starts at 0, which equals cf_WAIT; that matters in cfFSM_RESET when no board case
            // matches.
            byte temp = 0;

            try
            {
                // Init FSM
                vCurrState = vfActualState;
                switch (vCurrState)
                {
                    // Derives the three mode flags from vfUserBootModeActive. cfCOMPLETE falls to
                    // the default branch and leaves all three false, which later states read as:
                    // flash, then read the version again, reset by command and drive the pins.
                    case cfFSM_INIT:
                        // Run a check to confirm consistency of the input parameter
                        switch (vfUserBootModeActive)
                        {
                            case eFlashModes.cfPROGRAMONLY:
                                vfBootProgrMcu = true;
                                vfBootResetMcu = false;
                                vfBootIdentify = false;
                                break;
                            case eFlashModes.cfRESETONLY:
                                vfBootProgrMcu = false;
                                vfBootResetMcu = true;
                                vfBootIdentify = false;
                                break;
                            case eFlashModes.cfIDENTIFYONLY:
                                vfBootProgrMcu = false;
                                vfBootResetMcu = false;
                                vfBootIdentify = true;     // Do identify
                                break;
                            default:
                                vfBootProgrMcu = false;
                                vfBootResetMcu = false;
                                vfBootIdentify = false;
                                break;
                        }
                        // Init checks the port and, when flashing, loads the file. On success
                        // cfPROGRAMONLY jumps straight to opening the port, skipping board
                        // detection and every pin-driving state; the other modes start with
                        // detection. On failure the state stays cfFSM_INIT and vfFSMErrorHandle
                        // holds the reason.
                        if (sUserloaderFSMInit())
                        {
                            switch (vfUserBootModeActive)
                            {
                                case eFlashModes.cfPROGRAMONLY:
                                    // Open COM
                                    temp = (byte)cfFSM_OPENCOM;
                                    break;
                                case eFlashModes.cfRESETONLY:
                                    temp = (byte)cfFSM_USBCONN;
                                    break;
                                case eFlashModes.cfIDENTIFYONLY:
                                    temp = (byte)cfFSM_USBCONN;
                                    break;
                                default:
                                    temp = (byte)cfFSM_USBCONN;
                                    break;
                            }
                        }
                        else
                        {
                            // FSM error exit
                            temp = (byte)cfFSM_INIT;
                        }
                        sTransitionFSM(ref temp);
                        break;
                    // Detection fails if the port is already open or no board is found; both cases
                    // return to cfFSM_INIT before any pin is touched.
                    case cfFSM_USBCONN:
                        if (fFTDIConnState())
                        {
                            // Go toward the next FSM state - RESET State
                            temp = (byte)cfFSM_RESET;
                        }
                        else
                        {
                            // FSM error exit
                            temp = (byte)cfFSM_INIT;
                        }
                        sTransitionFSM(ref temp);
                        break;
                    case cfFSM_RESET:
                        // Drives the reset pins for the detected board: true for the first reset
                        // argument on a single-micro board, true for both on the RX21A_AND_RX64M
                        // board. A board value matching none of the cases leaves temp at 0
                        // (cf_WAIT), so the state does not change on this call.
                        switch (Board.Check_micro_board(Board.BoardConnected))
                        {
                            case Board.microOnBoard.RX21A_ONLY:
                                temp = fMicroResetState(true, false);
                                break;
                            case Board.microOnBoard.RX64M_ONLY:
                                temp = fMicroResetState(true, false);
                                break;
                            case Board.microOnBoard.RX21A_AND_RX64M:
                                temp = fMicroResetState(true, true);
                                break;
                        }
                        // cfRESETONLY never opens the port: once the pins are set it jumps to the
                        // hardware reset that leaves boot mode. Every other mode continues into
                        // user boot mode and then the serial work.
                        if (temp == cf_OK)
                        {
                            switch (vfUserBootModeActive)
                            {
                                case eFlashModes.cfCOMPLETE:
                                    temp = (byte)cfFSM_USERBOOTMODE;
                                    break;
                                case eFlashModes.cfPROGRAMONLY:
                                    temp = (byte)cfFSM_USERBOOTMODE;
                                    break;
                                case eFlashModes.cfRESETONLY:
                                    temp = (byte)cfFSM_RESETHWAFTERPROGRAMMING;
                                    break;
                                case eFlashModes.cfIDENTIFYONLY:
                                    temp = (byte)cfFSM_USERBOOTMODE;
                                    break;
                                default:
                                    temp = (byte)cfFSM_RESETHWAFTERPROGRAMMING;
                                    break;
                            }
                            sTransitionFSM(ref temp);
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_INIT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // Writes the boot-mode pin mask for the micro chosen by the micro field;
                    // passing the field by reference lets the same value choose the pin on the
                    // second identification round.
                    case cfFSM_USERBOOTMODE:
                        temp = fUserBootModeState(ref micro);
                        if (temp == cf_OK)
                        {
                            // Go toward the next FSM state - OpenCOM State
                            temp = (byte)cfFSM_OPENCOM;
                            sTransitionFSM(ref temp);
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_INIT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // The port is opened only here; failures still go to cfFSM_INIT because no
                    // command has been sent yet.
                    case cfFSM_OPENCOM:
                        // Open Selected Serial port
                        temp = fOpenComState();
                        if (temp == cf_OK)
                        {
                            // New Sel Microcontroller
                            temp = (byte)cfFSM_SELMICRO;
                            sTransitionFSM(ref temp);
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_INIT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // Once the micro line is set, the serial input is cleared, the state moves to
                    // cfFSM_LOADERVERSION and VL is sent, in that order, so the VL reply lands in
                    // an empty buffer with a timeout that starts at the transition.
                    case cfFSM_SELMICRO:
                        temp = fSelMicroState();
                        if (temp == cf_OK)
                        {
                            // Go toward the next FSM state - Loader version State
                            vfCOMHandle.ResetInbuff();
                            temp = (byte)cfFSM_LOADERVERSION;
                            sTransitionFSM(ref temp);
                            // Send commands
                            string _temp = cfFSM_LOADERVERSIONCMD;
                            sSendCommand(ref _temp);
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_ABORT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // cf_IDENTIFY means no VL reply arrived while identifying; the run then skips
                    // the firmware query and goes to close the port. A normal reply moves on and
                    // asks for the firmware version with VF.
                    case cfFSM_LOADERVERSION:
                        
                        temp = fLoaderVersionState();
                        if (temp == cf_OK)
                        {
                            // Send commands
                            vfCOMHandle.ResetInbuff();
                            temp = (byte)cfFSM_FIRMWAREVERSION;
                            sTransitionFSM(ref temp);
                            string _temp = cfFSM_FIRMWAREVERSIONCMD;
                            sSendCommand(ref _temp);
                        }
                        else if (temp == cf_IDENTIFY)
                        {
                            vfCOMHandle.ResetInbuff();
                            temp = (byte)cfFSM_CLOSESERIAL;
                            sTransitionFSM(ref temp);
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_ABORT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // Flashing modes, with neither the reset nor the identify flag set, go on to
                    // programming. Otherwise RD asks the device to reset itself; this branch is
                    // also the one taken after programming, because cfFSM_PROGRAMMING sets
                    // vfBootIdentify before coming back here.
                    case cfFSM_FIRMWAREVERSION:
                        temp = fFirmwareVersionState();
                        if (temp == cf_OK)
                        {
                            // Boot Loader selected
                            if (!vfBootResetMcu & !vfBootIdentify)
                            {
                                // Go toward the next FSM state - Programming State
                                vfCOMHandle.ResetInbuff();
                                temp = (byte)cfFSM_PROGRAMMING;
                                sTransitionFSM(ref temp);
                            }
                            else
                            {
                                vfCOMHandle.ResetInbuff();
                                // Go toward the next FSM state - Wait Reset Sw State
                                temp = (byte)cfFSM_RESETSWAFTERPROGRAMMING;
                                sTransitionFSM(ref temp);
                                // Send commands
                                string _temp = cfFSM_DEVICERESETCMD;
                                sSendCommand(ref _temp);
                            }
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_ABORT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // Waits for an RL reply whose first payload byte is 0xFF and ends the run when
                    // it arrives.
                    case cfFSM_BOOTMODE:
                        temp = fMicroBootModeState();
                        if (temp == cf_OK)
                        {
                            // FSM exit
                            temp = (byte)cfFSM_END;
                            sTransitionFSM(ref temp);
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_ABORT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // Each call advances the nested programming machine by one step. On completion
                    // vfBootIdentify is set and VF is sent again, so the newly written version is
                    // reported and the next pass through cfFSM_FIRMWAREVERSION takes the
                    // software-reset branch.
                    case cfFSM_PROGRAMMING:
                        temp = (byte)fWaitProgrammingState();
                        if (temp == cf_OK)
                        {
                            vfBootIdentify = true;
                            vfCOMHandle.ResetInbuff();
                            // Go toward the next FSM state - Firmware version State
                            temp = (byte)cfFSM_FIRMWAREVERSION;
                            sTransitionFSM(ref temp);
                            string _temp = cfFSM_FIRMWAREVERSIONCMD;
                            sSendCommand(ref _temp);
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_ABORT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // Waits for the device's answer to the RD command sent on entry; only then is
                    // the port closed.
                    case cfFSM_RESETSWAFTERPROGRAMMING:
                        temp = fMicroResetSwAfterProgrState();
                        if (temp == cf_OK)
                        {
                            // Go to FSM CLOSE state
                            temp = (byte)cfFSM_CLOSESERIAL;
                            sTransitionFSM(ref temp);
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_ABORT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // After the port is closed, runs with both vfBootProgrMcu and vfBootResetMcu
                    // false, which are cfCOMPLETE and cfIDENTIFYONLY, go on to drive the pins out
                    // of boot mode; cfPROGRAMONLY goes straight to the final pause without
                    // touching any pin.
                    case cfFSM_CLOSESERIAL:
                        temp = fCloseSerialState();
                        if (temp == cf_OK)
                        {
                            // Condition in which the reset of the microcontroller through the Fast Test Serial 
                            // Transmit command must be sent to the micro to exit from boot mode
                            if (!vfBootProgrMcu & !vfBootResetMcu)
                            {
                                // Go toward the next FSM state 
                                temp = (byte)cfFSM_RESETHWAFTERPROGRAMMING;
                                sTransitionFSM(ref temp);
                            }
                            else
                            {
                                // FSM exit
                                temp = (byte)cfFSM_WAITRESTART;
                                sTransitionFSM(ref temp);
                            }
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_ABORT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // The two pin writes after a run happen in a fixed order: this reset write
                    // first, then the single-chip write, each with its own wait.
                    case cfFSM_RESETHWAFTERPROGRAMMING:
                        temp = fMicroResetHwAfterProgrState();
                        if (temp == cf_OK)
                        {
                            // Go toward the next FSM state 
                            temp = (byte)cfFSM_SINGLECHIPMODE;
                            sTransitionFSM(ref temp);
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_ABORT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    case cfFSM_SINGLECHIPMODE:
                        temp = fMicroSingleChipModeState();
                        if (temp == cf_OK)
                        {
                            // FSM exit
                            temp = (byte)cfFSM_WAITRESTART;
                            sTransitionFSM(ref temp);
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_ABORT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // When identifying on the RX21A_AND_RX64M board, the first pass appends a
                    // heading, sets micro to 1 and re-enters cfFSM_RESET, so the whole
                    // identification runs again for the second micro; the second pass, with micro
                    // at 1, ends the run. Every other mode ends after one pause.
                    case cfFSM_WAITRESTART:
                        temp = fWaitRestartState();

                        if (temp == cf_OK)
                        {
                            if (vfUserBootModeActive == eFlashModes.cfIDENTIFYONLY)
                            {
                                // do a second round for 21a_64m board
                                if (micro == 0 & Board.Check_micro_board(Board.BoardConnected) == Board.microOnBoard.RX21A_AND_RX64M)
                                {
                                    vfFSMProgressHandle.ProgressStr = vfFSMProgressHandle.ProgressStr + "\r\nIdentification micro 2\r\n";
                                    vfFSMProgressHandle.ProgressBar = 10000;
                                    vfFSMProgressHandle.Verbose = false;
                                    micro = 1;
                                    temp = (byte)cfFSM_RESET;
                                    sTransitionFSM(ref temp);
                                }
                                else
                                {
                                    // FSM exit
                                    temp = (byte)cfFSM_END;
                                    sTransitionFSM(ref temp);
                                }
                            }
                            else
                            {
                                // FSM exit
                                temp = (byte)cfFSM_END;
                                sTransitionFSM(ref temp);
                            }
                        }
                        else if (temp == cf_ERROR)
                        {
                            // FSM exit for general error
                            temp = (byte)cfFSM_ABORT;
                            sTransitionFSM(ref temp);
                        }
                        break;
                    // An abort, whether from an error or from sWriteAbort, returns to cfFSM_INIT
                    // on the next call; this step does not close the port.
                    case cfFSM_ABORT:
                        temp = (byte)cfFSM_INIT;
                        sTransitionFSM(ref temp);
                        break;
                    // Any state code without a case, such as cfFSM_COMBAUDRATE, is reported as a
                    // software problem and the machine restarts from cfFSM_INIT.
                    default:
                        vfFSMErrorHandle = "Software problem! Developer, what did you do?";
                        temp = (byte)cfFSM_INIT;
                        sTransitionFSM(ref temp);
                        break;
                }
                // The returned state is the one after this step's transition, or the unchanged one
                // if the handler asked to wait.
                sUserloaderFSMStart = vfActualState;

            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                // After an exception the current state is returned unchanged, so the same step
                // runs again on the next call.
                sUserloaderFSMStart = vfActualState;
            }

            return sUserloaderFSMStart;
        }

        // Close Serial
        public void sUserloaderCloseSerial()
        {
            // Closes the port through vfCOMHandle; fCloseSerialState calls it, the owner may too,
            // and nothing happens when no handle was given.
            try
            {
                if (vfCOMHandle != null)
                {
                    vfCOMHandle.sCloseSerialPort();
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        public void sUserloaderKillSerial()
        {
            // Same null guard as sUserloaderCloseSerial, but asks the handle to kill the port
            // instead of closing it.
            try
            {
                if (vfCOMHandle != null)
                {
                    vfCOMHandle.sKillSerialPort();
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        // Software component init function
        private bool sUserloaderFSMInit()
        {
            bool sUserloaderFSMInit;

            // Resets run state, then validates the port name and baud code; the firmware file is
            // loaded only when neither vfBootResetMcu nor vfBootIdentify is set, which is why the
            // flags are derived before this call. Any failure returns false with the reason in
            // vfFSMErrorHandle, and the caller stays in cfFSM_INIT.
            try
            {
                // Variable initialization
                sPrg_InitVar();
                // Run Check function on Serial COM selected till OK
                if (!fPrg_FlashNewComCheck())
                {
                    sUserloaderFSMInit = false;
                    return sUserloaderFSMInit;
                }
                // Run Check function on New Firmware selected till OK if there is FW FLASH to do
                if (!vfBootResetMcu & !vfBootIdentify)
                {
                    if (!fPrg_FlashNewFwCheck())
                    {
                        sUserloaderFSMInit = false;
                        return sUserloaderFSMInit;
                    }
                }

                sUserloaderFSMInit = true;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                sUserloaderFSMInit = false;
            }

            return sUserloaderFSMInit;
        }

        // M5F-FSM variables init
        // 
        // This function init all the variabls the FSM and the support library M5FHandle need to run properly
        //
        public void sPrg_InitVar()
        {
            // Clears per-run state: error text, progress, counters, both state machines and the
            // version slots of both micros. It also refills the checksum table, which has to be
            // loaded before fCheckSumCalc runs. The mode flags are not touched here.
            try
            {
                // Initialize Error variable
                vfFSMErrorHandle = "";
                // Initialize FSM Progress
                vfFSMProgressHandle.ProgressStr = "";
                vfFSMProgressHandle.ProgressBar = 0;
                vfFSMProgressHandle.Verbose = false;
                // Create the PPP checksum tab
                sPppLoadChecksumTab();
                // FSM variables
                vfActualState = cfFSM_INIT;
                vfProgrammingState = cfPRG_INIT;
                vfTxCounter = 0;
                vfRxCounter = 0;
                // Uload variable init
                vfLoaderVersionRead[0] = "";
                vfFirmwareVersionRead[0] = "";
                vfLoaderVersionRead[1] = "";
                vfFirmwareVersionRead[1] = "";
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        // This function check the COM port target for the proper connection
        public bool fPrg_FlashNewComCheck()
        {
            bool fPrg_FlashNewComCheck;

            // Copies the chosen port into vfCOMHandle and sets Board.BoardConnected before any
            // detection, then checks that a port was named and that the baud code is accepted.
            try
            {
                // Define from callback to class vfCOMHandle.vfComPort/vfProgrammingBaudRate

                vfCOMHandle.vfComPort = vfComPort;
                Board.BoardConnected = 15; // Check no board connected

                // Check COM selection
                if (Operators.CompareString(vfCOMHandle.vfComPort, null, false) == 0)
                {
                    vfFSMErrorHandle = "COM port not selected";
                    fPrg_FlashNewComCheck = false;
                    return fPrg_FlashNewComCheck;
                }
                // Check baud rate value
                vfCOMHandle.NewBaudRateValue = vfProgrammingBaudRate;
                if (!fCheckBaudRate())
                {
                    vfFSMErrorHandle = "New bit rate selection - Baud rate value error";
                    fPrg_FlashNewComCheck = false;
                    return fPrg_FlashNewComCheck;
                }
                fPrg_FlashNewComCheck = true;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fPrg_FlashNewComCheck = false;
            }


            return fPrg_FlashNewComCheck;
        }

        // This function check the new firmware target for proper programming
        public bool fPrg_FlashNewFwCheck()
        {
            // Call M5FHandle function for checking FILE parameter *.BIN or *.M5F
            // Define from callback to class vfM5FHandle.vfPathNameFileName

            bool fPrg_FlashNewFwCheck;
            try
            {
                // The same null-or-empty rule applies to the file path, checked before the file
                // handler is called.
                if (Operators.CompareString(vfPathNameFileName, null, false) == 0)
                {
                    vfFSMErrorHandle = "Name file or path file error";
                    fPrg_FlashNewFwCheck = false;
                    return fPrg_FlashNewFwCheck;
                }
                vfM5FHandle.vfPathNameFileName = vfPathNameFileName;
                // M5FHandleMain does the loading and validation; its own error text is passed on
                // unchanged when it fails.
                if (!vfM5FHandle.M5FHandleMain())
                {
                    vfFSMErrorHandle = vfM5FHandle.vfM5FErrorHandle;
                    fPrg_FlashNewFwCheck = false;
                    return fPrg_FlashNewFwCheck;
                }

                // Define firmware type
                vfFileType = vfM5FHandle.vfFileType;
                // Processor family 0 selects false, any other family true; fSelMicroState later
                // applies the choice to the micro selection line.
                if (vfM5FHandle.vfProcFamilyM5f == 0)
                {
                    vfCPUSelect = false;
                }
                else
                {
                    vfCPUSelect = true;
                }
                // Compute Progress bar value 8000 is final value, pump up to have a slower bar
                vfApplicationSize = (int)vfM5FHandle.vfFileLength;
                int divisore = (int)Math.Round(vfM5FHandle.vfFileLength / (double)cfPRG_BLOCKSIZE);
                vfProgressValue = checked((int)Math.Round(8000d / divisore));

                vfFSMProgressHandle.ColorTxt = Color.Black;
                // Replaces any earlier progress text with the load result and the board name from
                // the file, and moves the bar to 100.
                vfFSMProgressHandle.ProgressStr = "Loading File..      SUCCESS\r\n" + "\r\n" + "Firmware for Board: " + vfM5FHandle.vfCardM5f + "\r\n";
                vfFSMProgressHandle.Verbose = true;
                vfFSMProgressHandle.ProgressBar = cfWAITSTATEOPENCOM;
                fPrg_FlashNewFwCheck = true;

            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fPrg_FlashNewFwCheck = false;
            }

            return fPrg_FlashNewFwCheck;
        }

        // This function check the connection of the micro to the PC getting the COM port
        private bool fFTDIConnState()
        {
            bool fFTDIConnState;

            try
            {
                // Refuses to run while the port is already open, then detects the board; on
                // success it records the product name using the current Board.BoardConnected index
                // and moves the bar to 200.
                if (vfCOMHandle.vfBolConnOpen)
                {
                    vfFSMErrorHandle = ("The " + vfCOMHandle.vfComPort) + " is already opened";
                    fFTDIConnState = false;
                    return fFTDIConnState;
                }
                // Detect and connect the dev card
                if (vfCOMHandle.sFTDICardDetect())
                {
                    // Table MICROCONTROLLER BOARD from 0 INTEGER to n INTEGER
                    vfProduct = Board.board_connect[(int)Board.BoardConnected].Product;
                    vfFSMProgressHandle.ProgressStr = vfCOMHandle.vfCOMProgressHandle + " connected  --> OK";
                    vfFSMProgressHandle.ProgressBar = 200;
                    vfFSMProgressHandle.Verbose = false;
                    fFTDIConnState = true;
                }
                else
                {
                    vfFSMErrorHandle = vfCOMHandle.vfCOMErrorHandle;
                    fFTDIConnState = false;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fFTDIConnState = false;
            }

            return fFTDIConnState;
        }

        // This function handles the uC reset state
        private byte fMicroResetState(bool Reset1, bool Reset2)
        {
            byte fMicroResetState = default;

            // Writes one mask to the board control pins: reset bits chosen by the two arguments,
            // the fMDMask bit set and the fPC7Mask bit cleared. The mask is written again on every
            // call until the delay has passed, then the step reports cf_OK; a failed write reports
            // cf_ERROR. An exception leaves the result at 0, cf_WAIT, so the step is retried.
            try
            {
                // New checker for exclusion of fw update w/ RENRORIX
                // Allow test bench to talk to PGM_RENRORIX,RESET_RENRORIX pin and RESET pin
                if (FlashProgramCaller == EnumProgramCaller.RENRORIX)
                {
                    // A caller of EnumProgramCaller.RENRORIX may not drive the pins. Every pin state
                    // fails this way, so only PROGRAMONLY, which visits none of them, can complete
                    // for that caller.
                    vfFSMErrorHandle = " Permission denied: RENRORIX is not authorized to set up FTDI pins";
                    return cf_ERROR;
                }
                else
                {
                    // MICRO RESET ACTIVATION THROUGH RESET PIN LOW,
                    // BUT MICRO IN REAL CONDITION REMAINS IN USERBOOT MODE WAITING FOR CMD

                    // Build of the Mask for the FTDI SetBoldMode bit
                    byte ByteMask = 0x00;
                    ByteMask |= vfCOMHandle.fReset_1_Mask(Reset1);  // RESET PIN 38
                    ByteMask |= vfCOMHandle.fReset_2_Mask(Reset2);  // TEST BENCH RESET PIN 31

                    // Add the MD = 1 USER BOOT MODE to the MASK
                    ByteMask |= vfCOMHandle.fMDMask(true);

                    // Add PM07 to the MASK
                    ByteMask |= vfCOMHandle.fPC7Mask(false);


                    // Set the Bit Mode
                    if (!vfCOMHandle.sFTDICBusCtrl(ByteMask, "fMicroResetState"))
                    {
                        vfFSMErrorHandle = vfCOMHandle.vfCOMErrorHandle;
                        fMicroResetState = cf_ERROR;
                        return fMicroResetState;
                    }

                    // Waiting a while
                    int vDelay = cfWAITSTATEINRESET;
                    // With a delay of 0 this passes as soon as the tick count has moved on since
                    // the transition; until then the mask is rewritten on each call.
                    if (!WaitTimer(ref vDelay))
                    {
                        fMicroResetState = cf_WAIT;
                        return fMicroResetState;
                    }

                    // Progress bar and message update
                    vfFSMProgressHandle.ProgressStr = "Reset MCU       --> OK";
                    vfFSMProgressHandle.ProgressBar = 300;
                    vfFSMProgressHandle.Verbose = false;

                    fMicroResetState = cf_OK;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }

            return fMicroResetState;
        }

        // This function handles the uC user boot mode state
        private byte fUserBootModeState(ref byte micro)
        {
            byte fUserBootModeState = default;
            // Writes the mask for one micro with the fMDMask bit set. Single-micro boards use the
            // fixed pair false for the first reset helper and true for the second; on the
            // two-micro board micro 0 uses the same pair, micro 1 the swapped pair, and any other
            // value false for both. Unlike fMicroResetState, which passes true to both on that
            // board, at most one argument is true here.
            try
            {
                // New checker for exclusion of fw update w/ RENRORIX
                // Allow test bench to talk to PGM_RENRORIX,RESET_RENRORIX pin and RESET pin
                if (FlashProgramCaller == EnumProgramCaller.RENRORIX)
                {
                    vfFSMErrorHandle = " Permission denied: RENRORIX is not authorized to set up FTDI pins";
                    return cf_ERROR;
                }
                else
                {
                    // MICRO RESET DEACTIVATION THROUGH RESET PIN HIGH
                    // Build of the Mask for the FTDI SetBoldMode bit
                    byte ByteMask = 0x00;
                    Board.microOnBoard micro_selected = Board.Check_micro_board(Board.BoardConnected);

                    switch (micro_selected)
                    {
                        case Board.microOnBoard.RX21A_ONLY:
                            ByteMask |= vfCOMHandle.fReset_1_Mask(false);  // TEST BENCH RESET PIN 31 OFF AR BIT ON
                            ByteMask |= vfCOMHandle.fReset_2_Mask(true); // RESET PIN 38 OFF AR BIT OFF
                            break;

                        case Board.microOnBoard.RX64M_ONLY:
                            ByteMask |= vfCOMHandle.fReset_1_Mask(false);  // TEST BENCH RESET PIN 31 OFF AR BIT ON
                            ByteMask |= vfCOMHandle.fReset_2_Mask(true); // RESET PIN 38 OFF AR BIT OFF
                            break;

                        case Board.microOnBoard.RX21A_AND_RX64M:
                            if (micro == 0)
                            {
                                // Reset of 21a micro
                                ByteMask |= vfCOMHandle.fReset_1_Mask(false);  // RESET PIN 38 OFF AR BIT ON
                                ByteMask |= vfCOMHandle.fReset_2_Mask(true); // RESET PIN 31 OFF AR BIT OFF
                            }
                            else
                                if (micro == 1)
                            {
                                // Reset of 64m micro
                                ByteMask |= vfCOMHandle.fReset_1_Mask(true);  // RESET PIN 38 OFF AR BIT ON
                                ByteMask |= vfCOMHandle.fReset_2_Mask(false); // RESET PIN 31 OFF AR BIT OFF
                            }
                            else
                            {
                                // No reset of any micro
                                ByteMask |= vfCOMHandle.fReset_1_Mask(false);  // RESET PIN 38 OFF AR BIT ON
                                ByteMask |= vfCOMHandle.fReset_2_Mask(false); // RESET PIN 31 OFF AR BIT OFF
                            }
                            break;

                        // Boards outside the three known layouts fail here, whereas cfFSM_RESET
                        // leaves such a board waiting in its state.
                        default:
                            vfFSMErrorHandle = "Invalid selection - uC doesn't exist";
                            fUserBootModeState = cf_ERROR;
                            return fUserBootModeState;
                                                        
                    }
                    // Add the MD = 1 USER BOOT MODE to the MASK
                    ByteMask |= vfCOMHandle.fMDMask(true);

                    // Add PM07 to the MASK
                    ByteMask |= vfCOMHandle.fPC7Mask(false);
                    
                    
                    // Set the Bit Mode
                    if (!vfCOMHandle.sFTDICBusCtrl(ByteMask, "fUserBootModeState"))
                    {
                        vfFSMErrorHandle = vfCOMHandle.vfCOMErrorHandle;
                        fUserBootModeState = cf_ERROR;
                        return fUserBootModeState;
                    }

                    // Waiting a while
                    int vDelay = cfWAITSTATEINRESET;
                    // As in fMicroResetState, the mask is written again on each call until the
                    // zero delay has passed.
                    if (!WaitTimer(ref vDelay))
                    {
                        fUserBootModeState = cf_WAIT;
                        return fUserBootModeState;
                    }

                    // Progress bar and message update
                    vfFSMProgressHandle.ProgressStr = "MCU active      --> OK";
                    vfFSMProgressHandle.Verbose = false;
                    vfFSMProgressHandle.ProgressBar = 400;

                    fUserBootModeState = cf_OK;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }

            return fUserBootModeState;
        }

        // This function manage the open and the timeout wait of the COM port open
        private byte fOpenComState()
        {
            byte fOpenComState;

            // Opens the port at the literal rate 1500000; vfProgrammingBaudRate is only checked by
            // fCheckBaudRate and is not passed here. The open call repeats on every poll until the
            // 100 ms delay has passed.
            try
            {
                // Open the Serial port selected.
                if (!vfCOMHandle.fBolOpenPort(vfComPort, 1500000))
                {
                    vfFSMErrorHandle = "The COM is closed - COM Closed Error";
                    fOpenComState = cf_ERROR;
                    return fOpenComState;
                }
                // Waiting a while
                int vDelay = cfWAITSTATEOPENCOM;
                if (!WaitTimer(ref vDelay))
                {
                    fOpenComState = cf_WAIT;
                    return fOpenComState;
                }

                // Progress bar and message update
                vfFSMProgressHandle.ProgressStr = "Open COM        --> OK";
                vfFSMProgressHandle.Verbose = false;
                vfFSMProgressHandle.ProgressBar = 800;

                fOpenComState = cf_OK;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fOpenComState = cf_ERROR;
            }

            return fOpenComState;
        }

        // This function manage the uC selection state
        private byte fSelMicroState()
        {
            int vDelay;

            byte fSelMicroState;

            // Applies vfCPUSelect to the line that picks the micro, then waits 100 ms; the call
            // repeats on each poll during the wait. The step returns cf_ERROR only when an
            // exception is thrown.
            try
            {
                // Micro SELECTION Prog/Main

                vfCOMHandle.sRtsIOEnable(ref vfCPUSelect);

                // Waiting a while
                vDelay = cfWAITSTATEOPENCOM;
                if (!WaitTimer(ref vDelay))
                {
                    fSelMicroState = cf_WAIT;
                    return fSelMicroState;
                }

                // Progress bar and message update
                vfFSMProgressHandle.ProgressStr = "Selected Micro  --> OK";
                vfFSMProgressHandle.Verbose = false;
                vfFSMProgressHandle.ProgressBar = 850;

                fSelMicroState = cf_OK;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fSelMicroState = cf_ERROR;
            }

            return fSelMicroState;
        }

        // This function manage the uC Boot mode state
        private byte fMicroBootModeState()
        {
            byte fMicroBootModeState = default;

            // Waits for the RL reply; success needs the first payload byte, buffer index 4, to be
            // 0xFF. Only cf_OK and cf_ERROR from fReceiveData are acted on; every other result,
            // including cf_END, ends as cf_WAIT.
            try
            {
                // User Boot mode response with F255 expected
                string vCmd = cfFSM_DEVICEBOOTCMD;
                int vDelay = cfWAITSTATEREADHEAD;
                var data = fReceiveData(ref vCmd, ref vDelay);
                if (data == cf_OK)
                {
                    // Check if data is 255
                    if (vfRxBuffer.buffer[cfPRG_CMD_I + 4] == 0xFF)
                    {
                        // Progress bar and message update
                        vfFSMProgressHandle.ProgressStr = "Boot Mode --> OK";
                        vfFSMProgressHandle.Verbose = true;
                        vfFSMProgressHandle.ProgressBar = 9100;
                        fMicroBootModeState = cf_OK;
                        return fMicroBootModeState;
                    }
                    else
                    {
                        vfFSMErrorHandle = "Data is not 0xFF - Reset Device Error";
                        fMicroBootModeState = cf_ERROR;
                        return fMicroBootModeState;
                    }
                }
                if (data == cf_ERROR)
                {
                    fMicroBootModeState = cf_ERROR;
                    return fMicroBootModeState;
                }
                fMicroBootModeState = cf_WAIT;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }

            return fMicroBootModeState;
        }

        // This function manage the Software Reset Micro after the programming is completed
        private byte fMicroResetSwAfterProgrState()
        {
            byte fMicroResetSwAfterProgrState = default;

            // Reads the RD reply. Payload byte 0 means the device accepted the reset; 0xFF is
            // accepted only while vfBootIdentify is set; any other value fails with the same text.
            // As with the other reply readers, results other than cf_OK and cf_ERROR become
            // cf_WAIT.
            try
            {
                string vCmd = cfFSM_DEVICERESETCMD;
                int vDelay = cfWAITSTATEREADHEAD;
                var data = fReceiveData(ref vCmd, ref vDelay);
                if (data == cf_OK)
                {
                    byte _data = vfRxBuffer.buffer[cfPRG_CMD_I + 4];
                    switch (_data)
                    {
                        case 0:
                            // Progress bar and message update
                            vfFSMProgressHandle.ProgressStr = "Reset Software    --> OK";
                            vfFSMProgressHandle.Verbose = false;
                            vfFSMProgressHandle.ProgressBar = 9100;
                            fMicroResetSwAfterProgrState = cf_OK;
                            return fMicroResetSwAfterProgrState;
                        case 0xFF:
                            if (vfBootIdentify)
                            {
                                // Progress bar and message update
                                vfFSMProgressHandle.ProgressStr = "Reset Software    --> OK";
                                vfFSMProgressHandle.Verbose = false;
                                vfFSMProgressHandle.ProgressBar = 9100;
                                fMicroResetSwAfterProgrState = cf_OK;
                                return fMicroResetSwAfterProgrState;
                            }
                            else
                            {
                                vfFSMErrorHandle = "Data is not 0 - Reset Device Error";
                                fMicroResetSwAfterProgrState = cf_ERROR;
                                return fMicroResetSwAfterProgrState;
                            }
                        default:
                            vfFSMErrorHandle = "Data is not 0 - Reset Device Error";
                            fMicroResetSwAfterProgrState = cf_ERROR;
                            return fMicroResetSwAfterProgrState;
                    }                    
                }
                else if(data == cf_ERROR)
                {
                    fMicroResetSwAfterProgrState = cf_ERROR;
                    return fMicroResetSwAfterProgrState;
                }
                fMicroResetSwAfterProgrState = cf_WAIT;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }

            return fMicroResetSwAfterProgrState;
        }

        // This function manage the Close serial state
        private byte fCloseSerialState()
        {
            int vDelay;
            byte fCloseSerialState;

            // Closes the port, then waits 200 ms before reporting cf_OK; the close call repeats on
            // each poll during the wait, and any pin state that follows runs only after it.
            try
            {
                // New function for closing the serial port before reset the micro
                sUserloaderCloseSerial();

                // Waiting a while
                vDelay = cfWAITSTATECLOSESERIAL;
                if (!WaitTimer(ref vDelay))
                {
                    fCloseSerialState = cf_WAIT;
                    return fCloseSerialState;
                }

                // Progress bar and message update
                vfFSMProgressHandle.ProgressStr = "Close serial port --> OK";
                vfFSMProgressHandle.ProgressBar = 9300;
                vfFSMProgressHandle.Verbose = false;

                fCloseSerialState = cf_OK;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fCloseSerialState = cf_ERROR;
            }

            return fCloseSerialState;
        }

        // This function manage the uC reset state after the programming toward the user program mode
        private byte fMicroResetHwAfterProgrState()
        {
            byte fMicroResetHwAfterProgrState = default;

            // Writes the mask with true for both reset helpers and the fMDMask bit cleared; the
            // next state keeps that bit cleared and passes false to both, so the reset level
            // changes after normal mode is already selected. A caller of
            // EnumProgramCaller.RENRORIX fails here as in the other pin states.
            try
            {
                // New checker for exclusion of fw update w/ RENRORIX
                // Allow test bench to talk to PGM_RENRORIX,RESET_RENRORIX pin and RESET pin
                if (FlashProgramCaller == EnumProgramCaller.RENRORIX)
                {
                    vfFSMErrorHandle = " Permission denied: RENRORIX is not authorized to set up FTDI pins";
                    return cf_ERROR;
                }
                else
                {
                    // Build of the Mask for the FTDI SetBoldMode bit
                    byte ByteMask = 0x00;
                    ByteMask |= vfCOMHandle.fReset_1_Mask(true);  // Reset state for in-circuit-jumper
                    ByteMask |= vfCOMHandle.fReset_2_Mask(true);  // Reset state for tb reset pin
                    // Add the MD = 0 NORMAL MODE to the MASK
                    ByteMask |= vfCOMHandle.fMDMask(false);

                    // Add PM07 to the MASK
                    ByteMask |= vfCOMHandle.fPC7Mask(false);

                    // Set the Bit Mode
                    if (!vfCOMHandle.sFTDICBusCtrl(ByteMask, "fMicroResetHwAfterProgrState"))
                    {
                        vfFSMErrorHandle = vfCOMHandle.vfCOMErrorHandle;
                        fMicroResetHwAfterProgrState = cf_ERROR;
                        return fMicroResetHwAfterProgrState;
                    }

                    // Waiting a while
                    int vDelay = cfWAITSTATEINRESET;
                    // The mask is rewritten on each call until the zero delay has passed, as in
                    // the other pin states.
                    if (!WaitTimer(ref vDelay))
                    {
                        fMicroResetHwAfterProgrState = cf_WAIT;
                        return fMicroResetHwAfterProgrState;
                    }
                    // Progress bar and message update
                    vfFSMProgressHandle.ProgressStr = "Reset Hardware    --> OK";
                    vfFSMProgressHandle.Verbose = false;
                    vfFSMProgressHandle.ProgressBar = 9500;
                    fMicroResetHwAfterProgrState = cf_OK;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }

            return fMicroResetHwAfterProgrState;
        }

        // This function manage the single chip mode state
        private byte fMicroSingleChipModeState()
        {
            byte fMicroSingleChipModeState = default;

            // Second of the two pin writes that end a run: false for both reset helpers, fMDMask
            // bit still cleared, bar moved to 9700.
            try
            {
                // New checker for exclusion of fw update w/ RENRORIX
                // Allow test bench to talk to PGM_RENRORIX,RESET_RENRORIX pin and RESET pin
                if (FlashProgramCaller == EnumProgramCaller.RENRORIX)
                {
                    vfFSMErrorHandle = " Permission denied: RENRORIX is not authorized to set up FTDI pins";
                    return cf_ERROR;
                }
                else
                {
                    // Build of the Mask for the FTDI SetBoldMode bit
                    byte ByteMask = 0x00;
                    ByteMask |= vfCOMHandle.fReset_1_Mask(false);  // TEST BENCH RESET PIN 31 OFF
                    ByteMask |= vfCOMHandle.fReset_2_Mask(false);  // TEST BENCH RESET PIN 31 OFF

                    // Add the MD = 0 NORMAL MODE to the MASK
                    ByteMask |= vfCOMHandle.fMDMask(false);

                    // Add PM07 to the MASK
                    ByteMask |= vfCOMHandle.fPC7Mask(false);

                    // Set the Bit Mode
                    if (!vfCOMHandle.sFTDICBusCtrl(ByteMask, "fMicroSingleChipModeState"))
                    {
                        vfFSMErrorHandle = vfCOMHandle.vfCOMErrorHandle;
                        fMicroSingleChipModeState = cf_ERROR;
                        return fMicroSingleChipModeState;
                    }

                    // Waiting a while
                    int vDelay = cfWAITSTATEINRESET;
                    if (!WaitTimer(ref vDelay))
                    {
                        fMicroSingleChipModeState = cf_WAIT;
                        return fMicroSingleChipModeState;
                    }
                    // Progress bar and message update
                    vfFSMProgressHandle.ProgressStr = "MCU Main Prg act. --> OK";
                    vfFSMProgressHandle.Verbose = false;
                    vfFSMProgressHandle.ProgressBar = 9700;
                    fMicroSingleChipModeState = cf_OK;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }

            return fMicroSingleChipModeState;
        }

        // This function handles the waiting uC reset state
        private byte fWaitRestartState()
        {
            byte fWaitRestartState = default;

            // Only a 200 ms pause before reporting the restart and filling the bar to its full
            // 10000.
            try
            {
                // Waiting a while
                int vDelay = cfWAITSTATERESTART;
                if (!WaitTimer(ref vDelay))
                {
                    fWaitRestartState = cf_WAIT;
                    return fWaitRestartState;
                }

                // Progress bar and message update
                vfFSMProgressHandle.ProgressStr = "\r\n--> System restart...\r\n";
                vfFSMProgressHandle.ProgressBar = 10000;
                vfFSMProgressHandle.Verbose = false;

                fWaitRestartState = cf_OK;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }

            return fWaitRestartState;
        }

        // This function manages uloader version
        private byte fLoaderVersionState()
        {
            string aDeviceInqCmd;
            int aDelay;
            byte vReturn;
            int i;
            int _end;
            byte fLoaderVersionState;

            // Reads the VL reply and copies its payload into vfLoaderVersionRead[micro]. The
            // payload is Length - 6 bytes from index 4, after two length bytes and two command
            // characters and before two checksum bytes: a Length of 14 gives 8 characters,
            // buffer[4] to buffer[11]. cf_IDENTIFY is passed on unchanged so the main machine can
            // skip to closing the port.
            try
            {
                // Microcontroller Version response 
                aDeviceInqCmd = cfFSM_LOADERVERSIONCMD;
                aDelay = cfWAITSTATEREADHEAD;
                vReturn = fReceiveData(ref aDeviceInqCmd, ref aDelay);
                if (vReturn == cf_OK)
                {
                    // Microcontroller ID
                    vfLoaderVersion = new char[vfUserBootResp.Length - 7 + 1];
                    var index = cfPRG_CMD_I + 4;
                    for (i = 0, _end = vfUserBootResp.Length - 7; i <= _end; i++)
                    {
                        // Convert.ToChar maps each byte to the char with the same code, so the
                        // version text is read byte for byte.
                        vfLoaderVersion[i] = Convert.ToChar(vfRxBuffer.buffer[index]);
                        index += 1;
                    }
                    vfLoaderVersionRead[micro] = new string(vfLoaderVersion);
                    // Progress bar update
                    vfFSMProgressHandle.ProgressStr = "\r\nBootloader installed: " + vfLoaderVersionRead[micro];
                    vfFSMProgressHandle.Verbose = true;
                    vfFSMProgressHandle.ProgressBar = 500;

                    fLoaderVersionState = cf_OK;
                }
                else if (vReturn == cf_IDENTIFY)
                {
                    fLoaderVersionState = cf_IDENTIFY;
                }
                else if (vReturn == cf_ERROR)
                {
                    fLoaderVersionState = cf_ERROR;
                }
                else
                {
                    fLoaderVersionState = cf_WAIT;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fLoaderVersionState = cf_ERROR;
            }

            return fLoaderVersionState;
        }

        // This function manages firmware version
        private byte fFirmwareVersionState()
        {
            string aDeviceInqCmd;
            int aDelay;
            byte vReturn;
            int i;
            int _end;
            byte fFirmwareVersionState;

            // Same payload extraction as the loader reply, stored in vfFirmwareVersionRead[micro];
            // the bar is then set to 1000, the base that programming steps add to.
            try
            {
                // Firmware Installed ID response 
                aDeviceInqCmd = cfFSM_FIRMWAREVERSIONCMD;
                aDelay = cfWAITSTATEREADHEAD;
                vReturn = fReceiveData(ref aDeviceInqCmd, ref aDelay);
                if (vReturn == cf_OK)
                {
                    // Firmware Installed ID
                    vfFirmwareVersion = new char[vfUserBootResp.Length - 7 + 1];
                    var index = cfPRG_CMD_I + 4;
                    for (i = 0, _end = vfUserBootResp.Length - 7; i <= _end; i++)
                    {
                        vfFirmwareVersion[i] = Convert.ToChar(vfRxBuffer.buffer[index]);
                        index += 1;
                    }
                    vfFirmwareVersionRead[micro] = new string(vfFirmwareVersion);
                    // Progress bar update
                    if (FSM_status_prev == cfFSM_PROGRAMMING)
                    {
                        // Check if there's FW (not needed but..we won't print noFW)
                        if (String.CompareOrdinal(vfFirmwareVersionRead[micro], "") == 0)
                        {
                            vfFSMProgressHandle.ProgressStr = "Firmware version: EMPTY\r\n";
                        }
                        else
                            if (vfFirmwareVersionRead[micro].Length >= 8)
                        {
                            // Check if No Valid App
                            if (String.CompareOrdinal(Strings.Mid(Strings.UCase(vfFirmwareVersionRead[micro]),1,8), "NO VALID") == 0)
                            {
                                vfFSMProgressHandle.ProgressStr = "Firmware version: EMPTY\r\n";
                            }
                            else
                            {
                                vfFSMProgressHandle.ProgressStr = "Firmware version: " + vfFirmwareVersionRead[micro] + "\r\n";
                            }
                        }
                        else
                        {
                            vfFSMProgressHandle.ProgressStr = "Firmware version: EMPTY\r\n";
                        }
                    }
                    else
                    {
                        vfFSMProgressHandle.ProgressStr = "Firmware installed:   " + vfFirmwareVersionRead[micro] + "\r\n";
                    }

                    vfFSMProgressHandle.Verbose = true;
                    vfFSMProgressHandle.ProgressBar = cfBAR_STARTPROGR;

                    fFirmwareVersionState = cf_OK;
                }
                else if (vReturn == cf_ERROR)
                {
                    fFirmwareVersionState = cf_ERROR;
                }
                else
                {
                    fFirmwareVersionState = cf_WAIT;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fFirmwareVersionState = cf_ERROR;
            }

            return fFirmwareVersionState;
        }

        // This function manage the programming machine state
        private ushort fWaitProgrammingState()
        {
            ushort _fWaitProgrammingState;

            // Runs one step of fProgrammingFSM and maps the state it leaves. cfPRG_INIT becomes
            // cf_ERROR, because once started the nested machine only goes back there on failure;
            // cfPRG_END becomes cf_OK; any other state becomes cf_WAIT.
            try
            {
                ushort programmingState = fProgrammingFSM();
                if (programmingState == cfPRG_INIT)
                {
                    // FSM exit for general error
                    _fWaitProgrammingState = cf_ERROR;
                    return _fWaitProgrammingState;
                }
                else if (programmingState == cfPRG_END)
                {
                    // FSM exit with confirm
                    _fWaitProgrammingState = cf_OK;
                    return _fWaitProgrammingState;
                }
                else
                {
                    // Programming still running
                    _fWaitProgrammingState = cf_WAIT;
                    return _fWaitProgrammingState;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                _fWaitProgrammingState = cf_ERROR;
            }

            return _fWaitProgrammingState;
        }

        // This function sends the abort programming request to the user boot mode
        public void sWriteAbort()
        {
            // When the port is open it sets the main state to cfFSM_ABORT, clears the serial
            // input, sends BA, then blocks, polling fReceiveData until it returns anything but
            // cf_WAIT. The transition restarted the timer, so the loop ends at the latest when the
            // 10 s timeout expires. With the port closed it returns at once and the state is left
            // alone.
            try
            {
                byte temp;
                string vCmd;
                if (vfCOMHandle.fIsOpenPort())
                {
                    temp = (byte)cfFSM_ABORT;  // Abort
                    sTransitionFSM(ref temp);
                    vfCOMHandle.ResetInbuff();
                    // Send Abort Programming command to micro
                    vCmd = cfFSM_ABORTPROGRAMMINGCMD;
                    sSendCommand(ref vCmd);
                }
                else
                {
                    return;
                }
                while (true)
                {
                    // Confirm check
                    vCmd = cfFSM_ABORTPROGRAMMINGCMD;
                    int vDelay = cfWAITSTATEREAD;
                    var data = fReceiveData(ref vCmd, ref vDelay);
                    if (data != cf_WAIT)
                    {
                        // Only a checksum failure is relabelled as an abort timeout; other error
                        // texts, including the plain timeout text, are kept.
                        if (String.CompareOrdinal(vfFSMErrorHandle, "Serial - Checksum Error") == 0)
                        {
                            vfFSMErrorHandle = "Programming abort - Timeout Error";
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        // This function receive packets from the micro
        private byte fReceiveData(ref string aResp, ref int aDelay)
        {
            // Collects one reply across calls. Until aDelay ms have passed since the last
            // StartTimer it reads whatever bytes are there and feeds them one at a time to a
            // parser driven by vfRxBuffer.index; an incomplete packet returns cf_WAIT and the next
            // call resumes where it stopped. Once the delay has passed it reads nothing and
            // reports a timeout. A WE status reply is accepted in place of aResp.
            int aCharAvail;
            byte fReceiveData;
            uint InBytePos, _end;
            uint vUInt16CheckSumCalc;
            int __buffSize = default;

            // rxBuffer byte array parsing code
            try
            {
                if (!WaitTimer(ref aDelay))
                {
                    // A negative count from fSerialRead is treated as a port error; zero bytes
                    // just means nothing new this poll.
                    aCharAvail = vfCOMHandle.fSerialRead();

                    // Check and return for errors
                    if (aCharAvail < 0)
                    {
                        vfFSMErrorHandle = "Serial - General Error";
                        fReceiveData = cf_ERROR;
                        return fReceiveData;
                    }
                    if ((aCharAvail > 0))
                    {
                        _end = (uint)(aCharAvail - 1);
                        for (InBytePos = 0; InBytePos <= _end; InBytePos++)
                        {
                            // Byte positions of a reply: 0 and 1 the length LSB and MSB, giving
                            // the whole packet size; 2 and 3 the command characters; then payload
                            // up to Length - 3; then the checksum LSB at Length - 2 and MSB at
                            // Length - 1. For Length 10 the payload is bytes 4 to 7 and the
                            // checksum bytes 8 and 9.
                            if (vfRxBuffer.index == cfPRG_CMD_I)
                            {
                                // Load Buffer and Update index for the now header only
                                vfRxBuffer.buffer[vfRxBuffer.index] = vfCOMHandle.afByteSerialBuffer[(int)InBytePos];
                                vfRxBuffer.index = cfPRG_ADDR_I;
                                // Reset Checksum
                                vfUserBootResp.CheckSum = 0;
                            }
                            else if (vfRxBuffer.index == cfPRG_ADDR_I)
                            {
                                // Load LSB and MSB of length case
                                vfRxBuffer.buffer[vfRxBuffer.index] = vfCOMHandle.afByteSerialBuffer[(int)InBytePos];
                                // Update index for the command bytes
                                vfRxBuffer.index = 2;
                                // Extract LSB and MSB length.
                                vfUserBootResp.Length = Convert.ToUInt16(256 * vfRxBuffer.buffer[cfPRG_ADDR_I] + vfRxBuffer.buffer[cfPRG_CMD_I]);
                            }
                            else if (vfRxBuffer.index == 2)
                            {
                                // Load now Cmd code in the array
                                vfUserBootResp.Cmd = new char[2];
                                vfRxBuffer.buffer[vfRxBuffer.index] = vfCOMHandle.afByteSerialBuffer[(int)InBytePos];
                                vfUserBootResp.Cmd[cfPRG_CMD_I] = Convert.ToChar(vfRxBuffer.buffer[vfRxBuffer.index]);
                                vfRxBuffer.index = vfRxBuffer.index + 1;
                            }
                            else if (vfRxBuffer.index == 3)
                            {
                                // Load now Cmd code in the array
                                vfRxBuffer.buffer[vfRxBuffer.index] = vfCOMHandle.afByteSerialBuffer[(int)InBytePos];
                                vfUserBootResp.Cmd[cfPRG_ADDR_I] = Convert.ToChar(vfRxBuffer.buffer[vfRxBuffer.index]);

                                // Check the whole CMD field
                                if ((vfUserBootResp.Cmd[0] == aResp[0] & vfUserBootResp.Cmd[1] == aResp[1]) | (vfUserBootResp.Cmd[0] == cfFSM_ERRORCMD[0] & vfUserBootResp.Cmd[1] == cfFSM_ERRORCMD[1]))
                                {
                                    vfRxBuffer.index = 4;
                                }
                                else
                                {
                                    vfFSMErrorHandle = "Serial - Command Unknown Error";
                                    fReceiveData = cf_ERROR;
                                    return fReceiveData;
                                }
                            }
                            else if (vfRxBuffer.index < vfUserBootResp.Length - 2)
                            {
                                // Load Buffer and Update index for the next packet
                                vfRxBuffer.buffer[vfRxBuffer.index] = vfCOMHandle.afByteSerialBuffer[(int)InBytePos];
                                vfRxBuffer.index = vfRxBuffer.index + 1;
                            }
                            else if (vfRxBuffer.index < vfUserBootResp.Length - 1)
                            {
                                // Load Buffer and Update index for the next packet
                                vfRxBuffer.buffer[vfRxBuffer.index] = vfCOMHandle.afByteSerialBuffer[(int)InBytePos];
                                vfUserBootResp.CheckSum = vfRxBuffer.buffer[vfRxBuffer.index];
                                vfRxBuffer.index = vfRxBuffer.index + 1;
                            }
                            else
                            {
                                // Last InBytePos.Byte received
                                vfRxBuffer.buffer[vfRxBuffer.index] = vfCOMHandle.afByteSerialBuffer[(int)InBytePos];
                                // Compose the 2 Bytes checksum
                                vfUserBootResp.CheckSum = (ushort)(vfUserBootResp.CheckSum + Convert.ToUInt16(256 * vfRxBuffer.buffer[vfRxBuffer.index]));

                                // Check the checksum calculated
                                __buffSize = (int)vfUserBootResp.Length - 2;
                                vUInt16CheckSumCalc = fCheckSumCalc(ref vfRxBuffer.buffer, ref __buffSize);

                                if (vfUserBootResp.CheckSum == vUInt16CheckSumCalc)
                                {
                                    // Check for the especial Error code response and display Log
                                    if (vfUserBootResp.Cmd[0] == cfFSM_ERRORCMD[0] & vfUserBootResp.Cmd[1] == cfFSM_ERRORCMD[1])
                                    {
                                        // Check for the no error code
                                        if (vfRxBuffer.buffer[4] == cfERR_NOERR)
                                        {
                                            if (vfFSMProgressHandle.VerboseEn)
                                            {
                                                vfFSMProgressHandle.LogRxStr = "Response: " + Conversions.ToString(vfUserBootResp.Cmd[0]) + Conversions.ToString(vfUserBootResp.Cmd[1]) + " - " + Conversions.ToString(vfRxCounter);
                                                vfFSMProgressHandle.LogRxTime = MyProject.Computer.Clock.TickCount;
                                                vfRxCounter = vfRxCounter + 1;
                                            }
                                            fReceiveData = cf_END;
                                            return fReceiveData;
                                        }

                                        if (vfRxBuffer.buffer[4] == cfERR_FWINMEM)
                                        {
                                            fReceiveData = cf_FWINMEM;
                                            return fReceiveData;
                                        }

                                        sErrorMsg(ref vfRxBuffer.buffer[4]);
                                        fReceiveData = cf_ERROR;
                                        return fReceiveData;
                                    }
                                    else
                                    {
                                        if (vfFSMProgressHandle.VerboseEn)
                                        {
                                            vfFSMProgressHandle.LogRxStr = "Response: " + Conversions.ToString(vfUserBootResp.Cmd[0]) + Conversions.ToString(vfUserBootResp.Cmd[1]) + " - " + Conversions.ToString(vfRxCounter);
                                            vfFSMProgressHandle.LogRxTime = MyProject.Computer.Clock.TickCount;
                                            vfRxCounter = vfRxCounter + 1;
                                        }
                                        fReceiveData = cf_OK;
                                        return fReceiveData;
                                    }
                                }
                                else
                                {
                                    vfFSMErrorHandle = "Serial - Checksum Error";
                                    fReceiveData = cf_ERROR;
                                    return fReceiveData;
                                }

                            }

                        }

                    }

                    // Packet not yet complete
                    fReceiveData = cf_WAIT;
                    return fReceiveData;
                }
                else
                {
                    // A timeout while waiting for VL in an identification run returns cf_IDENTIFY
                    // with no error text, so the run can go on to close the port; outside
                    // identification the same timeout is reported as a missing loader or stopped
                    // firmware. Timeouts on any other command get the generic text.
                    if (Operators.CompareString(aResp, cfFSM_LOADERVERSIONCMD, false) == 0)
                    {
                        if (vfBootIdentify)
                        // Identification when the micro seems to be erased (no Boot Loader inside) 
                        {
                            fReceiveData = cf_IDENTIFY;
                            return fReceiveData;
                        }
                        vfFSMErrorHandle = "User Boot Mode Error\r\nCheck if the bootloader is present or the main firmware is stopped";
                    }
                    else
                    {
                        vfFSMErrorHandle = "Serial - Timeout error";
                        {
                            if (vfFSMProgressHandle.VerboseEn)
                            {
                                vfFSMProgressHandle.LogRxStr = "Ops.. Too fast.. " + Conversions.ToString(aResp[0]) + Conversions.ToString(aResp[1]) + " - " + Conversions.ToString(vfRxCounter);
                                vfFSMProgressHandle.LogRxTime = MyProject.Computer.Clock.TickCount;
                                vfRxCounter = vfRxCounter + 1;
                            }
                        }
                    }
                    fReceiveData = cf_ERROR;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fReceiveData = cf_ERROR;
            }

            return fReceiveData;
        }

        // This function send the requests of identification, install clean erase or write flash firmware to the user boot mode
        private void sSendCommand(ref string aInqCmdState)
        {
            try
            {

                // We use '6' for entire packet lenght
                byte[] aInfo = new byte[6];
                byte[] temp = new byte[2];
                // Check the command to send
                switch (aInqCmdState)
                {
                    case cfFSM_LOADERVERSIONCMD:
                        {
                            break;
                        }

                    case cfFSM_FIRMWAREVERSIONCMD:
                        {
                            break;
                        }

                    case cfFSM_DEVICERESETCMD:
                        {
                            break;
                        }

                    case cfFSM_DEVICEBOOTCMD:
                        {
                            break;
                        }

                    case cfFSM_ABORTPROGRAMMINGCMD:  // Abort Programming Request
                        {
                            break;
                        }

                    default:
                        {
                            Interaction.MsgBox("Send command - Software error", MsgBoxStyle.OkOnly, null);
                            break;
                        }

                }
                // Build the Data
                aInfo[0] = 6;                        // Lenght LSB    
                aInfo[1] = 0;                        // Lenght MSB 
                aInfo[2] = Convert.ToByte(aInqCmdState[0]);      // First char ASCII
                aInfo[3] = Convert.ToByte(aInqCmdState[1]);      // Second char ASCII

                int __temp = (int)cfPRG_DATA_I - 1;
                // BitConverter.GetBytes uses host byte order, which is little-endian on the usual
                // x86 and x64 hardware, so temp[0] is the LSB the device expects first.
                temp = BitConverter.GetBytes(fCheckSumCalc(ref aInfo, ref __temp)); // Lenght - cksum bytes
                aInfo[4] = temp[0];                 // Checksum LSB
                aInfo[5] = temp[1];                 // Cherksum MSB

                // Send packet
                vfCOMHandle.sSerialWrite(ref aInfo);

                // Request logging runs only when VerboseEn is set; the counter then numbers each
                // logged request.
                if (vfFSMProgressHandle.VerboseEn)
                {
                    vfFSMProgressHandle.LogTxStr = "Request: " + aInqCmdState + " - " + Conversions.ToString(vfTxCounter);
                    vfFSMProgressHandle.LogTxTime = MyProject.Computer.Clock.TickCount;
                    vfTxCounter = vfTxCounter + 1;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        // This function check the current baud rate
        private bool fCheckBaudRate()
        {
            ushort vNewBaudRateValue;
            bool fCheckBaudRate;

            // Accepts only the cfINQ_BR_1500000 code read back from vfCOMHandle.NewBaudRateValue;
            // every other code, including the lower-rate constants, returns false.
            try
            {

                vNewBaudRateValue = vfCOMHandle.NewBaudRateValue;

                // Baud rate Configuration
                switch (vNewBaudRateValue)
                {
                    case cfINQ_BR_1500000:
                        {
                            // 1500000 b/s
                            {
                                // New FTDI SBUS
                                // New controls in to use the serialio.c instance to change the
                                // baud rate because the low baud rate resolution <direct>
                                fCheckBaudRate = true;
                                return fCheckBaudRate;
                            }
                        }

                    default:
                        {
                            fCheckBaudRate = false;
                            return fCheckBaudRate;
                        }
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fCheckBaudRate = false;
            }

            return fCheckBaudRate;
        }

        // This function manages the send of the user boot mode command
        private void sTransProgramFSM(ref ushort aInqCmd)
        {
            // Programming counterpart of sTransitionFSM: stores the sub-state, restarts the timer,
            // resets the parse buffer and also clears the serial input through ResetInbuff. It
            // skips the 50 ms pause, sleeping 1 ms only when verbose logging is on. Callers send
            // the next packet after it, so the reply is read into cleared buffers with a fresh
            // timeout.
            try
            {
                // Serial state update
                if (vfFSMProgressHandle.VerboseEn)
                {
                    System.Threading.Thread.Sleep(1);
                }
                // FSM state update
                vfProgrammingState = aInqCmd;
                StartTimer();
                vfRxBuffer.sReset();
                // UART rx Buffer state update
                vfCOMHandle.ResetInbuff();
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        // FSM Main State Function
        private ushort fProgrammingFSM()
        {
            // One step of the flashing exchange, which the device drives: WS starts it, each BR
            // reply names an address and a length, and the host answers with a BS block holding
            // that slice of the file; a WE status with code 0 ends the transfer. Every error path
            // returns to cfPRG_INIT, which the caller reads as failure; the state after the step
            // is returned.
            ushort fProgrammingFSM;
            ushort vCurrState;
            ushort vNextState;
            string vCmd;
            byte state_temp;

            try
            {
                // Init FSM
                vCurrState = vfProgrammingState;
                switch (vCurrState)
                {
                    // Sends WS with address and length zeroed; the transition comes first so the
                    // timer and buffers are fresh for the first request.
                    case cfPRG_INIT:
                        // FSM calling without bitstream to erase the app area
                        vNextState = cfPRG_REQHEADDATAPROGRAM;
                        sTransProgramFSM(ref vNextState);
                        vfProgramData.StartDataAddr = 0;
                        vfProgramData.LengthData = 0;
                        vfWaitTime = cfWAITSTATEREADHEAD;

                        vCmd = cfFSM_STARTPROGRAMMINGCMD;
                        sSendProgramData(ref vCmd, ref vfProgramData.StartDataAddr, ref vfProgramData.LengthData);

                        break;
                    // First request after WS. Only cf_OK and cf_ERROR are acted on here; any other
                    // result, including cf_WAIT, leaves the state as it is.
                    case cfPRG_REQHEADDATAPROGRAM:
                        state_temp = fPrg_ReqDataProgramState(ref vfWaitTime);
                        if (state_temp == cf_OK)
                        {
                            // A checked request is answered whether it fits the file (cf_OK) or
                            // was cut to the file end (cf_END); only a request beyond the memory
                            // limit sends the machine back to cfPRG_INIT.
                            state_temp = fCheckTransferEnd(ref vfProgramData.StartDataAddr, ref vfProgramData.LengthData);
                            if (state_temp == cf_OK | state_temp == cf_END)
                            {
                                // The timeout for the next request is set before the transition,
                                // and sTransProgramFSM then restarts the timer it is measured
                                // from.
                                vfWaitTime = cfWAITSTATEREAD;
                                vNextState = cfPRG_REQDATAPROGRAM;
                                sTransProgramFSM(ref vNextState);

                                vCmd = cfFSM_DATAPROGRAMMINGCMD;
                                sSendProgramData(ref vCmd, ref vfProgramData.StartDataAddr, ref vfProgramData.LengthData);
                            }
                            else
                            {
                                vNextState = cfPRG_INIT;
                                sTransProgramFSM(ref vNextState);
                            }
                        }
                        else if (state_temp == cf_ERROR)
                        {
                            vNextState = cfPRG_INIT;
                            sTransProgramFSM(ref vNextState);
                        }
                      
                        break;
                    // Steady state: each BR reply gets one BS block and the state stays here with
                    // a fresh timer, until a WE status ends the transfer or an error sends it back
                    // to cfPRG_INIT.
                    case cfPRG_REQDATAPROGRAM:
                        state_temp = fPrg_ReqDataProgramState(ref vfWaitTime);
                        if (state_temp == cf_OK)
                        {
                            state_temp = fCheckTransferEnd(ref vfProgramData.StartDataAddr, ref vfProgramData.LengthData);
                            if (state_temp == cf_OK | state_temp == cf_END)
                            {
                                vfWaitTime = cfWAITSTATEREAD;
                                vNextState = cfPRG_REQDATAPROGRAM;
                                sTransProgramFSM(ref vNextState);

                                vCmd = cfFSM_DATAPROGRAMMINGCMD;
                                sSendProgramData(ref vCmd, ref vfProgramData.StartDataAddr, ref vfProgramData.LengthData);
                            }
                            else
                            {
                                vNextState = cfPRG_INIT;
                                sTransProgramFSM(ref vNextState);
                            }
                        }
                        else if(state_temp == cf_FWINMEM)
                        {
                            // Progressbar update
                            vNextState = cfPRG_END;
                            sTransProgramFSM(ref vNextState);
                            vfWaitTime = cfWAITSTATEREAD;
                            // Display Already Installed Message
                            vfFSMProgressHandle.ColorTxt = Color.Red;
                            vfFSMProgressHandle.ProgressStr = "\r\n" + "-----> Firmware is already installed <----- " + "\r\n";
                            vfFSMProgressHandle.ProgressBar = cfBAR_ENDPROGR;
                            vfFSMProgressHandle.Verbose = true;

                        }
                        else if (state_temp == cf_END)
                        {
                            // Progressbar update
                            vNextState = cfPRG_END;
                            sTransProgramFSM(ref vNextState);
                            vfWaitTime = cfWAITSTATEREAD;

                            vfFSMProgressHandle.ProgressBar = cfBAR_ENDPROGR;
                            vfFSMProgressHandle.Verbose = true;
                        }
                        else if(state_temp == cf_ERROR)
                        {
                            vfWaitTime = cfWAITSTATEREAD;
                            vNextState = cfPRG_INIT;
                            sTransProgramFSM(ref vNextState);
                        }
                        break;
                    // Any state without a case, cfPRG_END included, lands here, sets the error
                    // text and returns cfPRG_INIT.
                    default:
                        // Software Error
                        vNextState = cfPRG_INIT;
                        sTransProgramFSM(ref vNextState);
                        vfFSMErrorHandle = "User boot area programming - Programming error";
                        break;
                }
                fProgrammingFSM = vfProgrammingState;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fProgrammingFSM = vfProgrammingState;
            }

            return fProgrammingFSM;
        }

        // This function receive requests of a data block ready from the user boot mode
        private byte fPrg_ReqDataProgramState(ref int aWaitTime)
        {
            string aDeviceInqCmd;
            byte vReturn;
            byte fPrg_ReqDataProgramState;

            // Waits for a BR reply and reads its request: start address from bytes 4 to 7 and
            // length from bytes 8 to 11, each a 32-bit value in host byte order. Each request adds
            // vfProgressValue to the bar; WE outcomes pass through as cf_END, cf_FWINMEM or
            // cf_ERROR.
            try
            {
                // Wait for the request of the data block
                aDeviceInqCmd = cfFSM_RESPPROGRAMMINGCMD;
                vReturn = fReceiveData(ref aDeviceInqCmd, ref aWaitTime);
                if (vReturn == cf_OK)
                {
                    // Check confirmation and read start address requested and data length
                    vfProgramData.StartDataAddr = BitConverter.ToUInt32(vfRxBuffer.buffer, (int)(cfPRG_CMD_I + 4));
                    vfProgramData.LengthData = BitConverter.ToUInt32(vfRxBuffer.buffer, (int)(cfPRG_CMD_I + 8));
                    // Progress Bar update
                    vfFSMProgressHandle.ProgressBar = vfFSMProgressHandle.ProgressBar + vfProgressValue;
                    // The cap keeps rounding in the step size from pushing the bar past 9000
                    // before the end message.
                    if (vfFSMProgressHandle.ProgressBar > cfBAR_ENDPROGR)
                        vfFSMProgressHandle.ProgressBar = cfBAR_ENDPROGR;
                    fPrg_ReqDataProgramState = cf_OK;  // Display Progress bar            
                }
                else if (vReturn == cf_FWINMEM)
                {
                    // Check confirmation
                    fPrg_ReqDataProgramState = cf_FWINMEM;
                }
                else if (vReturn == cf_END)
                {
                    // Check confirmation
                    fPrg_ReqDataProgramState = cf_END;
                }
                else if (vReturn == cf_ERROR)
                {
                    fPrg_ReqDataProgramState = cf_ERROR;
                }
                else
                {
                    fPrg_ReqDataProgramState = cf_WAIT;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fPrg_ReqDataProgramState = cf_ERROR;
            }

            return fPrg_ReqDataProgramState;
        }

        // This function send the requests of identification, install clean erase or write flash firmware to the user boot mode
        private void sSendProgramData(ref string aPrgCmdState, ref uint aStartAddress, ref uint aLengthData)
        {
            // Builds and writes a programming packet: WS is a fixed 6-byte packet shaped like
            // those of sSendCommand, while BS carries aLengthData bytes of the file starting at
            // aStartAddress. Any other code only shows a message box and sends nothing.
            try
            {
                byte[] aInfo;
                byte[] temp;
                uint aStrLength;
                int i;
                int _end;
                int __buffSize = default;

                // Build the Data
                switch (aPrgCmdState)
                {
                    case cfFSM_STARTPROGRAMMINGCMD:
                        {
                            // Start Programming Request
                            aInfo = new byte[6];
                            temp = new byte[2];
                            // Default part of the packed
                            aInfo[0] = 6;                                           // Data Lenght LSB  
                            aInfo[1] = 0;                                           // Data Lenght MSB    
                            aInfo[2] = Convert.ToByte(aPrgCmdState[0]);              // First char ASCII
                            aInfo[3] = Convert.ToByte(aPrgCmdState[1]);              // Second char ASCII

                            // cfPRG_DATA_I - 1 is 4, so the checksum covers the two length bytes
                            // and the two command characters.
                            __buffSize = (int)cfPRG_DATA_I - 1;
                            temp = BitConverter.GetBytes(fCheckSumCalc(ref aInfo, ref __buffSize)); // Lenght - cksum bytes
                            aInfo[4] = temp[0];                                     // Checksum LSB
                            aInfo[5] = temp[1];                                     // Checksum MSB
                            vfCOMHandle.sSerialWrite(ref aInfo);
                            if (vfFSMProgressHandle.VerboseEn)
                            {
                                vfFSMProgressHandle.LogTxStr = "Request: " + aPrgCmdState + " - " + Conversions.ToString(vfTxCounter);
                                vfFSMProgressHandle.LogTxTime = MyProject.Computer.Clock.TickCount;
                                vfTxCounter = vfTxCounter + 1;
                            }
                            break;
                        }

                    case cfFSM_DATAPROGRAMMINGCMD:
                        {
                            // Send Data Requests and needed clened fash erase block
                            temp = new byte[4];
                            // Packet size is the data length plus 6 (two length, two command, two
                            // checksum bytes), and the length field holds that total. For a
                            // 2048-byte block aStrLength is 2054 = 0x0806, so bytes 0 and 1 are
                            // 0x06 and 0x08 and the checksum sits at 2052 and 2053.
                            aStrLength = (aLengthData & 0xFFFF) + 6;
                            aInfo = new byte[aStrLength - 1 + 1];
                            temp = BitConverter.GetBytes(aStrLength);  // aLengthData + 4 bytes inclusive CMD, LEN, CKS
                            aInfo[0] = temp[0];                            // LSB length
                            aInfo[1] = temp[1];                            // MSB length
                            aInfo[2] = Convert.ToByte(aPrgCmdState[0]);     // CMD 1 field
                            aInfo[3] = Convert.ToByte(aPrgCmdState[1]);     // CMD 2 field
                            var index = cfPRG_CMD_I + 4;

                            // Add Data
                            for (i = 0, _end = (int)(aLengthData - 1); i <= _end; i++)
                            {
                                aInfo[index] = vfM5FHandle.vfFileData[(int)(aStartAddress + i)];
                                index = index + 1;
                            }
                            temp = new byte[2];
                            // Add checksum CMD+LEN+DATA bytes
                            __buffSize = (int)aStrLength - 2;
                            temp = BitConverter.GetBytes(fCheckSumCalc(ref aInfo, ref __buffSize));
                            aInfo[index] = temp[0];                        // LSB Checksum
                            aInfo[++index] = temp[1];                      // MSB Checksum
                            vfCOMHandle.sSerialWrite(ref aInfo);

                            if (vfFSMProgressHandle.VerboseEn)
                            {
                                vfFSMProgressHandle.LogTxStr = "Request: " + aPrgCmdState + " - " + Conversions.ToString(vfTxCounter);
                                vfFSMProgressHandle.LogTxTime = MyProject.Computer.Clock.TickCount;
                                vfTxCounter = vfTxCounter + 1;
                            }
                            break;
                        }

                    default:
                        {

                            Interaction.MsgBox("Programming send command - Software error", MsgBoxStyle.OkOnly, null);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        // This function check the condition to finish the application bit stream program
        private byte fCheckTransferEnd(ref uint aStartAddress, ref uint aLengthData)
        {
            byte fCheckTransferEnd;

            // Checks a device request against the 4,096,000-byte limit, then clips it to the file.
            // Example: a 5000-byte file and a request for 2048 bytes at 4096 run past the end, so
            // the length becomes 904 and cf_END is returned; the shortened block is still sent.
            try
            {
                // Check for security conditions
                if (aStartAddress > cfALLOCMEMORYSIZE)
                {
                    vfFSMErrorHandle = "Address is bigger then cfALLOCMEMORYSIZE - Programming error";
                    fCheckTransferEnd = cf_ERROR;
                    return fCheckTransferEnd;
                }
                else if (aLengthData > cfALLOCMEMORYSIZE)
                {
                    vfFSMErrorHandle = "Data len is bigger then cfALLOCMEMORYSIZE - Programming error";
                    fCheckTransferEnd = cf_ERROR;
                    return fCheckTransferEnd;
                }
                else
                {
                    // Check for the end of programming condition
                    if (vfM5FHandle.vfFileLength < aStartAddress + aLengthData)
                    {
                        // Saturate the lenght, for  aLengthData > vfFileLength + ((FLASH_PAGE_SIZE - 1) + 1)
                        aLengthData = (uint)(vfM5FHandle.vfFileLength - aStartAddress);
                        fCheckTransferEnd = cf_END;  // FLASH_END
                    }
                    else
                    {
                        fCheckTransferEnd = cf_OK;
                    }
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fCheckTransferEnd = cf_ERROR;
            }

            return fCheckTransferEnd;
        }

        // SYS - TOP LEVEL TIER FUNCTIONS
        // This function send the request of device software reset
        public byte MicroResetSw()
        {
            string aDeviceInqCmd;
            int temp;
            byte state_temp;

            // Sends RD and checks the reply once, without restarting the timer or looping, so
            // unless the whole reply is already buffered fReceiveData returns cf_WAIT and nothing
            // is reported. A reply byte of 0 writes the success text, any other byte the error
            // text. The method returns 0 on every path.
            try
            {

                aDeviceInqCmd = cfFSM_DEVICERESETCMD;
                sSendCommand(ref aDeviceInqCmd);
                // Response
                aDeviceInqCmd = cfFSM_DEVICERESETCMD;
                temp = cfWAITSTATEREADHEAD;
                temp = fReceiveData(ref aDeviceInqCmd, ref temp);
                if (temp == cf_OK)
                {
                    // Buffer of 0 ok and 255 not ok
                    state_temp = vfRxBuffer.buffer[cfPRG_CMD_I + 4];
                    if (state_temp == 0)
                    {
                        // Progress bar and message update
                        vfFSMProgressHandle.ProgressStr = "Reset Software    --> OK";
                        vfFSMProgressHandle.Verbose = false;
                    }
                    else if (state_temp == 0xFF)
                    {
                        vfFSMErrorHandle = "Data is not 0 - Reset Device Error";
                    }
                    else
                    {
                        vfFSMErrorHandle = "Data is not 0 - Reset Device Error";
                    }
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
            return default;
        }

        // This function manage the card side error messages
        private void sErrorMsg(ref byte aInqErr)
        {
            // Turns a WE status code into vfFSMErrorHandle text: 1 to 12 for the local processor,
            // the same codes times 16 for the remote one, any other value an unknown-error text.
            // From fReceiveData, codes 0 and 3 never arrive here because they are handled first; a
            // code such as 0x15 falls to the default text.
            try
            {

                // Different error displayed

                switch ((int)aInqErr)
                {
                    case cfERR_NOERR:
                        {
                            // OK
                            break;
                        }

                    case cfERR_FILENOTFOUNT:
                        {
                            // File not found or SD CARD error
                            vfFSMErrorHandle = "File not found or SD card error - WE error";
                            break;
                        }

                    case cfERR_FWNOTVALID:
                        {
                            // Firmware not valid for this device
                            vfFSMErrorHandle = "Firmware not valid for this device - WE error";
                            break;
                        }

                    case cfERR_FWINMEM:
                        {
                            // The firmware is already in memory ( Identification Mode )
                            vfFSMErrorHandle = "The same firmware is already in memory - WE error";
                            break;
                        }

                    case cfERR_FILEHEADER:
                        {
                            // File header is corrupted
                            vfFSMErrorHandle = "File header is corrupted - WE error";
                            break;
                        }

                    case cfERR_USERABORTREC:
                        {
                            // User abort (recoverable)
                            vfFSMErrorHandle = "User abort (recoverable) - WE error";
                            break;
                        }

                    case cfERR_FILECORRUPTED:
                        {
                            // File body is corrupted
                            vfFSMErrorHandle = "File body is corrupted - WE error";
                            break;
                        }

                    case cfERR_BLOCKERASEOP:
                        {
                            // Block erase operation error
                            vfFSMErrorHandle = "Block erase operation error - WE error";
                            break;
                        }

                    case cfERR_BLOCKERASEVR:
                        {
                            // Block erase verify error
                            vfFSMErrorHandle = "Block erase verify error - WE error";
                            break;
                        }

                    case cfERR_BLOCKWRITEOP:
                        {
                            // Block write operation error
                            vfFSMErrorHandle = "Block write operation error - WE error";
                            break;
                        }

                    case cfERR_BLOCKWRITEVR:
                        {
                            // Block write verify error
                            vfFSMErrorHandle = "Block write verify error - WE error";
                            break;
                        }

                    case cfERR_ROMCRC:
                        {
                            // ROMCRC error
                            vfFSMErrorHandle = "ROMCRC error - WE error";
                            break;
                        }

                    case cfERR_USERABORTNOTREC:
                        {
                            // User abort (NOT recoverable)
                            vfFSMErrorHandle = "User abort (NOT recoverable)- WE error";
                            break;
                        }

                    case cfERR_FILENOTFOUNT_RP:
                        {
                            // Remote Processor - File not found or SD CARD error
                            vfFSMErrorHandle = "- Remote Processor - File not found or SD card error - WE error ";
                            break;
                        }

                    case cfERR_FWNOTVALID_RP:
                        {
                            // Remote Processor - Firmware not valid for this device
                            vfFSMErrorHandle = "- Remote Processor - Firmware not valid for this device - WE error";
                            break;
                        }

                    case cfERR_FWINMEM_RP:
                        {
                            // Remote Processor - The firmware is already in memory ( Identification Mode )
                            vfFSMErrorHandle = "- Remote Processor - The same firmware is already in memory - WE error";
                            break;
                        }

                    case cfERR_FILEHEADER_RP:
                        {
                            // Remote Processor - File header is corrupted
                            vfFSMErrorHandle = "- Remote Processor - File header is corrupted - WE error";
                            break;
                        }

                    case cfERR_USERABORTREC_RP:
                        {
                            // Remote Processor - User abort (recoverable)
                            vfFSMErrorHandle = "- Remote Processor - User abort (recoverable) - WE error";
                            break;
                        }

                    case cfERR_FILECORRUPTED_RP:
                        {
                            // Remote Processor - File body is corrupted
                            vfFSMErrorHandle = "- Remote Processor - File body is corrupted - WE error";
                            break;
                        }

                    case cfERR_BLOCKERASEOP_RP:
                        {
                            // Remote Processor - Block erase operation error
                            vfFSMErrorHandle = "- Remote Processor - Block erase operation error - WE error";
                            break;
                        }

                    case cfERR_BLOCKERASEVR_RP:
                        {
                            // Remote Processor - Block erase verify error
                            vfFSMErrorHandle = "- Remote Processor - Block erase verify error - WE error";
                            break;
                        }

                    case cfERR_BLOCKWRITEOP_RP:
                        {
                            // Remote Processor - Block write operation error
                            vfFSMErrorHandle = "- Remote Processor - Block write operation error - WE error";
                            break;
                        }

                    case cfERR_BLOCKWRITEVR_RP:
                        {
                            // Remote Processor - Block write verify error
                            vfFSMErrorHandle = "- Remote Processor - Block write verify error - WE error";
                            break;
                        }

                    case cfERR_ROMCRC_RP:
                        {
                            // Remote Processor - ROMCRC error
                            vfFSMErrorHandle = "- Remote Processor - ROMCRC error - WE error";
                            break;
                        }

                    case cfERR_USERABORTNOTREC_RP:
                        {
                            // Remote Processor - User abort (NOT recoverable)
                            vfFSMErrorHandle = "- Remote Processor - User abort (NOT recoverable)- WE error";
                            break;
                        }

                    default:
                        {
                            // Software error
                            vfFSMErrorHandle = "Unknown error - WE error";
                            break;
                        }

                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        // This function manage the wait timer
        private bool WaitTimer(ref int aTimeDelay)
        {
            bool WaitTimer;
            uint StartTime, _elapsedTime, ElapsedTime;

            // Returns true once more than aTimeDelay ms have passed since vfStartTimer. Both tick
            // counts are shifted by 2^31, mapping the signed range onto 0 to uint.MaxValue; for a
            // start of -10 and a current tick of 5 the shifted values are 2147483638 and
            // 2147483653, an elapsed 15. A current value below the start is treated as having
            // wrapped round the unsigned range.
            try
            {

                // Get instant time value
                StartTime =(uint)((long)vfStartTimer + 2147483648);

                // Load current tick
                _elapsedTime =(uint)( (long)MyProject.Computer.Clock.TickCount + 2147483648);

                // No rollover condition
                if (StartTime <= _elapsedTime)
                {
                    ElapsedTime = _elapsedTime - StartTime;
                }
                // Rollover condition
                else
                {
                    ElapsedTime = (uint)(uint.MaxValue - (StartTime - _elapsedTime));
                }

                // New checker for os function
                if (ElapsedTime > aTimeDelay)
                {
                    WaitTimer = true;
                }
                else
                {
                    WaitTimer = false;
                }
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                WaitTimer = false;
            }

            return WaitTimer;
        }

        // This function start the time in order to retrieve the wait time
        private void StartTimer()
        {
            try
            {
                // Records the current millisecond tick count, an int that wraps, which WaitTimer
                // allows for.
                vfStartTimer = MyProject.Computer.Clock.TickCount;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        // Functions
        // This function handle the checksum calculation over a byte array
        private ushort fCheckSumCalc(ref byte[] aBuffByte, ref int aBuffSize)
        {
            ushort vUInt16Checksum;
            int i, _end;
            ushort fCheckSumCalc;

            // Folds the first aBuffSize bytes into a 16-bit value starting from 0xFFFF; with
            // aBuffSize 0 the result is 0xFFFF. Senders and fReceiveData both call it over
            // everything before the two checksum bytes, and the value is used as computed, with no
            // final inversion.
            try
            {
                vUInt16Checksum = 0xFFFF;

                // Main Loop start: calculates the bytes checksum and stores the result
                for (i = 0, _end = aBuffSize - 1; i <= _end; i++)
                {
                    {
                        // Update checksum
                        vUInt16Checksum = fUInt16PppCalcChecksum(vUInt16Checksum, aBuffByte[i]);
                    }
                }

                // Return the result
                fCheckSumCalc = vUInt16Checksum;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fCheckSumCalc = 0;
            }

            return fCheckSumCalc;
        }

        // This function handle the checksum performance using a Programmatic Protocol Protocol algorithm
        private ushort fUInt16PppCalcChecksum(ushort vUInt16Checksum, byte vByteChar)
        {
            ushort fUInt16PppCalcChecksum;
            ushort vUInt16Lsb, vUInt16Index, vUInt16Msb;

            try
            {
                // One table step: the entry is indexed by the low byte of checksum XOR data byte
                // and is XORed with the old checksum shifted right by 8, which vUInt16Lsb holds.
                // From 0xFFFF with byte 0x06: index 0xF9, entry 0x6A4E, shifted value 0x00FF,
                // result 0x6AB1.
                vUInt16Lsb = (ushort)(vUInt16Checksum / 256);
                vUInt16Index = (ushort)(vUInt16Checksum ^ vByteChar);  // Bitwise-XOR(i.e. ^)
                vUInt16Msb = afPppChecksumTab[vUInt16Index & 255];  // Bitwise-AND (i.e. &)      
                vUInt16Checksum = (ushort)(vUInt16Lsb ^ vUInt16Msb);
                fUInt16PppCalcChecksum = vUInt16Checksum;
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                fUInt16PppCalcChecksum = 0;
            }

            return fUInt16PppCalcChecksum;
        }

        // This function load the Protocol Programmatic Protocol checksum calculation table 
        private void sPppLoadChecksumTab()
        {
            try
            {

                // Fills all 256 entries read by fUInt16PppCalcChecksum; any byte value can select
                // any entry, so every value has to yield the checksums the device computes or each
                // reply fails its checksum comparison.
                afPppChecksumTab[0x0] = 0x0;            // 0
                afPppChecksumTab[0x1] = 0x1189;         // 4489
                afPppChecksumTab[0x2] = 0x2312;         // 8978
                afPppChecksumTab[0x3] = 0x329B;         // 12955
                afPppChecksumTab[0x4] = 0x4624;         // 17956
                afPppChecksumTab[0x5] = 0x57AD;         // 22445
                afPppChecksumTab[0x6] = 0x6536;         // 25910
                afPppChecksumTab[0x7] = 0x74BF;         // 29887
                afPppChecksumTab[0x8] = 0x8C48;         // 35912
                afPppChecksumTab[0x9] = 0x9DC1;         // 40385
                afPppChecksumTab[0xA] = 0xAF5A;         // 44890
                afPppChecksumTab[0xB] = 0xBED3;         // 48851
                afPppChecksumTab[0xC] = 0xCA6C;         // 51820
                afPppChecksumTab[0xD] = 0xDBE5;         // 56293
                afPppChecksumTab[0xE] = 0xE97E;         // 59774
                afPppChecksumTab[0xF] = 0xF8F7;         // 63735
                afPppChecksumTab[0x10] = 0x1081;        // 4225
                afPppChecksumTab[0x11] = 0x108;         // 264
                afPppChecksumTab[0x12] = 0x3393;        // 13203
                afPppChecksumTab[0x13] = 0x221A;        // 8730
                afPppChecksumTab[0x14] = 0x56A5;        // 22181
                afPppChecksumTab[0x15] = 0x472C;        // 18220
                afPppChecksumTab[0x16] = 0x75B7;        // 30135
                afPppChecksumTab[0x17] = 0x643E;        // 25662
                afPppChecksumTab[0x18] = 0x9CC9;        // 40137
                afPppChecksumTab[0x19] = 0x8D40;        // 36160
                afPppChecksumTab[0x1A] = 0xBFDB;        // 49115
                afPppChecksumTab[0x1B] = 0xAE52;        // 44626
                afPppChecksumTab[0x1C] = 0xDAED;        // 56045
                afPppChecksumTab[0x1D] = 0xCB64;        // 52068
                afPppChecksumTab[0x1E] = 0xF9FF;        // 63999
                afPppChecksumTab[0x1F] = 0xE876;        // 59510
                afPppChecksumTab[0x20] = 0x2102;        // 8450
                afPppChecksumTab[0x21] = 0x308B;        // 12427
                afPppChecksumTab[0x22] = 0x210;         // 528
                afPppChecksumTab[0x23] = 0x1399;        // 5017
                afPppChecksumTab[0x24] = 0x6726;        // 26406
                afPppChecksumTab[0x25] = 0x76AF;        // 30383
                afPppChecksumTab[0x26] = 0x4434;        // 17460
                afPppChecksumTab[0x27] = 0x55BD;        // 21949
                afPppChecksumTab[0x28] = 0xAD4A;        // 44362
                afPppChecksumTab[0x29] = 0xBCC3;        // 48323
                afPppChecksumTab[0x2A] = 0x8E58;        // 36440
                afPppChecksumTab[0x2B] = 0x9FD1;        // 40913
                afPppChecksumTab[0x2C] = 0xEB6E;        // 60270
                afPppChecksumTab[0x2D] = 0xFAE7;        // 64231
                afPppChecksumTab[0x2E] = 0xC87C;        // 51324
                afPppChecksumTab[0x2F] = 0xD9F5;        // 55797
                afPppChecksumTab[0x30] = 0x3183;        // 12675
                afPppChecksumTab[0x31] = 0x200A;        // 8202
                afPppChecksumTab[0x32] = 0x1291;        // 4753
                afPppChecksumTab[0x33] = 0x318;         // 792
                afPppChecksumTab[0x34] = 0x77A7;        // 30631
                afPppChecksumTab[0x35] = 0x662E;        // 26158
                afPppChecksumTab[0x36] = 0x54B5;        // 21685
                afPppChecksumTab[0x37] = 0x453C;        // 17724
                afPppChecksumTab[0x38] = 0xBDCB;        // 48587
                afPppChecksumTab[0x39] = 0xAC42;        // 44098
                afPppChecksumTab[0x3A] = 0x9ED9;        // 40665
                afPppChecksumTab[0x3B] = 0x8F50;        // 36688
                afPppChecksumTab[0x3C] = 0xFBEF;        // 64495
                afPppChecksumTab[0x3D] = 0xEA66;        // 60006
                afPppChecksumTab[0x3E] = 0xD8FD;        // 55549
                afPppChecksumTab[0x3F] = 0xC974;        // 51572
                afPppChecksumTab[0x40] = 0x4204;        // 16900
                afPppChecksumTab[0x41] = 0x538D;        // 21389
                afPppChecksumTab[0x42] = 0x6116;        // 24854
                afPppChecksumTab[0x43] = 0x709F;        // 28831
                afPppChecksumTab[0x44] = 0x420;         // 1056
                afPppChecksumTab[0x45] = 0x15A9;        // 5545
                afPppChecksumTab[0x46] = 0x2732;        // 10034
                afPppChecksumTab[0x47] = 0x36BB;        // 14011
                afPppChecksumTab[0x48] = 0xCE4C;        // 52812
                afPppChecksumTab[0x49] = 0xDFC5;        // 57285
                afPppChecksumTab[0x4A] = 0xED5E;        // 60766
                afPppChecksumTab[0x4B] = 0xFCD7;        // 64727
                afPppChecksumTab[0x4C] = 0x8868;        // 34920
                afPppChecksumTab[0x4D] = 0x99E1;        // 39393
                afPppChecksumTab[0x4E] = 0xAB7A;        // 43898
                afPppChecksumTab[0x4F] = 0xBAF3;        // 47859
                afPppChecksumTab[0x50] = 0x5285;        // 21125
                afPppChecksumTab[0x51] = 0x430C;        // 17164
                afPppChecksumTab[0x52] = 0x7197;        // 29079
                afPppChecksumTab[0x53] = 0x601E;        // 24606
                afPppChecksumTab[0x54] = 0x14A1;        // 5281
                afPppChecksumTab[0x55] = 0x528;         // 1320
                afPppChecksumTab[0x56] = 0x37B3;        // 14259
                afPppChecksumTab[0x57] = 0x263A;        // 9786
                afPppChecksumTab[0x58] = 0xDECD;        // 57037
                afPppChecksumTab[0x59] = 0xCF44;        // 53060
                afPppChecksumTab[0x5A] = 0xFDDF;        // 64991
                afPppChecksumTab[0x5B] = 0xEC56;        // 60502
                afPppChecksumTab[0x5C] = 0x98E9;        // 39145
                afPppChecksumTab[0x5D] = 0x8960;        // 35168
                afPppChecksumTab[0x5E] = 0xBBFB;        // 48123
                afPppChecksumTab[0x5F] = 0xAA72;        // 43634
                afPppChecksumTab[0x60] = 0x6306;        // 25350
                afPppChecksumTab[0x61] = 0x728F;        // 29327
                afPppChecksumTab[0x62] = 0x4014;        // 16404
                afPppChecksumTab[0x63] = 0x519D;        // 20893
                afPppChecksumTab[0x64] = 0x2522;        // 9506
                afPppChecksumTab[0x65] = 0x34AB;        // 13483
                afPppChecksumTab[0x66] = 0x630;         // 1584
                afPppChecksumTab[0x67] = 0x17B9;        // 6073
                afPppChecksumTab[0x68] = 0xEF4E;        // 61262
                afPppChecksumTab[0x69] = 0xFEC7;        // 65223
                afPppChecksumTab[0x6A] = 0xCC5C;        // 52316
                afPppChecksumTab[0x6B] = 0xDDD5;        // 56789
                afPppChecksumTab[0x6C] = 0xA96A;        // 43370
                afPppChecksumTab[0x6D] = 0xB8E3;        // 47331
                afPppChecksumTab[0x6E] = 0x8A78;        // 35448
                afPppChecksumTab[0x6F] = 0x9BF1;        // 39921
                afPppChecksumTab[0x70] = 0x7387;        // 29575
                afPppChecksumTab[0x71] = 0x620E;        // 25102
                afPppChecksumTab[0x72] = 0x5095;        // 20629
                afPppChecksumTab[0x73] = 0x411C;        // 16668
                afPppChecksumTab[0x74] = 0x35A3;        // 13731
                afPppChecksumTab[0x75] = 0x242A;        // 9258
                afPppChecksumTab[0x76] = 0x16B1;        // 5809
                afPppChecksumTab[0x77] = 0x738;         // 1848
                afPppChecksumTab[0x78] = 0xFFCF;        // 65487
                afPppChecksumTab[0x79] = 0xEE46;        // 60998
                afPppChecksumTab[0x7A] = 0xDCDD;        // 56541
                afPppChecksumTab[0x7B] = 0xCD54;        // 52564
                afPppChecksumTab[0x7C] = 0xB9EB;        // 47595
                afPppChecksumTab[0x7D] = 0xA862;        // 43106
                afPppChecksumTab[0x7E] = 0x9AF9;        // 39673
                afPppChecksumTab[0x7F] = 0x8B70;        // 35696
                afPppChecksumTab[0x80] = 0x8408;        // 33800
                afPppChecksumTab[0x81] = 0x9581;        // 38273
                afPppChecksumTab[0x82] = 0xA71A;        // 42778
                afPppChecksumTab[0x83] = 0xB693;        // 46739
                afPppChecksumTab[0x84] = 0xC22C;        // 49708
                afPppChecksumTab[0x85] = 0xD3A5;        // 54181
                afPppChecksumTab[0x86] = 0xE13E;        // 57662
                afPppChecksumTab[0x87] = 0xF0B7;        // 61623
                afPppChecksumTab[0x88] = 0x840;         // 2112
                afPppChecksumTab[0x89] = 0x19C9;        // 6601
                afPppChecksumTab[0x8A] = 0x2B52;        // 11090
                afPppChecksumTab[0x8B] = 0x3ADB;        // 15067
                afPppChecksumTab[0x8C] = 0x4E64;        // 20068
                afPppChecksumTab[0x8D] = 0x5FED;        // 24557
                afPppChecksumTab[0x8E] = 0x6D76;        // 28022
                afPppChecksumTab[0x8F] = 0x7CFF;        // 31999
                afPppChecksumTab[0x90] = 0x9489;        // 38025
                afPppChecksumTab[0x91] = 0x8500;        // 34048
                afPppChecksumTab[0x92] = 0xB79B;        // 47003
                afPppChecksumTab[0x93] = 0xA612;        // 42514
                afPppChecksumTab[0x94] = 0xD2AD;        // 53933
                afPppChecksumTab[0x95] = 0xC324;        // 49956
                afPppChecksumTab[0x96] = 0xF1BF;        // 61887
                afPppChecksumTab[0x97] = 0xE036;        // 57398
                afPppChecksumTab[0x98] = 0x18C1;        // 6337
                afPppChecksumTab[0x99] = 0x948;         // 2376
                afPppChecksumTab[0x9A] = 0x3BD3;        // 15315
                afPppChecksumTab[0x9B] = 0x2A5A;        // 10842
                afPppChecksumTab[0x9C] = 0x5EE5;        // 24293
                afPppChecksumTab[0x9D] = 0x4F6C;        // 20332
                afPppChecksumTab[0x9E] = 0x7DF7;        // 32247
                afPppChecksumTab[0x9F] = 0x6C7E;        // 27774
                afPppChecksumTab[0xA0] = 0xA50A;        // 42250
                afPppChecksumTab[0xA1] = 0xB483;        // 46211
                afPppChecksumTab[0xA2] = 0x8618;        // 34328
                afPppChecksumTab[0xA3] = 0x9791;        // 38801
                afPppChecksumTab[0xA4] = 0xE32E;        // 58158
                afPppChecksumTab[0xA5] = 0xF2A7;        // 62119
                afPppChecksumTab[0xA6] = 0xC03C;        // 49212
                afPppChecksumTab[0xA7] = 0xD1B5;        // 53685
                afPppChecksumTab[0xA8] = 0x2942;        // 10562
                afPppChecksumTab[0xA9] = 0x38CB;        // 14539
                afPppChecksumTab[0xAA] = 0xA50;         // 2640
                afPppChecksumTab[0xAB] = 0x1BD9;        // 7129
                afPppChecksumTab[0xAC] = 0x6F66;        // 28518
                afPppChecksumTab[0xAD] = 0x7EEF;        // 32495
                afPppChecksumTab[0xAE] = 0x4C74;        // 19572
                afPppChecksumTab[0xAF] = 0x5DFD;        // 24061
                afPppChecksumTab[0xB0] = 0xB58B;        // 46475
                afPppChecksumTab[0xB1] = 0xA402;        // 41986
                afPppChecksumTab[0xB2] = 0x9699;        // 38553
                afPppChecksumTab[0xB3] = 0x8710;        // 34576
                afPppChecksumTab[0xB4] = 0xF3AF;        // 62383
                afPppChecksumTab[0xB5] = 0xE226;        // 57894
                afPppChecksumTab[0xB6] = 0xD0BD;        // 53437
                afPppChecksumTab[0xB7] = 0xC134;        // 49460
                afPppChecksumTab[0xB8] = 0x39C3;        // 14787
                afPppChecksumTab[0xB9] = 0x284A;        // 10314
                afPppChecksumTab[0xBA] = 0x1AD1;        // 6865
                afPppChecksumTab[0xBB] = 0xB58;         // 2904
                afPppChecksumTab[0xBC] = 0x7FE7;        // 32743
                afPppChecksumTab[0xBD] = 0x6E6E;        // 28270
                afPppChecksumTab[0xBE] = 0x5CF5;        // 23797
                afPppChecksumTab[0xBF] = 0x4D7C;        // 19836
                afPppChecksumTab[0xC0] = 0xC60C;        // 50700
                afPppChecksumTab[0xC1] = 0xD785;        // 55173
                afPppChecksumTab[0xC2] = 0xE51E;        // 58654
                afPppChecksumTab[0xC3] = 0xF497;        // 62615
                afPppChecksumTab[0xC4] = 0x8028;        // 32808
                afPppChecksumTab[0xC5] = 0x91A1;        // 37281
                afPppChecksumTab[0xC6] = 0xA33A;        // 41786
                afPppChecksumTab[0xC7] = 0xB2B3;        // 45747
                afPppChecksumTab[0xC8] = 0x4A44;        // 19012
                afPppChecksumTab[0xC9] = 0x5BCD;        // 23501
                afPppChecksumTab[0xCA] = 0x6956;        // 26966
                afPppChecksumTab[0xCB] = 0x78DF;        // 30943
                afPppChecksumTab[0xCC] = 0xC60;         // 3168
                afPppChecksumTab[0xCD] = 0x1DE9;        // 7657
                afPppChecksumTab[0xCE] = 0x2F72;        // 12146
                afPppChecksumTab[0xCF] = 0x3EFB;        // 16123
                afPppChecksumTab[0xD0] = 0xD68D;        // 54925
                afPppChecksumTab[0xD1] = 0xC704;        // 50948
                afPppChecksumTab[0xD2] = 0xF59F;        // 62879
                afPppChecksumTab[0xD3] = 0xE416;        // 58390
                afPppChecksumTab[0xD4] = 0x90A9;        // 37033
                afPppChecksumTab[0xD5] = 0x8120;        // 33056
                afPppChecksumTab[0xD6] = 0xB3BB;        // 46011
                afPppChecksumTab[0xD7] = 0xA232;        // 41522
                afPppChecksumTab[0xD8] = 0x5AC5;        // 23237
                afPppChecksumTab[0xD9] = 0x4B4C;        // 19276
                afPppChecksumTab[0xDA] = 0x79D7;        // 31191
                afPppChecksumTab[0xDB] = 0x685E;        // 26718
                afPppChecksumTab[0xDC] = 0x1CE1;        // 7393
                afPppChecksumTab[0xDD] = 0xD68;         // 3432
                afPppChecksumTab[0xDE] = 0x3FF3;        // 16371
                afPppChecksumTab[0xDF] = 0x2E7A;        // 11898
                afPppChecksumTab[0xE0] = 0xE70E;        // 59150
                afPppChecksumTab[0xE1] = 0xF687;        // 63111
                afPppChecksumTab[0xE2] = 0xC41C;        // 50204
                afPppChecksumTab[0xE3] = 0xD595;        // 54677
                afPppChecksumTab[0xE4] = 0xA12A;        // 41258
                afPppChecksumTab[0xE5] = 0xB0A3;        // 45219
                afPppChecksumTab[0xE6] = 0x8238;        // 33336
                afPppChecksumTab[0xE7] = 0x93B1;        // 37809
                afPppChecksumTab[0xE8] = 0x6B46;        // 27462
                afPppChecksumTab[0xE9] = 0x7ACF;        // 31439
                afPppChecksumTab[0xEA] = 0x4854;        // 18516
                afPppChecksumTab[0xEB] = 0x59DD;        // 23005
                afPppChecksumTab[0xEC] = 0x2D62;        // 11618
                afPppChecksumTab[0xED] = 0x3CEB;        // 15595
                afPppChecksumTab[0xEE] = 0xE70;         // 3696
                afPppChecksumTab[0xEF] = 0x1FF9;        // 8185
                afPppChecksumTab[0xF0] = 0xF78F;        // 63375
                afPppChecksumTab[0xF1] = 0xE606;        // 58886
                afPppChecksumTab[0xF2] = 0xD49D;        // 54429
                afPppChecksumTab[0xF3] = 0xC514;        // 50452
                afPppChecksumTab[0xF4] = 0xB1AB;        // 45483
                afPppChecksumTab[0xF5] = 0xA022;        // 40994
                afPppChecksumTab[0xF6] = 0x92B9;        // 37561
                afPppChecksumTab[0xF7] = 0x8330;        // 33584
                afPppChecksumTab[0xF8] = 0x7BC7;        // 31687
                afPppChecksumTab[0xF9] = 0x6A4E;        // 27214
                afPppChecksumTab[0xFA] = 0x58D5;        // 22741
                afPppChecksumTab[0xFB] = 0x495C;        // 18780
                afPppChecksumTab[0xFC] = 0x3DE3;        // 15843
                afPppChecksumTab[0xFD] = 0x2C6A;        // 11370
                afPppChecksumTab[0xFE] = 0x1EF1;        // 7921
                afPppChecksumTab[0xFF] = 0xF78;         // 3960
            }
            catch (Exception ex)
            {
                vfStrErrorString = ("Class name: " + Name) + "\r\n\r\nError source: "
                    + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace +
                    "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }
        }

        // This function prints the message sent
        private void Log(string s)
        {
            try
            {
                // Forwards a message to the Stampa callback when one was given; any exception
                // thrown by the callback is swallowed.
                if (Stampa != null)
                {
                    Stampa(s);
                }
            }
            catch (Exception ex)
            {
            }
        }

        // --------------------
        // --- Constructors ---
        // --------------------
        // Initialization Class
        public FSMFlash(COMHandle.StampaDel Stampa, COMHandle COMHandle)
        {

            // Variables init
            afPppChecksumTab = new ushort[256];
            // Sets defaults: cfCOMPLETE mode, TESTBENCH caller, the 1500000 baud code and both
            // machines at their initial states. The checksum table is only allocated here;
            // sPrg_InitVar fills it at the start of each run.
            vfActualState = cfFSM_INIT;
            FSM_status_prev = cfFSM_INIT;
            vfInitState = cfFSM_INIT;
            vfExitState = cfFSM_END;
            vfErrorState = cfFSM_INIT;
            vfAbortState = cfFSM_ABORT;
            vfProgrammingBaudRate = cfINQ_BR_1500000;
            vfStartTimer = cfWAKEUPFROMRESET;
            vfAutoAdjBitRateRepeat = 0;  // repeat  on status error
            vfTxCounter = 0;
            vfRxCounter = 0;
            cf_FileTypeTable = new[] { "FIRMWARE", "TABLE" };
            vfFileType = 0;
            vfProgrammingState = cfPRG_INIT;
            vfProgramAddress = 0;
            vfStartAddress = 0;
            vfMemoryProgrammed = 0;
            vfApplicationSize = 0;
            // Starting bar step, replaced by the file-based value in fPrg_FlashNewFwCheck before
            // any block request is counted.
            vfProgressValue = cfWAITSTATEOPENCOM;
            vfWaitTime = cfWAITSTATEREADHEAD;

            // Class init
            vfCOMHandle = null;
            vfM5FHandle = new M5FHandle();
            vfRxBuffer = new RxBufferM5f();

            // Class callback
            this.Stampa = Stampa;

            // Class external callback
            vfCOMHandle = COMHandle;

            // Default mode
            vfBootResetMcu = false;
            vfBootProgrMcu = false;
            vfBootIdentify = false;
            vfUserBootModeActive = eFlashModes.cfCOMPLETE;
            FlashProgramCaller = EnumProgramCaller.TESTBENCH; // The caller does not want to flash fw to RENRORIX
            vfCPUSelect = false;
            // Init version buffers
            vfLoaderVersionRead = new string[3];
            // Three slots each, of which micro 0 and 1 are written and cleared by the shown code.
            vfFirmwareVersionRead = new string[3];
        }

        /// <summary>
        /// Block request as read from a BR reply: start offset into the file data and byte count.
        /// </summary>
        public struct PROGRAMDATASTRUCT
        {
            public uint StartDataAddr;
            public uint LengthData;
        }

        /// <summary>
        /// Output record written by the steps: ProgressBar on a 0 to 10000 scale; ProgressStr
        /// holding the latest step message, replaced rather than appended except on the second
        /// identification round; Tx and Rx log lines with tick times, written only when VerboseEn
        /// is set; Verbose, set true with version and flashing messages and false with routine
        /// ones; ColorTxt for the text colour.
        /// </summary>
        public struct PROGRESSHANDLE
        {
            public int ProgressBar;
            public string ProgressStr;
            public string LogTxStr;
            public string LogRxStr;
            public long LogTxTime;
            public long LogRxTime;
            public bool VerboseEn;
            public bool Verbose;
            public Color ColorTxt;
        }

        /// <summary>
        /// Delegate taking one string; the Stampa field and the constructor use COMHandle.StampaDel
        /// instead.
        /// </summary>
        public delegate void StampaDel(string s);

        /// <summary>
        /// Header fields of a received reply: Length is the total packet size from the length
        /// field, Cmd the two command characters, CheckSum the received checksum assembled LSB
        /// first. Data is not filled by fReceiveData.
        /// </summary>
        public struct USERBOOTPACKET
        {
            public ushort Length;
            public char[] Cmd;
            public byte[] Data;
            public ushort CheckSum;
        }

        /// <summary>
        /// Run modes chosen through vfUserBootModeActive. cfCOMPLETE detects the board, resets it
        /// into boot mode, reads versions, flashes, reads the new version, resets by command,
        /// closes the port and drives the pins back to normal mode. cfPROGRAMONLY does the same
        /// serial work starting from opening the port, with no pin states. cfRESETONLY detects the
        /// board and drives the pins only. cfIDENTIFYONLY reads versions and resets, repeating for
        /// the second micro of a two-micro board.
        /// </summary>
        public enum eFlashModes
        {
            cfCOMPLETE,
            cfPROGRAMONLY,
            cfRESETONLY,
            cfIDENTIFYONLY,
        }
    }
}
