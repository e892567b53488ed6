/*
 * Sends three RX64M boot commands (area erase, OFS setting and endianness setting) and checks
 * their replies. It also declares the enums and reply structs of that protocol. Each command
 * routine is a small step machine that does one step per call: step 0 builds and writes a framed
 * packet, step 1 waits briefly, step 2 polls the serial port for a reply of at least 6 bytes or a
 * timeout, and step 3 checks the echoed command byte. The current step lives in the shared
 * RX64M_Sts field and is moved through RX64M_comand_change_status. Outgoing and incoming bytes sit
 * in the shared RX64M_TX_Buf and RX64M_RX_Buf. Every routine returns 0 while still running, 0x01
 * on success and 0x80 on failure, leaving its text in vfFSMProgressHandle or vfFSMErrorHandle.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.VisualBasic;
using static Microsoft.VisualBasic.Constants;

namespace M5FlashLib
{
    public partial class FSMBoot
    {
        //--------------------------------------------------------------------------------------------
        // Enum
        //--------------------------------------------------------------------------------------------
        public enum eBootModes
        {
            /// <summary>
            /// Boot mode values start at 0; the constructor begins in cfCOMPLETE.
            /// </summary>
            cfCOMPLETE = 0,
            cfERASE_ONLY,
            cfCONFIGURE
        }

        /// <summary>
        /// Explicit values 0 and 1; the constructor defaults the caller to TESTBENCH.
        /// </summary>
        public enum EnumProgramCaller
        {
            TESTBENCH = 0,
            RENRORIX = 1
        }

        public enum eResetPin
        {
            Pin_RESET1 = 0,
            Pin_RESET2
        }
        //--------------------------------------------------------------------------------------------
        // Struct
        //--------------------------------------------------------------------------------------------
        public struct PROGRESSHANDLE
        {
            /// <summary>
            /// The command routines below fill only ProgressStr and Verbose on success; ProgressBar
            /// and ColorTxt are not touched here.
            /// </summary>
            public int ProgressBar;
            public string ProgressStr;
            public bool Verbose;
            public Color ColorTxt;
        }

        /// <summary>
        /// Fields for a reply carrying a 32-bit boot checksum, next to the response command, size
        /// and checksum bytes that most reply structs here repeat.
        /// </summary>
        public struct BOOTCHECKSUM
        {
            public byte RespCmd;
            public byte Size;
            public uint BootChecksum;
            public byte CheckSum;
        }

        public struct CLOCKMODERESP
        {
            public byte RespCmd;
            public byte Size;
            /// <summary>
            /// Mode has no fixed length; as a struct field it starts as null and must be allocated
            /// before bytes are stored in it.
            /// </summary>
            public byte[] Mode;
            public byte CheckSum;
        }

        public struct ERRORRESP
        {
            public byte RespCmd;
            public byte ErrorType;
            public byte Size;
            public byte CheckSum;
        }

        /// <summary>
        /// Start and end address of one memory area; USERBOOTAREARESP keeps an array of these.
        /// </summary>
        public struct MEMAREAFORMAT
        {
            public uint StartAddress;
            public uint EndAddress;
        }

        public struct MULTIRATIOARESP
        {
            public byte RespCmd;
            public byte Size;
            public byte ClockTypeCount;
            /// <summary>
            /// Array of MULTIRATIOFORMAT entries, each carrying its own count byte and ratio array,
            /// so both levels need allocating before use.
            /// </summary>
            public MULTIRATIOFORMAT[] MultiType;
            public byte CheckSum;
        }

        public struct MULTIRATIOFORMAT
        {
            public byte MultRatioCount;
            public byte[] MultRatio;
        }

        public struct OPERATFREQFORMAT
        {
            public ushort MinFreq;
            public ushort MaxFreq;
        }

        public struct OPERATFREQRESP
        {
            public byte RespCmd;
            public byte Size;
            public byte ClockTypeCount;
            /// <summary>
            /// Each OPERATFREQFORMAT entry holds a 16-bit minimum and maximum; the array is null
            /// until allocated.
            /// </summary>
            public OPERATFREQFORMAT[] FreqType;
            public byte CheckSum;
        }

        public struct PROGRAMSTATUSRESP
        {
            public byte RespCmd;
            public byte Size;
            /// <summary>
            /// Status and error are single bytes, and unlike the other reply structs this one has
            /// no checksum field.
            /// </summary>
            public byte StatusCode;
            public byte ErrorCode;
        }

        public struct SUPPORTEDDEVICERESP
        {
            public byte RespCmd;
            public byte Size;
            public byte DeviceCount;
            public byte CharCountLE;
            /// <summary>
            /// Device and product codes come in two sets, each with its own character count byte;
            /// all four char arrays start as null.
            /// </summary>
            public char[] DeviceCodeLE;
            public char[] ProductCodeLE;
            public byte CharCountBE;
            public char[] DeviceCodeBE;
            public char[] ProductCodeBE;
            public byte CheckSum;
        }

        public struct USERBOOTAREARESP
        {
            public byte RespCmd;
            public byte Size;
            public byte AreaCount;
            /// <summary>
            /// One MEMAREAFORMAT per area; the array starts as null.
            /// </summary>
            public MEMAREAFORMAT[] UserBootArea;
            public byte CheckSum;
        }

        // 
        public delegate void StampaDel(string s);

        //--------------------------------------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------------------------------------
        public FSMBoot(COMHandle.StampaDel Stampa, COMHandle COMHandle)
        {
            // The delegate type is COMHandle.StampaDel, not the StampaDel declared just above.
            this.Stampa = Stampa;
            // Every serial write and read in the command routines below goes through this handle.
            this.vfCOMHandle = COMHandle;
            // Exit, error and abort states the driver compares with, the file parser and the
            // receive buffer, as FSMFlash sets them up.
            vfExitState = cfFSM_END;
            vfErrorState = cfFSM_INIT;
            vfAbortState = cfFSM_ABORT;
            vfActualState = cfFSM_INIT;
            vfProgrammingBaudRate = cfINQ_BR_115200;
            vfMOTHandle = new MOTHandle();
            vfRxBuffer = new RxBufferMot();
            // Board crystal for the new bit rate command, in units of 10 kHz (16 MHz).
            cf_QuartzFreq = 1600;
            // Defaults to a complete boot cycle, with the caller set to the test bench.
            vfBootModeActive = eBootModes.cfCOMPLETE;
            BootProgramCaller = EnumProgramCaller.TESTBENCH;
        }

        //********************************** RX64M Area Erase **************************************'
        private ushort RX64M_Area_Erase_Cmd(byte area_type)
        {
            // Runs one step of the area erase command per call, selected by RX64M_Sts; a result of
            // 0 means the command is still in progress, so it needs repeated calls until 0x01 or
            // 0x80 comes back.
            uint bl_temp = 0;
            ushort cmd_result = 0;
            try
            {
                int read_length = 0;
                byte next_sts;
                int wait_ms;

                switch (RX64M_Sts)
                {
                    case 0:
                        // Frame layout: start byte 0x01, 0x00, size 2 (the command plus one data
                        // byte), command 0x50, area type, checksum, end byte 0x03.
                        RX64M_TX_Buf = new byte[7];//5 + 1 + 1
                        RX64M_TX_Buf[0] = 0x01;
                        RX64M_TX_Buf[1] = 0x00;
                        RX64M_TX_Buf[2] = 2;//data_size
                        RX64M_TX_Buf[3] = 0x50;//CMD
                        RX64M_TX_Buf[4] = (byte)area_type;
                        // The checksum covers indexes 1 to 4, everything between the start byte
                        // and the checksum slot, and makes those bytes plus the checksum sum to
                        // zero mod 256. Example for area 0x00: 0x00+0x02+0x50+0x00 = 0x52, -0x52 &
                        // 0xFF = 0xAE, and 0x52+0xAE = 0x100.
                        for (uint j = 1; j <= 5 - 1; j++)
                        {
                            bl_temp += RX64M_TX_Buf[j];
                        }
                        // Negating a uint widens it to long, so the cast to Int32 keeps the small
                        // negative value and the mask takes its low byte.
                        Int32 cmp2 = (Int32)(-bl_temp);
                        byte chk = (byte)(cmp2 & 0xFF);
                        RX64M_TX_Buf[5] = chk;
                        RX64M_TX_Buf[6] = 0x03;

                        vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);
                        // The step advances only after the write returns; if the write throws, the
                        // catch below returns 0x80 with the step still at 0.
                        next_sts = 1;
                        RX64M_comand_change_status(ref next_sts);
                        break;    //  send command
                    //-------------------------------------------------------
                    case 1: //  check response
                        // Gives the device 100 ms before polling; until WaitTimer returns true the
                        // call returns 0 and stays in step 1.
                        wait_ms = 100;
                        if (WaitTimer(ref wait_ms))
                        {
                            next_sts = 2;
                            RX64M_comand_change_status(ref next_sts);
                        }
                        break;
                    //-------------------------------------------------------
                    case 2:  //  check response
                        // A negative count from fSerialRead counts as a port failure.
                        read_length = vfCOMHandle.fSerialRead();
                        if (read_length < 0)
                        {
                            vfFSMErrorHandle = "RX64M Area Erase Comand" + vbCrLf + "Serial - General error";
                            cmd_result = 0x80;
                            break;
                        }
                        // Six bytes is the shortest reply accepted, and it ensures that indexes 3
                        // and 4, read in step 3, exist. The bytes are copied out of
                        // afByteSerialBuffer so that step 3 works on its own array.
                        if (read_length >= 6)//(3+0+2+1)
                        {
                            RX64M_RX_Buf = new byte[read_length];
                            for (uint i = 0; i <= read_length - 1; i++) RX64M_RX_Buf[i] = vfCOMHandle.afByteSerialBuffer[i];
                            next_sts = 3;
                            RX64M_comand_change_status(ref next_sts);
                        }
                        // While fewer than 6 bytes have arrived, each call returns 0 in step 2
                        // until WaitTimer reports 5000 ms, and then fails with 0x80.
                        wait_ms = 5000;
                        if (WaitTimer(ref wait_ms))
                        {
                            vfFSMErrorHandle = "RX64M Area Erase Command" + vbCrLf + "Serial - Timeout error";
                            cmd_result = 0x80;
                            break;
                        }
                        break;
                    //-------------------------------------------------------
                    case 3:                            //  status processing
                        // The step is reset to 0 before the reply is judged, so the next call
                        // starts a fresh command whatever the outcome.
                        next_sts = 0;
                        RX64M_comand_change_status(ref next_sts);
                        // Decimal 80 is 0x50, the erase command itself; an echoed command byte
                        // means success.
                        if (RX64M_RX_Buf[3] == (byte)80)
                        {
                            // Area 0x10 is reported as user boot area; 0x00 and every other value
                            // are reported as data area.
                            if (area_type == 0x00)
                            {
                                vfFSMProgressHandle.ProgressStr = "Data Area ERASE         --> OK";
                            }
                            else if (area_type == 0x10)
                            {
                                vfFSMProgressHandle.ProgressStr = "User Boot Area ERASE    --> OK";
                            }
                            else
                            {
                                vfFSMProgressHandle.ProgressStr = "Data Area ERASE         --> OK";
                            }
                            vfFSMProgressHandle.Verbose = true;
                            cmd_result = 0x01;
                            break;
                        }
                        else if (RX64M_RX_Buf[3] == (byte)0xD0)
                        {
                            // Reached when byte 3 is 0xD0, the command with bit 7 set (0x50 |
                            // 0x80), which marks an error reply. Byte 4 holds its code, and
                            // unknown codes fall back to a generic data error.
                            switch (RX64M_RX_Buf[4])
                            {
                                case (byte)0xC1:
                                    vfFSMErrorHandle = "RX64M Area Erase Command" + vbCrLf + "Packet Error";
                                    break;
                                case (byte)0xC2:
                                    vfFSMErrorHandle = "RX64M Area Erase Command" + vbCrLf + "Checksum Error";
                                    break;
                                case (byte)0xC3:
                                    vfFSMErrorHandle = "RX64M Area Erase Command" + vbCrLf + "Flow Error";
                                    break;
                                case (byte)0xD5:
                                    vfFSMErrorHandle = "RX64M Area Erase Command" + vbCrLf + "Area Error";
                                    break;
                                case (byte)0xE1:
                                    vfFSMErrorHandle = "RX64M Area Erase Command" + vbCrLf + "Erase Error";
                                    break;
                                default:
                                    vfFSMErrorHandle = "RX64M Area Erase Command" + vbCrLf + "Serial Data Error";
                                    break;
                            }
                        }
                        else
                        {
                            // Any other value in byte 3 is not a reply to this command.
                            vfFSMErrorHandle = "RX64M Area Erase Command" + vbCrLf + "Serial Data Error";
                        }
                        // Both error branches end here with the failure result.
                        cmd_result = 0x80;
                        break;
                    //-------------------------------------------------------
                    default:
                        // A step outside 0 to 3 is reset to 0 and the command fails.
                        next_sts = 0;
                        RX64M_comand_change_status(ref next_sts);
                        vfFSMErrorHandle = "RX64M Area Erase Command" + vbCrLf + "Programming send command - Software error";
                        cmd_result = 0x80;
                        break;
                        //-------------------------------------------------------
                }

            }
            catch (Exception ex)
            {
                // An exception in any step shows a blocking message box and ends the command with
                // 0x80. RX64M_Sts keeps whatever step it had.
                vfStrErrorString = "Class name: FSMBoot" + vbCrLf + vbCrLf + "Error source: " + ex.Source + vbCrLf + vbCrLf + "Error StackTrace: " + ex.StackTrace + vbCrLf + vbCrLf + "Error Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                cmd_result = 0x80;
            }
            return cmd_result;
        }
        //********************************** RX64M OFS Setting **************************************'
        private ushort RX64M_OFS_Setting_Cmd()
        {
            // Same four-step exchange as the area erase routine, but it sends command 0x48 with
            // eight fixed data bytes and waits 50 ms before polling, with a 2000 ms reply limit.
            uint bl_temp = 0;
            ushort cmd_result = 0;
            try
            {
                int read_length = 0;
                byte next_sts;
                int wait_ms;

                switch (RX64M_Sts)
                {
                    case 0:
                        // Size 9 counts the command byte plus the eight data bytes at indexes 4 to
                        // 11, which are sent exactly as written.
                        RX64M_TX_Buf = new byte[14];//5 + 1 + 8
                        RX64M_TX_Buf[0] = 0x01;
                        RX64M_TX_Buf[1] = 0x00;
                        RX64M_TX_Buf[2] = 9;//data_size
                        RX64M_TX_Buf[3] = 0x48;//CMD
                        RX64M_TX_Buf[4] = 0xFF;
                        RX64M_TX_Buf[5] = 0xFF;
                        RX64M_TX_Buf[6] = 0xFF;
                        RX64M_TX_Buf[7] = 0x4d;
                        RX64M_TX_Buf[8] = 0xFF;
                        RX64M_TX_Buf[9] = 0xFF;
                        RX64M_TX_Buf[10] = 0xFF;
                        RX64M_TX_Buf[11] = 0xFF;
                        // The checksum covers indexes 1 to 11: 0x00+0x09+0x48+0x4D plus seven 0xFF
                        // gives 1943, low byte 0x97, so the checksum is 0x69.
                        for (uint j = 1; j <= 11; j++)
                        {
                            bl_temp += RX64M_TX_Buf[j];
                        }
                        Int32 cmp2 = (Int32)(-bl_temp);
                        byte chk = (byte)(cmp2 & 0xFF);
                        RX64M_TX_Buf[12] = chk;
                        RX64M_TX_Buf[13] = 0x03;

                        vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);
                        next_sts = 1;
                        RX64M_comand_change_status(ref next_sts);
                        break;    //  send command
                    //-------------------------------------------------------
                    case 1: //  check response
                        wait_ms = 50;
                        if (WaitTimer(ref wait_ms))
                        {
                            next_sts = 2;
                            RX64M_comand_change_status(ref next_sts);
                        }
                        break;
                    //-------------------------------------------------------
                    case 2:  //  check response
                        read_length = vfCOMHandle.fSerialRead();
                        if (read_length < 0)
                        {
                            vfFSMErrorHandle = "RX64M OFS Setting Comand" + vbCrLf + "Serial - General error";
                            cmd_result = 0x80;
                            break;
                        }
                        // Same 6-byte minimum as the erase routine, so that indexes 3 and 4 exist
                        // in step 3.
                        if (read_length >= 6)//(3+0+2+1)
                        {
                            RX64M_RX_Buf = new byte[read_length];
                            for (uint i = 0; i <= read_length - 1; i++) RX64M_RX_Buf[i] = vfCOMHandle.afByteSerialBuffer[i];
                            next_sts = 3;
                            RX64M_comand_change_status(ref next_sts);
                        }
                        wait_ms = 2000;
                        if (WaitTimer(ref wait_ms))
                        {
                            vfFSMErrorHandle = "RX64M OFS Setting Command" + vbCrLf + "Serial - Timeout error";
                            cmd_result = 0x80;
                            break;
                        }
                        break;
                    //-------------------------------------------------------
                    case 3:                            //  status processing
                        // The reset comes first, so the next call after any outcome sends the
                        // packet again from step 0.
                        next_sts = 0;
                        RX64M_comand_change_status(ref next_sts);
                        // Success is the echoed 0x48; 0xC8 (0x48 | 0x80) is its error form, with
                        // the code in byte 4.
                        if (RX64M_RX_Buf[3] == (byte)0x48)
                        {
                            vfFSMProgressHandle.ProgressStr = "OFS0 and OFS1 Setting   --> OK";
                            vfFSMProgressHandle.Verbose = true;
                            cmd_result = 0x01;
                            break;
                        }
                        else if (RX64M_RX_Buf[3] == (byte)0xC8)
                        {
                            // Unlike the erase routine, this code list has 0xE2 and no 0xD5; any
                            // other code maps to a data error.
                            switch (RX64M_RX_Buf[4])
                            {
                                case (byte)0xC1:
                                    vfFSMErrorHandle = "RX64M OFS Setting Command" + vbCrLf + "Packet Error";
                                    break;
                                case (byte)0xC2:
                                    vfFSMErrorHandle = "RX64M OFS Setting Command" + vbCrLf + "Checksum Error";
                                    break;
                                case (byte)0xC3:
                                    vfFSMErrorHandle = "RX64M OFS Setting Command" + vbCrLf + "Flow Error";
                                    break;
                                case (byte)0xE1:
                                    vfFSMErrorHandle = "RX64M OFS Setting Command" + vbCrLf + "Erase Error";
                                    break;
                                case (byte)0xE2:
                                    vfFSMErrorHandle = "RX64M OFS Setting Command" + vbCrLf + "Program Error";
                                    break;
                                default:
                                    vfFSMErrorHandle = "RX64M OFS Setting Command" + vbCrLf + "Serial Data Error";
                                    break;
                            }
                        }
                        else
                        {
                            vfFSMErrorHandle = "RX64M OFS Setting Command" + vbCrLf + "Serial Data Error";
                        }
                        // Error reply or unrecognised byte 3 both end with 0x80 and the step
                        // already back at 0.
                        cmd_result = 0x80;
                        break;
                    //-------------------------------------------------------
                    default:
                        next_sts = 0;
                        RX64M_comand_change_status(ref next_sts);
                        vfFSMErrorHandle = "RX64M OFS Setting Command" + vbCrLf + "Programming send command - Software error";
                        cmd_result = 0x80;
                        break;
                        //-------------------------------------------------------
                }

            }
            catch (Exception ex)
            {
                // Same exception handling as the erase routine: a message box and a 0x80 result,
                // with no step reset.
                vfStrErrorString = "Class name: FSMBoot" + vbCrLf + vbCrLf + "Error source: " + ex.Source + vbCrLf + vbCrLf + "Error StackTrace: " + ex.StackTrace + vbCrLf + vbCrLf + "Error Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                cmd_result = 0x80;
            }
            return cmd_result;
        }
        //********************************** RX64M Endianess Setting **************************************'
        private ushort RX64M_Endian_Setting_Cmd(ref byte endianess)
        {
            // Same step machine as the other two routines, sending command 0x4A with the caller's
            // endianness byte as its only data byte; the ref parameter is only read, never
            // written.
            uint bl_temp = 0;
            ushort cmd_result = 0;
            try
            {
                int read_length = 0;
                byte next_sts;
                int wait_ms;

                switch (RX64M_Sts)
                {
                    case 0:
                        RX64M_TX_Buf = new byte[7];//5 + 1 + 1
                        RX64M_TX_Buf[0] = 0x01;
                        RX64M_TX_Buf[1] = 0x00;
                        RX64M_TX_Buf[2] = 2;//data_size
                        RX64M_TX_Buf[3] = 0x4a;//CMD
                        RX64M_TX_Buf[4] = (byte)endianess;
                        // The checksum covers indexes 1 to 4 as in the erase command; for
                        // endianness 0x00, 0x00+0x02+0x4A+0x00 = 0x4C, so the checksum is 0xB4.
                        for (uint j = 1; j <= 5 - 1; j++)
                        {
                            bl_temp += RX64M_TX_Buf[j];
                        }
                        Int32 cmp2 = (Int32)(-bl_temp);
                        byte chk = (byte)(cmp2 & 0xFF);
                        RX64M_TX_Buf[5] = chk;
                        RX64M_TX_Buf[6] = 0x03;

                        vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);
                        next_sts = 1;
                        RX64M_comand_change_status(ref next_sts);
                        break;    //  send command
                    //-------------------------------------------------------
                    case 1: //  check response
                        // 50 ms before polling here, and a 2000 ms reply limit in step 2.
                        wait_ms = 50;
                        if (WaitTimer(ref wait_ms))
                        {
                            next_sts = 2;
                            RX64M_comand_change_status(ref next_sts);
                        }
                        break;
                    //-------------------------------------------------------
                    case 2:  //  check response
                        read_length = vfCOMHandle.fSerialRead();
                        if (read_length < 0)
                        {
                            vfFSMErrorHandle = "RX64M Endianess Setting Comand" + vbCrLf + "Serial - General error";
                            cmd_result = 0x80;
                            break;
                        }
                        // Replies shorter than 6 bytes keep the routine polling in step 2.
                        if (read_length >= 6)//(3+0+2+1)
                        {
                            RX64M_RX_Buf = new byte[read_length];
                            for (uint i = 0; i <= read_length - 1; i++) RX64M_RX_Buf[i] = vfCOMHandle.afByteSerialBuffer[i];
                            next_sts = 3;
                            RX64M_comand_change_status(ref next_sts);
                        }
                        wait_ms = 2000;
                        if (WaitTimer(ref wait_ms))
                        {
                            vfFSMErrorHandle = "RX64M Endianess Setting Command" + vbCrLf + "Serial - Timeout error";
                            cmd_result = 0x80;
                            break;
                        }
                        break;
                    //-------------------------------------------------------
                    case 3:                            //  status processing
                        next_sts = 0;
                        RX64M_comand_change_status(ref next_sts);
                        // The echoed 0x4A means success; 0xCA (0x4A | 0x80) marks an error whose
                        // code is in byte 4.
                        if (RX64M_RX_Buf[3] == (byte)0x4a)
                        {
                            vfFSMProgressHandle.ProgressStr = "Endianess Setting       --> OK";
                            vfFSMProgressHandle.Verbose = true;
                            cmd_result = 0x01;
                            break;
                        }
                        else if (RX64M_RX_Buf[3] == (byte)0xCA)
                        {
                            switch (RX64M_RX_Buf[4])
                            {
                                case (byte)0xC1:
                                    vfFSMErrorHandle = "RX64M Endianess Setting Command" + vbCrLf + "Packet Error";
                                    break;
                                case (byte)0xC2:
                                    vfFSMErrorHandle = "RX64M Endianess Setting Command" + vbCrLf + "Checksum Error";
                                    break;
                                case (byte)0xC3:
                                    vfFSMErrorHandle = "RX64M Endianess Setting Command" + vbCrLf + "Flow Error";
                                    break;
                                case (byte)0xE1:
                                    vfFSMErrorHandle = "RX64M Endianess Setting Command" + vbCrLf + "Erase Error";
                                    break;
                                case (byte)0xE2:
                                    vfFSMErrorHandle = "RX64M Endianess Setting Command" + vbCrLf + "Program Error";
                                    break;
                                default:
                                    vfFSMErrorHandle = "RX64M Endianess Setting Command" + vbCrLf + "Serial Data Error";
                                    break;
                            }
                        }
                        else
                        {
                            vfFSMErrorHandle = "RX64M Endianess Setting Command" + vbCrLf + "Serial Data Error";
                        }
                        // Error reply or unrecognised byte 3 both return 0x80, with the step
                        // already reset to 0.
                        cmd_result = 0x80;
                        break;
                    //-------------------------------------------------------
                    default:
                        // An unexpected step value is reset to 0 and reported as a software error.
                        next_sts = 0;
                        RX64M_comand_change_status(ref next_sts);
                        vfFSMErrorHandle = "RX64M Endianess Setting Command" + vbCrLf + "Programming send command - Software error";
                        cmd_result = 0x80;
                        break;
                        //-------------------------------------------------------
                }

            }
            catch (Exception ex)
            {
                // An exception shows a message box and returns 0x80, leaving RX64M_Sts unchanged.
                vfStrErrorString = "Class name: FSMBoot" + vbCrLf + vbCrLf + "Error source: " + ex.Source + vbCrLf + vbCrLf + "Error StackTrace: " + ex.StackTrace + vbCrLf + vbCrLf + "Error Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                cmd_result = 0x80;
            }
            return cmd_result;
        }

    }

}
