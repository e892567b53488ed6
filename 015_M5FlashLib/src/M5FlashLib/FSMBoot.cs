/*
 * Holds the constant tables and shared fields of a partial class that runs a boot-loader
 * conversation with a microcontroller over a serial port as numbered states, plus the one method
 * that moves it to a new top-level state. Three families of ushort state codes are kept apart by
 * range: top-level states below 0x100, inquiry states in 0x0110–0x01FF and programming states in
 * 0x0210–0x02FF, each with zero as its initial value. Command bytes, expected replies and error
 * codes come in matched pairs for the two chip families listed in micro_family_str; the second
 * family uses framed packets with a header, a length, a checksum and an end byte. All progress
 * lives in instance fields, so sTransitionFSM and the per-state code share vfActualState,
 * RX64M_Fsm_Status, the retry counter and the timer.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace M5FlashLib {
    public partial class FSMBoot {
        public const string Name = "FSMBoot";
        /// <summary>
        /// All four of these waits are zero, so any pause built from them has no delay as set;
        /// raise a value here to add one.
        /// </summary>
        const int cfWAITSTATEINRESET = 0;   //wait reset before start
        const int cfWAITSTATEOPENCOM = 0;   //wait 1mS after open com
        const int cfWAITSTATEAFTERRESET = 0;    //wait reset end
        const int cfWAKEUPFROMRESET = 0;    //wait 1mS after reset
        const int cfWAITSTATETHREAD = 1;    //wait after receive
        const int cfWAITSTATESECONDKEY = 5; //wait answer second key
        const int cfWAITSTATEEEPROM = 8000;   //wait 8000 iterations of 1ms in order to complete the data block erasure
        const byte cfWAITCYCLESSECONDKEY = 10;  //wait cycles for finishing second key 
        const byte cfAA_MAXNRTRY = 30;  //max repetition in autobitrate selection
        /// <summary>
        /// Auto bit-rate handshake bytes: the host's first key and the chip's first reply are both
        /// 0x00. The host then sends 0x55 and expects 0xE6, or 0xC1 for the second family.
        /// cfAA_MAXNRTRY sets the limit at 30 repetitions.
        /// </summary>
        const byte cfAA_HOSTSENDFIRSTKEY = 0x00;    //Host send 0x00 in autobitrate  
        const byte cfAA_RXSENDFIRSTRESP = 0x00; //Receive 0x00 in reset phase
        const byte cfAA_HOSTSENDSECONDKEY = 0x55;   //Host send 0x55 in autobitrate
        const byte cfAA_RXSENDSECONDRESP = 0xE6;    //Receive 0xE6 in reset phase (normal)
        const byte cfAA_RXSENDSECONDRESP_RX64M = 0xC1;    //Receive 0xC1 in reset phase (normal)

        // ---------  finite state machine
        const ushort cfFSM_INIT = 0x00;
        /// <summary>
        /// These hex values are labels, not a sequence: cfFSM_END is 0x11, which falls between
        /// USBCONN and FTDIEEPROM, and FSM_RX64M_FSM_STS is 0x41, placed just after WAITINQUIRY.
        /// Compare states for equality rather than by order. Every code here fits in one byte, as
        /// the byte parameter of sTransitionFSM requires.
        /// </summary>
        const ushort cfFSM_USBCONN = 0x10;
        const ushort cfFSM_FTDIEEPROM = 0x12;
        const ushort cfFSM_UNMOUNTUSB = 0x13;
        const ushort cfFSM_COMBAUDRATE = 0x15;
        const ushort cfFSM_OPENCOM = 0x18;
        const ushort cfFSM_RESET = 0x20;
        const ushort cfFSM_BOOTMODE = 0x21;
        const ushort cfFSM_BITRATEADJUST = 0x30;
        const ushort cfFSM_BITRATEADJUSTEND = 0x31;
        const ushort cfFSM_WAITINQUIRY = 0x40;
        const ushort FSM_RX64M_FSM_STS = 0x41;
        const ushort cfFSM_WAITIDCODE = 0x50;
        const ushort cfFSM_PROGRAMMING = 0x60;
        const ushort cfFSM_CLOSESERIAL = 0x65;
        const ushort cfFSM_RESETAFTERPROGRAMMING = 0x70;
        const ushort cfFSM_USERBOOTAFTERRESET = 0x80;
        const ushort cfFSM_ABORT = 0x90;
        const ushort cfFSM_END = 0x11;
        // ----------  finite state machine state
        const byte cf_OK = 0b_0000_0001;
        /// <summary>
        /// The non-zero flags are distinct single bits (0x01, 0x08, 0x10, 0x20, 0x80), so several
        /// can be ORed into one byte and tested with &amp;. cf_WAIT is zero and sets no bit, so a
        /// value equals cf_WAIT only when none of the others is set.
        /// </summary>
        const byte cf_END = 0b_0001_0000;            //used in PROGRAMMING EEPROM Block
        const byte cf_USER = 0b_0010_0000;
        const byte cf_ERROR = 0b_1000_0000;
        const byte cf_WAIT = 0b_0000_0000;
        const byte cf_GPIOMode = 0b_0000_1000;
        public const ushort cfNOWAITSTATEFORLIST = 0;
        public const ushort cfMOUNTWAITSTATEFORLIST = 5;

        // -------------    cmd constants --------------------

        // ---------  Inquiry commands
        const byte cfINQ_SUPPORTEDDEVICECMD = 0x20;
        /// <summary>
        /// Each selection command sits 0x10 below its matching inquiry: supported device 0x20 pairs
        /// with select 0x10, and clock mode 0x21 pairs with select 0x11.
        /// </summary>
        const byte cfINQ_DEVICESELECTCMD = 0x10;
        const byte cfINQ_CLOCKMODECMD = 0x21;
        const byte cfINQ_CLOCKMODESELECTCMD = 0x11;
        const byte cfINQ_MULTIPRATIOCMD = 0x22;
        const byte cfINQ_OPERTINGFREQCMD = 0x23;
        const byte cfINQ_USERBOOTINFOCMD = 0x24;
        const byte cfINQ_USERINFOCMD = 0x25;
        const byte cfINQ_ERASUREBLOCKINFOCMD = 0x26;
        const byte cfINQ_PROGRAMSIZECMD = 0x27;
        const byte cfINQ_NEWBITRATESELCMD = 0x3F;
        const byte cfINQ_NEWBITRATECONFCMD = 0x06;
        const byte cfINQ_PROGRAMERASURECMD = 0x40;
        const byte cfINQ_PROGRAMSTATUSCMD = 0x4F;
        // ---------  Inquiry responnses
        const byte cfINQ_SUPPORTEDDEVICERESP = 0x30;
        /// <summary>
        /// For the inquiries 0x20 to 0x27, the reply code is the command plus 0x10 (0x20 gives
        /// 0x30, 0x27 gives 0x37). Selections and the new bit-rate step are acknowledged with 0x06
        /// instead. A reply of 0x80 means the command was refused.
        /// </summary>
        const byte cfINQ_DEVICESELECTRESP = 0x06;
        const byte cfINQ_CLOCKMODERESP = 0x31;
        const byte cfINQ_CLOCKMODESELECTRESP = 0x06;
        const byte cfINQ_MULTIPRATIORESP = 0x32;
        const byte cfINQ_OPERTINGFREQRESP = 0x33;
        const byte cfINQ_USERBOOTINFORESP = 0x34;
        const byte cfINQ_USERINFORESP = 0x35;
        const byte cfINQ_ERASUREBLOCKINFORESP = 0x36;
        const byte cfINQ_PROGRAMSIZERESP = 0x37;
        const byte cfINQ_NEWBITRATESELRESP = 0x06;
        const byte cfINQ_PROGRAMSTATUSRESP = 0x5F;
        const byte cfINQ_ERRORRESP = 0x80;
        const byte cfINQ_PROTECTIONENABLED = 0x16;
        const byte cfINQ_PROTECTIONDISABLED = 0x26;
        // ---------  Inquiry state
        const ushort cfINQ_INIT = 0x00;
        /// <summary>
        /// Inquiry states use 0x01n0 codes with sub-steps in the low nibble, for example 0x0170 to
        /// 0x0173 for the new bit-rate handshake; cfINQ_END at 0x1FF bounds the range. Because they
        /// exceed 0xFF, none of these codes can pass through the byte parameter of sTransitionFSM.
        /// </summary>
        const ushort cfINQ_SUPPORTEDDEV = 0x0110;
        const ushort cfINQ_DEVICESELECTION = 0x0120;
        const ushort cfINQ_CLOCKMODE = 0x0130;
        const ushort cfINQ_CLOCKMODESEL = 0x0140;
        const ushort cfINQ_MULTRATIO = 0x0150;
        const ushort cfINQ_OPERFREQUENCY = 0x0160;
        const ushort cfINQ_NEWBITRATESEL = 0x0170;
        const ushort cfINQ_NEWBITRATESELWAIT = 0x0171;
        const ushort cfINQ_NEWBITRATESELCONF = 0x0172;
        const ushort cfINQ_NEWBITRATESELOK = 0x0173;
        const ushort cfINQ_USERBOOTAREAINFO = 0x0180;
        const ushort cfINQ_USERAREAINFO = 0x0190;
        const ushort cfINQ_ERASUREBLOCKINFO = 0x01A0;
        const ushort cfINQ_PROGERASE = 0x01B0;
        const ushort cfINQ_PROGRAMSTATUS = 0x01C0;
        const ushort cfINQ_END = 0x1FF;                  //limit
        // ---------  Inquiry const param
        const byte cfINQ_MAXCLOCKMODESUPP = 9;     //max clock mode supported
        const byte cfINQ_MAXBOOTAREASUPP = 16;     //max boot area supported
        const byte cfINQ_MAXMULTIRATIOSUPP = 64;     //max multi freq ratio supported
        const byte cfINQ_MAXOPERATFREQSUPP = 64;     //max oper freq ratio supported
        const ushort cfWAITSTATEREAD = 250;                //max time for rx characters
        const ushort cfWAITSTATENEWBITRATE = 20;                //max time for rx characters afte. set bit rate
        const ushort cfWAITSTATEERASE = 18000;              //max time waiting erasure
        const ushort cfWAITSTATECHECKSUM = 2000;               //max time checking checksum
        // ---------- answer to inquiry command list
        const byte cfINQ_NOERR = 0x00;
        /// <summary>
        /// The error codes are grouped by range: 0x11 for a checksum mismatch, 0x21–0x2B for
        /// rejected parameters such as device, clock mode, frequency, block number, address or
        /// size, and 0x51–0x54 for erase, program and selection failures. cfINQ_COMMANDERR has the
        /// same value as cfINQ_ERRORRESP.
        /// </summary>
        const byte cfINQ_CHECKSUMERR = 0x11;
        const byte cfINQ_INCORRDEVERR = 0x21;
        const byte cfINQ_INCORRCLOCKMODEERR = 0x22;
        const byte cfINQ_BITRATESELECTERR = 0x24;
        const byte cfINQ_INPUTFREQERR = 0x25;
        const byte cfINQ_MULTRATIOERR = 0x26;
        const byte cfINQ_OPERATINGFREQERR = 0x27;
        const byte cfINQ_BLOCKNUMBERERR = 0x29;
        const byte cfINQ_ADDRESSERR = 0x2A;
        const byte cfINQ_DATASIZEERR = 0x2B;
        const byte cfINQ_ERASUREERR = 0x51;
        const byte cfINQ_INCOMPLETEERASUREERR = 0x52;
        const byte cfINQ_PROGRAMMINGERR = 0x53;
        const byte cfINQ_SELECTIONERR = 0x54;            //SERIAL wring bitrate selection
        const byte cfINQ_COMMANDERR = 0x80;
        const byte cfINQ_BITRATEADJUSTCONFERR = 0xFF;
        //The value is divided by 100
        const ushort cfINQ_BR_9600 = 9600 / 100;
        /// <summary>
        /// Dividing by 100 keeps each rate inside a ushort: 115200 is above 65535, but 115200 / 100
        /// = 1152 fits. Every listed rate is a multiple of 100, so the integer division loses
        /// nothing (76800 gives exactly 768).
        /// </summary>
        const ushort cfINQ_BR_19200 = 19200 / 100;
        const ushort cfINQ_BR_38400 = 38400 / 100;
        const ushort cfINQ_BR_57600 = 57600 / 100;
        const ushort cfINQ_BR_76800 = 76800 / 100;
        const ushort cfINQ_BR_115200 = 115200 / 100;

        // ---------  Programming commands
        const byte cfPRG_BOOTPROGRAMSELECTCMD = 0x42;
        const byte cfPRG_USERPROGRAMSELECTCMD = 0x43;
        const byte cfPRG_PROGRAMMINGCMD = 0x50;
        const byte cfPRG_ERASURESELECTCMD = 0x48;
        const byte cfPRG_BLOCKERASURECMD = 0x58;
        const byte cfPRG_MEMORYREADCMD = 0x52;
        const byte cfPRG_BOOTCHECKSUMCMD = 0x4A;
        const byte cfPRG_USERCHECKSUMCMD = 0x4B;
        const byte cfPRG_BOOTBLANKCHECKCMD = 0x4C;
        const byte cfPRG_USERBLANKCHECKCMD = 0x4D;
        // ----------  Programming responses
        const byte cfPRG_BOOTPROGRAMSELECTRESP = 0x06;
        /// <summary>
        /// Select, program, erase and blank-check commands all share the acknowledge byte 0x06.
        /// Checksum replies are the command plus 0x10 (0x4A gives 0x5A, 0x4B gives 0x5B), and
        /// memory read answers with its own code, 0x52.
        /// </summary>
        const byte cfPRG_USERPROGRAMSELECTRESP = 0x06;
        const byte cfPRG_PROGRAMMINGRESP = 0x06;
        const byte cfPRG_ERASURESELECTRESP = 0x06;
        const byte cfPRG_BLOCKERASURERESP = 0x06;
        const byte cfPRG_MEMORYREADRESP = 0x52;
        const byte cfPRG_BOOTCHECKSUMRESP = 0x5A;
        const byte cfPRG_USERCHECKSUMRESP = 0x5B;
        const byte cfPRG_BOOTBLANKCHECKRESP = 0x06;
        const byte cfPRG_USERBLANKCHECKRESP = 0x06;
        const byte cfPRG_ERRORRESP = 0x80;
        // ---------  Programming state
        const ushort cfPRG_INIT = 0x000;        //init state
        const ushort cfPRG_BOOTSEL = 0x210;        //selection boot area
        const ushort cfPRG_USERSEL = 0x220;        //selection user area
        const ushort cfPRG_BOOTPROGRAM = 0x230;        //transmission boot area
        const ushort cfPRG_BOOTPROGRAMSEND = 0x231;        //transmission boot area
        const ushort cfPRG_BOOTPROGRAMEND = 0x232;        //transmission boot area
        const ushort cfPRG_USERPROGRAM = 0x240;        //transmission user area
        const ushort cfPRG_BOOTCHECKSUM = 0x250;        //check sum for boot area
        const ushort cfPRG_USERCHECKSUM = 0x260;        //check sum for user area
        const ushort cfPRG_END = 0x2FF;
        // ---------  Programming unit constants
        const ushort cfPRG_CMD_I = 0x00;
        /// <summary>
        /// Byte offsets in a programming packet: the command is at 0, a four-byte address at 1 to
        /// 4, and data from 5 onward. A full block of cfPRG_MAXBLOCKDATA bytes therefore fills
        /// positions 5 to 260.
        /// </summary>
        const ushort cfPRG_ADDR_I = 0x01;
        const ushort cfPRG_DATA_I = 0x05;
        const ushort cfPRG_MAXBLOCKDATA = 256;            //max byte 256 from 0 to 255
        /// <summary>
        /// 0xFFFFFFFF is uint.MaxValue, the top of the 32-bit address space.
        /// </summary>
        const uint cfPRG_ADDRENDING = 0XFFFFFFFF;     //max physical address for RX210
        /// <summary>
        /// Both user boot areas end at cfMEM_USERBOOTENDADDR. From 0xFF7FC000 that span is
        /// 0xFF7FFFFF − 0xFF7FC000 + 1 = 0x4000 (16384) bytes. From 0xFF7F8000 it is 0x8000 (32768)
        /// bytes.
        /// </summary>
        const uint cfMEM_USER_BOOT_START_ADDR_RX21A = 0XFF7FC000;     //physical user boot address start 
        const uint cfMEM_USER_BOOT_START_ADDR_RX64M = 0xFF7F8000;     //physical user boot address start 
        const uint cfMEM_USERBOOTENDADDR = 0xFF7FFFFF;     //physical user boot address end 

        // ----- test on comands responses
        string[] micro_family_str = new string[] { "RX210", "RX64M" };
        private ushort cf_QuartzFreq;
        /// <summary>
        /// sTransitionFSM writes this field together with RX64M_Fsm_Status and the retry counter,
        /// so assigning it directly skips those resets.
        /// </summary>
        public ushort vfActualState;            //state of the finite state machine
        public ushort vfExitState;              //state of exit/*+ cf_END*/
        public ushort vfErrorState;             //state of error/*+ cf_ERROR*/
        public ushort vfAbortState;             //state of error/*+ cf_ERROR*/ + abort
        public ushort vfBootState;              //state of boot    X
        public ushort vfProgrammingBaudRate;    //current baud rate
        public string vfComPort;
        private int vfStartTimer;
        private int vfAutoAdjBitRateRepeat;              //repetition for autobitrate adjustment procedure

        // ------   inquiry variables
        private ushort vfInquiryState;  //state of inquiry procedure
        //------------------ inquiry packet handle
        private SUPPORTEDDEVICERESP vfSuppDevResp;
        private CLOCKMODERESP vfClockModeResp;
        private USERBOOTAREARESP vfUserBootAreaResp;
        //------------------ inquiry packet handle
        private PROGRAMSTATUSRESP vfProgramStatusResp;
        private MULTIRATIOARESP vfMultiRatioResp;
        private OPERATFREQRESP vfOperatFreqResp;
        private ERRORRESP vfErrorResp;
        //-------------------- programming variables
        private uint vCheckSumU32;       //accumolate check sum variable
        private ushort vfProgrammingState;   //state of programming procedure
        private BOOTCHECKSUM vfBootChecksum;     //check sum from MCU

        private uint vfProgramAddress;    //program address
        private uint vfStartAddress;      //start address
        private uint vfMemoryProgrammed;  //memory programmed
        public Int32 vfFirmwareSize;       //dimension from file
        //-------------------- com variable
        public COMHandle vfCOMHandle;     //com port handle for serial function
        private MOTHandle vfMOTHandle;     //MOT file handle 
        private RxBufferMot vfRxBuffer;
        //-------------------- error string    
        private string vfStrErrorString;       //for error localization
        private string vfPathNameFileNameBin;

        public string vfPathNameFileName;

        //-------------------- public error string    
        public string vfFSMErrorHandle;

        //-------------------- public progress report    
        public PROGRESSHANDLE vfFSMProgressHandle;

        //-------------------- public COM report error 
        public string[] vfCOMReport = new string[200];
        /// <summary>
        /// Goes with the fixed 200-slot vfCOMReport above, whose valid indices are 0 to 199.
        /// </summary>
        public Int32 vfCOMReportNum;

        //-------------------- boot mode selection  
        public eBootModes vfBootModeActive;

        public EnumProgramCaller BootProgramCaller;

        //-------------------- CPU Select  
        public bool vfCPUSelect;

        private string vfProcessor;

        private Int32 vfProcessorIndex;

        public byte micro;

        public COMHandle.StampaDel Stampa;
        //===================== RX64M ROUTINE ========================================

        // ---------  RX64M constants
        private const byte FSM_RX64M_DEV_TYPE_ACQ_CMD = 0x00;
        /// <summary>
        /// These 0x00–0x0A codes number the steps of the second family's sequence. They are
        /// separate from the on-wire COM bytes defined further down, such as 0x38 or 0x13.
        /// </summary>
        private const byte FSM_RX64M_ENDIAN_NOTIF_CMD = 0x01;
        private const byte FSM_RX64M_FREQ_SET_CMD = 0x02;
        private const byte FSM_RX64M_BIT_RATE_SET_CMD = 0x03;
        private const byte FSM_RX64M_SYNCHRONIZATION_CMD = 0x04;
        private const byte FSM_RX64M_ID_AUTH_MODE_ACQ_CMD = 0x05;
        private const byte FSM_RX64M_AREA_ERASE_USER_BOOT_AREA_CMD = 0x06;
        private const byte FSM_RX64M_AREA_ERASE_USER_AREA_CMD = 0x07;
        private const byte FSM_RX64M_PROGRAMMING_CMD = 0x08;
        private const byte FSM_RX64M_OFS_SETTING_CMD = 0x09;
        private const byte FSM_RX64M_ENDIAN_SETTING_CMD = 0x0A;

        /// <summary>
        /// These values are sent as the single payload byte of the endian command, whose LNL of
        /// 0x02 covers COM plus this one byte.
        /// </summary>
        private const byte RX64M_BIG_ENDIAN = 0x00;
        private const byte RX64M_LITTLE_ENDIAN = 0x01;

        public bool RX64M_ID_Authentication_Enabled;

        /// <summary>
        /// Sub-step of the framed exchange currently running. Every *_TX_CMD_PACK_STS constant
        /// below is 0, so the reset in sTransitionFSM puts any exchange back at its send step.
        /// </summary>
        private byte RX64M_Fsm_Status;

        //-------------------- command packet byte number and position

        private const byte RX64M_CMD_PCK_SOH = 0x01;
        /// <summary>
        /// Command frame layout: SOH 0x01 at 0, LNH at 1, LNL at 2, COM at 3, then the payload, SUM
        /// and ETX 0x03. In every command defined below, LNL equals one for COM plus the payload
        /// length. For example, programming uses 0x09 for its eight address bytes.
        /// </summary>
        private const byte RX64M_CMD_PCK_SOH_LEN = 0x01;
        private const byte RX64M_CMD_PCK_SOH_POS = 0x00;

        private byte RX64M_CMD_PCK_LNH;
        private const byte RX64M_CMD_PCK_LNH_LEN = 0x01;
        private const byte RX64M_CMD_PCK_LNH_POS = 0x01;

        private byte RX64M_CMD_PCK_LNL;
        private const byte RX64M_CMD_PCK_LNL_LEN = 0x01;
        private const byte RX64M_CMD_PCK_LNL_POS = 0x02;

        private byte RX64M_CMD_PCK_COM;
        private const byte RX64M_CMD_PCK_COM_LEN = 0x01;
        private const byte RX64M_CMD_PCK_COM_POS = 0x03;

        private byte RX64M_CMD_PCK_SUM;
        private const byte RX64M_CMD_PCK_SUM_LEN = 0x01;

        private const byte RX64M_CMD_PCK_ETX = 0x03;
        private const byte RX64M_CMD_PCK_ETX_LEN = 0x01;

        //-------------------- status packet byte number and position

        private const byte RX64M_STS_PCK_SOD = 0x81;
        /// <summary>
        /// Status frames mirror that layout: 0x81 at position 0, the length at 1 and 2, the result
        /// byte at 3, and an error code at 4. ETB 0x17 and ETX 0x03 are the two defined end bytes.
        /// </summary>
        private const byte RX64M_CMD_PCK_SOD_LEN = 0x01;
        private const byte RX64M_CMD_PCK_SOD_POS = 0x00;

        private byte RX64M_STS_PCK_LNH;
        private const byte RX64M_STS_PCK_LNH_LEN = 0x01;
        private const byte RX64M_STS_PCK_LNH_POS = 0x01;

        private byte RX64M_STS_PCK_LNL;
        private const byte RX64M_STS_PCK_LNL_LEN = 0x01;
        private const byte RX64M_STS_PCK_LNL_POS = 0x02;

        private byte RX64M_STS_PCK_RES;
        private const byte RX64M_STS_PCK_RES_LEN = 0x01;
        private const byte RX64M_STS_PCK_RES_POS = 0x03;
        private const byte RX64M_STS_PCK_ERR_POS = 0x04;

        private byte RX64M_STS_PCK_SUM;

        private const byte RX64M_STS_PCK_ETB = 0x17;
        private const byte RX64M_STS_PCK_ETB_LEN = 0x01;

        private const byte RX64M_STS_PCK_ETX = 0x03;
        private const byte RX64M_STS_PCK_ETX_LEN = 0x01;

        //-------------------- commond and status packet buffer

        private Int32 RX64M_Sts;

        /// <summary>
        /// Both buffers are declared without an array, so they stay null until something assigns
        /// one.
        /// </summary>
        private byte[] RX64M_RX_Buf;

        private byte[] RX64M_TX_Buf;


        //-------------------- packet error and move to idle state

        private const byte RX64M_PACKET_ERROR_VAL = 0xC1;
        private const byte RX64M_CHECKSUM_ERROR_VAL = 0xC2;
        private const byte RX64M_FLOW_ERROR_VAL = 0xC3;

        //-------------------- packet error and move to idle state

        private const byte RX64M_RX_DELAY_MS = 100;
        private const byte RX64M_RX_DELAY_25MS = 50;
        private const ushort RX64M_RX_TIMEOUT_MS = 2000;

        //-------------------- device and clock mode select command

        private const byte RX64M_DTA_TX_CMD_PACK_STS = 0;
        /// <summary>
        /// Sub-step numbers restart at 0 for each exchange (DTA, ENC, FS, BRS, SYNC, IDAMA, PRG,
        /// ARER, OFSS, ENDS). RX64M_Fsm_Status therefore only has meaning together with
        /// vfActualState.
        /// </summary>
        private const byte RX64M_DTA_WAIT_TX_CMD_PACK_STS = 1;
        private const byte RX64M_DTA_RX_STS_PACK_STS = 2;
        private const byte RX64M_DTA_CHECK_ANSWER_STS = 3;

        private const byte RX64M_DTA_WAIT_TX_STS_PACK_STS = 4;
        private const byte RX64M_DTA_RX_DATA_PACK_STS = 5;
        private const byte RX64M_DTA_CHECK_DATA_ANSWER_STS = 6;

        private const byte RX64M_DTA_CMD_PCK_LNH_VAL = 0x00;

        /// <summary>
        /// An LNL of 0x01 means this command carries no payload: the length covers COM alone.
        /// </summary>
        private const byte RX64M_DTA_CMD_PCK_LNL_VAL = 0x01;

        private const byte RX64M_DTA_CMD_PCK_COM_VAL = 0x38;
        /// <summary>
        /// Precomputed checksums make the byte sum of LNH, LNL, COM and SUM zero modulo 256. Here
        /// 0x00 + 0x01 + 0x38 = 0x39, and 0x39 + 0xC7 = 0x100.
        /// </summary>
        private const byte RX64M_DTA_CMD_PCK_SUM_VAL = 0xC7;

        private const byte RX64M_DTA_CMD_PCK_RES_OK = 0x38;
        /// <summary>
        /// In every exchange defined here, the error reply is the OK reply with bit 7 set, for
        /// example 0x38 | 0x80 = 0xB8. Bit 7 of the result byte therefore separates failure from
        /// success for all of them.
        /// </summary>
        private const byte RX64M_DTA_CMD_PCK_RES_ERR = 0xB8;

        //-------------------- endian setting

        private const byte RX64M_ENC_TX_CMD_PACK_STS = 0;
        private const byte RX64M_ENC_WAIT_TX_STS_PACK_STS = 1;
        private const byte RX64M_ENC_RX_STS_PACK_STS = 2;
        private const byte RX64M_ENC_CHECK_ANSWER_STS = 3;

        private const byte RX64M_ENC_CMD_PCK_LNH_VAL = 0x00;
        /// <summary>
        /// An LNL of 0x02 covers COM plus one endian byte, either RX64M_BIG_ENDIAN or
        /// RX64M_LITTLE_ENDIAN.
        /// </summary>
        private const byte RX64M_ENC_CMD_PCK_LNL_VAL = 0x02;
        private const byte RX64M_ENC_CMD_PCK_COM_VAL = 0x36;

        private const byte RX64M_ENC_CMD_PCK_RES_OK = 0x36;
        private const byte RX64M_ENC_CMD_PCK_RES_ERR = 0xB6;

        private const byte RX64M_ENC_CMD_ENDIAN_ERROR_VAL = 0xD7;

        //-------------------- bit rate setting

        private const byte RX64M_FS_CMD_PACK_LEN = 14;

        private const byte RX64M_FS_TX_CMD_PACK_STS = 0;
        private const byte RX64M_FS_WAIT_TX_CMD_PACK_STS = 1;
        private const byte RX64M_FS_RX_STS_PACK_STS = 2;
        private const byte RX64M_FS_CHECK_STS_ANSWER_AND_TX_STS = 3;

        private const byte RX64M_FS_WAIT_TX_STS_PACK_STS = 4;
        private const byte RX64M_FS_RX_DATA_PACK_STS = 5;
        private const byte RX64M_FS_CHECK_DATA_ANSWER_STS = 6;

        private const byte RX64M_FS_CMD_PCK_LNH_VAL = 0x00;
        /// <summary>
        /// An LNL of 0x09 covers COM plus four OC bytes and four CC bytes. Adding SOH, LNH, LNL,
        /// SUM and ETX gives the 14 bytes of RX64M_FS_CMD_PACK_LEN, the same frame size as the
        /// programming command.
        /// </summary>
        private const byte RX64M_FS_CMD_PCK_LNL_VAL = 0x09;
        private const byte RX64M_FS_CMD_PCK_COM_VAL = 0x32;
        private const byte RX64M_FS_CMD_PCK_OC1_VAL = 0x00;
        private const byte RX64M_FS_CMD_PCK_OC2_VAL = 0xF4;
        private const byte RX64M_FS_CMD_PCK_OC3_VAL = 0x24;
        private const byte RX64M_FS_CMD_PCK_OC4_VAL = 0x00;
        private const byte RX64M_FS_CMD_PCK_CC1_VAL = 0x07;
        private const byte RX64M_FS_CMD_PCK_CC2_VAL = 0x27;
        private const byte RX64M_FS_CMD_PCK_CC3_VAL = 0x0E;
        private const byte RX64M_FS_CMD_PCK_CC4_VAL = 0x00;

        private const byte RX64M_FS_CMD_PCK_RES_OK = 0x32;
        private const byte RX64M_FS_CMD_PCK_RES_ERR = 0xB2;

        private const byte RX64M_INPUT_FREQUENCY_ERROR_VAL = 0xD1;
        private const byte RX64M_SYS_CLK_FREQUENCY_ERROR_VAL = 0xD2;


        //-------------------- bit rate selection

        private const byte RX64M_BRS_TX_CMD_PACK_STS = 0;
        private const byte RX64M_BRS_WAIT_TX_STS_PACK_STS = 1;
        private const byte RX64M_BRS_RX_STS_PACK_STS = 2;
        private const byte RX64M_BRS_CHECK_ANSWER_STS = 3;

        private const byte RX64M_BRS_CMD_PCK_LNH_VAL = 0x00;
        /// <summary>
        /// An LNL of 0x05 covers COM plus a four-byte payload.
        /// </summary>
        private const byte RX64M_BRS_CMD_PCK_LNL_VAL = 0x05;
        private const byte RX64M_BRS_CMD_PCK_COM_VAL = 0x34;

        private const byte RX64M_BRS_CMD_PCK_RES_OK = 0x34;
        private const byte RX64M_BRS_CMD_PCK_RES_ERR = 0xB4;

        private const byte RX64M_BRS_BIT_RATE_ERR_VAL = 0xD4;

        //-------------------- synchronization

        private const byte RX64M_SYNC_TX_CMD_PACK_STS = 0;
        private const byte RX64M_SYNC_WAIT_TX_STS_PACK_STS = 1;
        private const byte RX64M_SYNC_RX_STS_PACK_STS = 2;
        private const byte RX64M_SYNC_CHECK_ANSWER_STS = 3;

        private const byte RX64M_SYNC_CMD_PCK_LNH_VAL = 0x00;
        private const byte RX64M_SYNC_CMD_PCK_LNL_VAL = 0x01;
        private const byte RX64M_SYNC_CMD_PCK_COM_VAL = 0x00;
        /// <summary>
        /// The checksum rule holds here too: 0x00 + 0x01 + 0x00 + 0xFF = 0x100, which is zero
        /// modulo 256.
        /// </summary>
        private const byte RX64M_SYNC_CMD_PCK_SUM_VAL = 0xFF;

        private const byte RX64M_SYNC_CMD_PCK_RES_OK = 0x00;
        /// <summary>
        /// In this exchange the OK reply is 0x00, so the error reply with bit 7 set is exactly
        /// 0x80.
        /// </summary>
        private const byte RX64M_SYNC_CMD_PCK_RES_ERR = 0x80;

        private const byte RX64M_SYNC_CMD_CON_PROHIBITION_VAL = 0xDC;

        //-------------------- ID authentication
        private const byte RX64M_IDAMA_TX_CMD_PACK_STS = 0;
        private const byte RX64M_IDAMA_WAIT_TX_STS_PACK_STS = 1;
        private const byte RX64M_IDAMA_RX_STS_PACK_STS = 2;
        private const byte RX64M_IDAMA_CHECK_ANSWER_1_STS = 3;

        private const byte RX64M_IDAMA_WAIT_TX_STS_1_PACK_STS = 4;
        private const byte RX64M_IDAMA_RX_DATA_PACK_STS = 5;
        private const byte RX64M_IDAMA_CHECK_DATA_ANSWER_STS = 6;

        private const byte RX64M_IDAMA_CMD_PCK_LNH_VAL = 0x00;

        private const byte RX64M_IDAMA_CMD_PCK_LNL_VAL = 0x01;
        private const byte RX64M_IDAMA_CMD_PCK_COM_VAL = 0x2C;
        /// <summary>
        /// 0x00 + 0x01 + 0x2C = 0x2D, and 0x2D + 0xD3 = 0x100, which is zero modulo 256.
        /// </summary>
        private const byte RX64M_IDAMA_CMD_PCK_SUM_VAL = 0xD3;

        private const byte RX64M_IDAMA_CMD_PCK_RES_OK = 0x2C;
        private const byte RX64M_IDAMA_CMD_PCK_RES_ERR = 0xAC;

        //-------------------- programming

        private const byte RX64M_PRG_TX_CMD_PACK_STS = 0;
        /// <summary>
        /// Programming takes two rounds. Steps 0 to 3 send the command frame and check its status
        /// reply. Steps 4 to 7 send the data frame and check the second reply.
        /// </summary>
        private const byte RX64M_PRG_WAIT_TX_STS_PACK_STS = 1;

        private const byte RX64M_PRG_RX_STS_PACK_STS = 2;
        private const byte RX64M_PRG_CHECK_ANSWER_1_STS = 3;

        private const byte RX64M_PRG_TX_DATA_STS = 4;
        private const byte RX64M_PRG_WAIT_TX_DATA_PACK_STS = 5;

        private const byte RX64M_PRG_RX_DATA_PACK_STS = 6;
        private const byte RX64M_PRG_CHECK_DATA_ANSWER_STS = 7;

        private const byte RX64M_PRG_CMD_PCK_SOH_VAL = 0x01;

        private const byte RX64M_PRG_CMD_PCK_LNH_VAL = 0x00;
        private const byte RX64M_PRG_CMD_PCK_LNL_VAL = 0x09;

        private const byte RX64M_PRG_CMD_PCK_COM_VAL = 0x13;

        private const byte RX64M_PRG_CMD_PCK_RES_POS = 0x03;

        /// <summary>
        /// Bytes 4 to 7 and 8 to 11 hold two four-byte fields, SUM sits at 12 and ETX at 13, giving
        /// fourteen bytes in all.
        /// </summary>
        private const byte RX64M_PRG_CMD_PCK_SHH_POS = 0x04;
        private const byte RX64M_PRG_CMD_PCK_SHL_POS = 0x05;
        private const byte RX64M_PRG_CMD_PCK_SLH_POS = 0x06;
        private const byte RX64M_PRG_CMD_PCK_SLL_POS = 0x07;

        private const byte RX64M_PRG_CMD_PCK_EHH_POS = 0x08;
        private const byte RX64M_PRG_CMD_PCK_EHL_POS = 0x09;
        private const byte RX64M_PRG_CMD_PCK_ELH_POS = 0x0A;
        private const byte RX64M_PRG_CMD_PCK_ELL_POS = 0x0B;

        private const byte RX64M_PRG_CMD_PCK_SUM_POS = 0x0C;

        private const byte RX64M_PRG_CMD_PCK_ETX_POS = 0x0D;

        private const byte RX64M_PRG_DATA_PCK_SOD_VAL = 0x81;
        /// <summary>
        /// A data frame starts with the same 0x81 as a status frame and carries 0x13, the
        /// programming COM byte, as its result byte.
        /// </summary>
        private const byte RX64M_PRG_DATA_PCK_RES_VAL = 0x13;

        /// <summary>
        /// The payload begins right after the four header bytes at positions 0 to 3.
        /// </summary>
        private const byte RX64M_PRG_CMD_PCK_DATA_OFFSET = 0x04;

        private const byte RX64M_PRG_PCK_CMD_RES_OK = 0x13;
        private const byte RX64M_PRG_PCK_CMD_RES_ERR = 0x93;

        private const byte RX64M_PRG_ADDRESS_ERROR_VAL = 0xD0;
        private const byte RX64M_PRG_PROTECTION_ERROR_VAL = 0xDA;
        private const byte RX64M_PRG_PROGRAM_ERROR_VAL = 0xE2;

        private UInt16 lenght;

        //-------------------- erase area

        private const byte RX64M_ARER_TX_CMD_PACK_STS = 0;
        private const byte RX64M_ARER_WAIT_TX_STS_PACK_STS = 1;
        private const byte RX64M_ARER_RX_STS_PACK_STS = 2;
        private const byte RX64M_ARER_CHECK_ANSWER_STS = 3;

        private const byte RX64M_ARER_CMD_PCK_LNH_VAL = 0x00;
        /// <summary>
        /// An LNL of 0x02 covers COM plus one area byte, which is one of 0x00, 0x10 or 0x20 defined
        /// below.
        /// </summary>
        private const byte RX64M_ARER_CMD_PCK_LNL_VAL = 0x02;
        private const byte RX64M_ARER_CMD_PCK_COM_VAL = 0x50;

        private const byte RX64M_ARER_CMD_PCK_RES_OK = 0x50;
        private const byte RX64M_ARER_CMD_PCK_RES_ERR = 0xD0;

        private const byte RX64M_ARER_ERASE_USER_AREA = 0x00;
        private const byte RX64M_ARER_ERASE_USER_BOOT_AREA = 0x10;
        private const byte RX64M_ARER_ERASE_DATA_AREA = 0x20;

        private const byte RX64M_ARER_CMD_AREA_ERROR = 0xD5;
        private const byte RX64M_ARER_CMD_PROTECTION_ERROR = 0xDA;
        private const byte RX64M_ARER_CMD_ERASE_ERROR = 0xE1;

        private const UInt16 RX64M_ERASE_AREA_SERIAL_TIMEOUT = 5000;

        //-------------------- Option Setting Memory 

        private const byte RX64M_OFSS_TX_CMD_PACK_STS = 0;
        private const byte RX64M_OFSS_WAIT_TX_STS_PACK_STS = 1;
        private const byte RX64M_OFSS_RX_STS_PACK_STS = 2;
        private const byte RX64M_OFSS_CHECK_ANSWER_STS = 3;

        private const byte RX64M_OFSS_CMD_PCK_LNH_VAL = 0x00;
        private const byte RX64M_OFSS_CMD_PCK_LNL_VAL = 0x09;
        private const byte RX64M_OFSS_CMD_PCK_COM_VAL = 0x48;

        /// <summary>
        /// The eight option bytes fill positions 4 to 11, then SUM at 12 and ETX at 13, again 14
        /// bytes in all. The LNL of 0x09 is COM plus these 8 bytes.
        /// </summary>
        private const byte RX64M_OFSS_CMD_PCK_OFS_LEN = 0x08;
        private const byte RX64M_OFSS_CMD_PCK_OFS_POS = 0x04;

        private const byte RX64M_OFSS_CMD_PCK_OFS_VAL_0 = 0xFF;
        private const byte RX64M_OFSS_CMD_PCK_OFS_VAL_1 = 0xFF;
        private const byte RX64M_OFSS_CMD_PCK_OFS_VAL_2 = 0xFF;
        private const byte RX64M_OFSS_CMD_PCK_OFS_VAL_3 = 0x4D;
        private const byte RX64M_OFSS_CMD_PCK_OFS_VAL_4 = 0xFF;
        private const byte RX64M_OFSS_CMD_PCK_OFS_VAL_5 = 0xFF;
        private const byte RX64M_OFSS_CMD_PCK_OFS_VAL_6 = 0xFF;
        private const byte RX64M_OFSS_CMD_PCK_OFS_VAL_7 = 0xFF;

        private const byte RX64M_OFSS_CMD_PCK_SUM_POS = 0x0C;

        private const byte RX64M_OFSS_CMD_PCK_ETX_POS = 0x0D;

        private const byte RX64M_OFSS_CMD_PCK_RES_OK = 0x48;
        private const byte RX64M_OFSS_CMD_PCK_RES_ERR = 0xC8;

        private const byte RX64M_OFSS_CMD_ERASE_ERROR = 0xE1;
        private const byte RX64M_OFSS_CMD_PROGRAM_ERROR = 0xE2;

        //-------------------- end

        private const byte RX64M_ENDS_TX_CMD_PACK_STS = 0;
        private const byte RX64M_ENDS_WAIT_TX_STS_PACK_STS = 1;
        private const byte RX64M_ENDS_RX_STS_PACK_STS = 2;
        private const byte RX64M_ENDS_CHECK_ANSWER_STS = 3;

        private const byte RX64M_ENDS_CMD_PCK_LNH_VAL = 0x00;
        /// <summary>
        /// An LNL of 0x02 covers COM plus one byte at position 4, which moves SUM to 5 and ETX to
        /// 6, seven bytes in all.
        /// </summary>
        private const byte RX64M_ENDS_CMD_PCK_LNL_VAL = 0x02;
        private const byte RX64M_ENDS_CMD_PCK_COM_VAL = 0x4A;

        private const byte RX64M_ENDS_CMD_PCK_END_POS = 0x04;

        private const byte RX64M_ENDS_CMD_PCK_SUM_POS = 0x05;

        private const byte RX64M_ENDS_CMD_PCK_ETX_POS = 0x06;

        private const byte RX64M_ENDS_CMD_PCK_RES_OK = 0x4A;
        private const byte RX64M_ENDS_CMD_PCK_RES_ERR = 0xCA;

        private const byte RX64M_ENDS_CMD_ERASE_ERROR = 0xE1;
        private const byte RX64M_ENDS_CMD_PROGRAM_ERROR = 0xE2;

        //===================== RX64M ROUTINE ========================================
        private void sTransitionFSM(ref byte aInqCmd) {

            // Switches the top-level machine to the state passed in aInqCmd and resets per-state
            // bookkeeping. The ref byte is only read, never written back.
            try {

                // The byte widens to ushort implicitly, so only codes up to 0xFF can be passed.
                // The cfFSM_ codes fit, but the 0x01xx inquiry and 0x02xx programming codes do
                // not. Because the parameter is ref, the caller needs a byte variable; a const
                // cannot be passed by reference.
                vfActualState = aInqCmd; //next state no cmd read
                // Resetting here means an exchange left part-way through in the old state, for
                // example at receive step 2, does not carry over into the new one.
                RX64M_Fsm_Status = RX64M_DTA_TX_CMD_PACK_STS;
                // Zeroed on each transition so the repetition count starts from zero in every
                // newly entered state.
                vfAutoAdjBitRateRepeat = 0;
                // StartTimer runs only after the fields are set. If it throws, the new state and
                // the resets above are already in place, and the catch below only reports the
                // error.
                StartTimer();

            } catch (Exception ex) {
                // The message joins the class name, exception source, stack trace and message with
                // blank lines between them, and the text is kept in vfStrErrorString as well as
                // shown.
                vfStrErrorString = "Class name: FSMBoot" + "\r\n" +
                                "\r\n" + "Error source: " + ex.Source +
                                "\r\n" + "\r\n" + "Error StackTrace: " + ex.StackTrace +
                                "\r\n" + "\r\n" + "Error Message: " + ex.Message;
                // The exception is shown in a blocking message box and not rethrown, so the caller
                // returns normally; the discard drops the DialogResult.
                _ = MessageBox.Show(vfStrErrorString);
            }
        }
    }
}
