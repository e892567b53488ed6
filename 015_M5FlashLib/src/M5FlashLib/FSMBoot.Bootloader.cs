/*
 * Runs a serial bootloader session as a polled state machine. The caller calls sBootloaderFSMStart
 * again and again; each call does one state's step and returns the state that is now current. Step
 * functions return 1 for done and 128 for failure, and any other value for still busy, so a busy
 * step simply runs again on the next call. Init resets the shared error, progress and state
 * fields, checks the COM port and baud rate, and in cfCOMPLETE mode loads the .mot file for the
 * selected micro and checks its size and board. Later states compare Board.BoardConnected against
 * the board named in that file, and exceptions in every method are caught and shown in a message
 * box.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace M5FlashLib
{
    public partial class FSMBoot
    {
        /// <summary>
        /// Advances the state machine by one step and returns vfActualState afterwards. The caller
        /// owns _Swsm: it is restarted when state 18 succeeds and stopped when state 19 finishes,
        /// so the logged time covers only the unmount wait. A step result of 1 moves forward and
        /// 128 requests state 0. Any other value makes no transition, so the same step is retried
        /// on the next call. Normal order: 0, 18, 19, 16, 32, 33, 24, 21, 48, 49. From there micro
        /// 0 goes through 64, 80 and 96, and micro 1 goes through 65. Both then run 101, 112 and
        /// 128, and end at 17.
        /// </summary>
        public ushort sBootloaderFSMStart(ref Stopwatch _Swsm)
        {
            ushort result;
            // c starts at 0. In state 32, a board result that matches none of the three cases
            // leaves c at 0, so no transition is made and the reset is attempted again on the next
            // call.
            ushort c = 0;
            byte nextState;
            ushort subState;
            try
            {
                ushort state = this.vfActualState;
                // State 0 runs initialisation, and all three switch arms request state 18 on
                // success. A failed init requests state 0, so the machine stays idle with
                // vfFSMErrorHandle holding the cause.
                if (state == 0)
                {
                    if (this.sBootloaderFSMInit())
                    {
                        switch (this.vfBootModeActive)
                        {
                            case FSMBoot.eBootModes.cfCOMPLETE:
                                nextState = 18;
                                this.sTransitionFSM(ref nextState);
                                break;
                            case FSMBoot.eBootModes.cfCONFIGURE:
                                nextState = 18;
                                this.sTransitionFSM(ref nextState);
                                break;
                            default:
                                nextState = 18;
                                this.sTransitionFSM(ref nextState);
                                break;
                        }
                    }
                    else
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 18)
                {
                    // State 18 calls sFTDIEEPROMWrite. The stopwatch is reset and started only on
                    // success, so the time logged in state 19 is measured from here.
                    if (this.sFTDIEEPROMWrite())
                    {
                        _Swsm.Reset();
                        _Swsm.Start();
                        nextState = 19;
                        this.sTransitionFSM(ref nextState);
                    }
                    else
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 19)
                {
                    // State 19 polls sUnmountUSB. On 1 it logs the elapsed time, which the "0"
                    // format rounds to whole milliseconds (1234.6 is logged as "1235").
                    // cfCONFIGURE mode then stops at state 17 without resetting or programming a
                    // micro, and the other modes continue to the connection check in state 16.
                    c = this.sUnmountUSB();
                    if (c == 1)
                    {
                        _Swsm.Stop();
                        this.Log("cfFSM_UNMOUNTUSB in " + Strings.Format(_Swsm.Elapsed.TotalMilliseconds, "0"));
                        if (this.vfBootModeActive == FSMBoot.eBootModes.cfCONFIGURE)
                        {
                            nextState = 17;
                            this.sTransitionFSM(ref nextState);
                        }
                        else
                        {
                            nextState = 16;
                            this.sTransitionFSM(ref nextState);
                        }
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 16)
                {
                    // State 16 needs sFTDIConnState to succeed and vfFTDICEEPROM_OK to be set. In
                    // cfERASE_ONLY mode the board's micro set must also fit the selected micro:
                    // RX21A_ONLY accepts micro 0, RX64M_ONLY accepts micro 1, and RX21A_AND_RX64M
                    // accepts either. Any other board result fails. The other modes go on to state
                    // 32 without this check.
                    if (this.sFTDIConnState())
                    {
                        if (this.vfCOMHandle.vfFTDICEEPROM_OK && this.vfBootModeActive == FSMBoot.eBootModes.cfERASE_ONLY)
                        {
                            switch (Board.Check_micro_board(Board.BoardConnected))
                            {
                                case Board.microOnBoard.RX21A_ONLY:
                                    if (this.micro == 0)
                                    {
                                        nextState = 32;
                                        this.sTransitionFSM(ref nextState);
                                    }
                                    else
                                    {
                                        this.vfFSMErrorHandle = "This board doesn't have RX64M processor..";
                                        nextState = 0;
                                        this.sTransitionFSM(ref nextState);
                                    }
                                    break;
                                case Board.microOnBoard.RX64M_ONLY:
                                    if (this.micro == 1)
                                    {
                                        nextState = 32;
                                        this.sTransitionFSM(ref nextState);
                                    }
                                    else
                                    {
                                        this.vfFSMErrorHandle = "This board doesn't have RX21A processor..";
                                        nextState = 0;
                                        this.sTransitionFSM(ref nextState);
                                    }
                                    break;
                                case Board.microOnBoard.RX21A_AND_RX64M:
                                    nextState = 32;
                                    this.sTransitionFSM(ref nextState);
                                    break;
                                default:
                                    nextState = 0;
                                    this.sTransitionFSM(ref nextState);
                                    break;
                            }
                        }
                        else if (this.vfCOMHandle.vfFTDICEEPROM_OK && !(this.vfBootModeActive == FSMBoot.eBootModes.cfERASE_ONLY))
                        {
                            nextState = 32;
                            this.sTransitionFSM(ref nextState);
                        }
                        else
                        {
                            nextState = 0;
                            this.sTransitionFSM(ref nextState);
                        }
                    }
                    else
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 32)
                {
                    // State 32 resets the micro. Boards carrying both micros pass true for the
                    // second argument as well, and single-micro boards pass false.
                    switch (Board.Check_micro_board(Board.BoardConnected))
                    {
                        case Board.microOnBoard.RX21A_ONLY:
                            c = this.sMicroResetState(true, false);
                            break;
                        case Board.microOnBoard.RX64M_ONLY:
                            c = this.sMicroResetState(true, false);
                            break;
                        case Board.microOnBoard.RX21A_AND_RX64M:
                            c = this.sMicroResetState(true, true);
                            break;
                    }
                    if (c == 1)
                    {
                        nextState = 33;
                        this.sTransitionFSM(ref nextState);
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 33)
                {
                    // State 33 waits for sBootModeState, then state 24 waits for fOpenComState to
                    // open the port.
                    c = this.sBootModeState();
                    if (c == 1)
                    {
                        nextState = 24;
                        this.sTransitionFSM(ref nextState);
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 24)
                {
                    c = this.fOpenComState();
                    if (c == 1)
                    {
                        nextState = 21;
                        this.sTransitionFSM(ref nextState);
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 21)
                {
                    // State 21 first applies the value 96 through NewBaudRateCom, after
                    // sRtsIOEnable has been called with vfCPUSelect. If that switch fails, the
                    // step records a COM error and requests state 0.
                    this.vfCOMHandle.NewBaudRateValue = 96;
                    this.vfCOMHandle.sRtsIOEnable(ref this.vfCPUSelect);
                    if (this.vfCOMHandle.NewBaudRateCom())
                    {
                        this.vfCOMHandle.ResetInbuff();
                        nextState = 48;
                        this.sTransitionFSM(ref nextState);
                        // This assignment comes only after the switch to 96 has succeeded and the
                        // input buffer has been reset. It stages vfProgrammingBaudRate for the
                        // bit-rate states that follow.
                        this.vfCOMHandle.NewBaudRateValue = this.vfProgrammingBaudRate;
                    }
                    else
                    {
                        this.vfFSMErrorHandle = "New bit rate selection - COM problem error";
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 48)
                {
                    // State 48 polls fBitRateAdjustState. On success the input buffer is reset
                    // first, then the main state moves to 49, and only then is the inquiry command
                    // sent with sub-state 49.
                    c = this.fBitRateAdjustState();
                    if (c == 1)
                    {
                        this.vfCOMHandle.ResetInbuff();
                        nextState = 49;
                        this.sTransitionFSM(ref nextState);
                        subState = 49;
                        this.sSendInqCommand(ref subState);
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 49)
                {
                    // State 49 branches on the selected micro. Micro 0 resets the inquiry
                    // sub-machine to 0 and continues with state 64. Micro 1 calls RX64M_change_sts
                    // with 0 and moves to state 65. For any other micro value no transition
                    // happens, and state 49 repeats on the next call.
                    c = this.fBitRateAdjustEndState();
                    if (c == 1)
                    {
                        if (this.micro == 0)
                        {
                            subState = 0;
                            this.sTransInqFSM(ref subState);
                            nextState = 64;
                            this.sTransitionFSM(ref nextState);
                        }
                        else if (this.micro == 1)
                        {
                            nextState = 0;
                            this.RX64M_change_sts(ref nextState);
                            nextState = 65;
                            this.sTransitionFSM(ref nextState);
                        }
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 65)
                {
                    // State 65 polls RX64M_FSM. On completion it goes straight to closing the port
                    // in state 101, skipping states 64, 80 and 96, which only micro 0 uses.
                    c = this.RX64M_FSM();
                    if (c == 1)
                    {
                        nextState = 101;
                        this.sTransitionFSM(ref nextState);
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 64)
                {
                    // State 64 polls fWaitInquiryState and moves to 80 when it returns 1.
                    c = this.fWaitInquiryState();
                    if (c == 1)
                    {
                        nextState = 80;
                        this.sTransitionFSM(ref nextState);
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 80)
                {
                    // State 80 finishes in a single call without polling. It resets the
                    // programming sub-machine to 0; cfERASE_ONLY mode then closes the port in
                    // state 101, and the other modes wait for programming in state 96.
                    subState = 0;
                    this.sTransProgramFSM(ref subState);
                    if (this.vfBootModeActive == FSMBoot.eBootModes.cfERASE_ONLY)
                    {
                        nextState = 101;
                        this.sTransitionFSM(ref nextState);
                    }
                    else
                    {
                        nextState = 96;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 96)
                {
                    // State 96 stays here while fWaitProgrammingState reports neither 1 nor 128.
                    c = this.fWaitProgrammingState();
                    if (c == 1)
                    {
                        nextState = 101;
                        this.sTransitionFSM(ref nextState);
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 101)
                {
                    // States 101, 112 and 128 run in that order: close the serial port, reset the
                    // micro after programming, then switch to user boot mode. Each one advances
                    // only on 1 and falls back to 0 on 128, and state 128 ends the run at 17.
                    c = this.fCloseSerialState();
                    if (c == 1)
                    {
                        nextState = 112;
                        this.sTransitionFSM(ref nextState);
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 112)
                {
                    c = this.fMicroResetAfterProgrState();
                    if (c == 1)
                    {
                        nextState = 128;
                        this.sTransitionFSM(ref nextState);
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else if (state == 128)
                {
                    c = this.fUserBootModeState();
                    if (c == 1)
                    {
                        nextState = 17;
                        this.sTransitionFSM(ref nextState);
                    }
                    else if (c == 128)
                    {
                        nextState = 0;
                        this.sTransitionFSM(ref nextState);
                    }
                }
                else
                {
                    // A call made while the state holds a value not listed above, 17 included,
                    // records this error text and requests state 0.
                    this.vfFSMErrorHandle = "Software problem! Developer, what did you do?";
                    nextState = 0;
                    this.sTransitionFSM(ref nextState);
                }
                // The returned value lets the caller see progress, a fall back to 0, or the end
                // state 17.
                result = this.vfActualState;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // On an exception the details go into vfStrErrorString and a modal message box,
                // and the current state is returned unchanged. Unless a transition was made before
                // the exception, the same step runs again on the next call.
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(this.vfStrErrorString, MsgBoxStyle.OkOnly, null);
                result = this.vfActualState;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Closes the serial port through the COM handler; when vfCOMHandle is null the method does
        /// nothing. Exceptions are shown in a message box and not rethrown.
        /// </summary>
        public void sBootloaderCloseSerial()
        {
            try
            {
                if (this.vfCOMHandle != null)
                {
                    this.vfCOMHandle.sCloseSerialPort();
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(this.vfStrErrorString, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Works like sBootloaderCloseSerial, with the same null check and the same message-box
        /// reporting, but calls sKillSerialPort instead.
        /// </summary>
        public void sBootloaderKillSerial()
        {
            try
            {
                if (this.vfCOMHandle != null)
                {
                    this.vfCOMHandle.sKillSerialPort();
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(this.vfStrErrorString, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Prepares a run. sPrg_InitVar resets the error, progress and state fields, and then the
        /// COM port and baud rate are checked. In cfCOMPLETE mode the firmware file is also loaded
        /// and checked for micro 0 or micro 1. Any other micro value fails without setting an error
        /// text. The other modes skip the firmware check.
        /// </summary>
        private bool sBootloaderFSMInit()
        {
            bool result;
            try
            {
                this.sPrg_InitVar();
                if (!this.fPrg_BootNewComCheck())
                {
                    result = false;
                }
                else if (this.vfBootModeActive == FSMBoot.eBootModes.cfCOMPLETE)
                {
                    if (this.micro == 0)
                    {
                        if (!this.fPrg_BootNewFwCheck_RX21A())
                        {
                            result = false;
                            return result;
                        }
                    }
                    else if (this.micro == 1)
                    {
                        if (!this.fPrg_BootNewFwCheck_RX64M())
                        {
                            result = false;
                            return result;
                        }
                    }
                    else
                    {
                        result = false;
                        return result;
                    }
                    result = true;
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(this.vfStrErrorString, MsgBoxStyle.OkOnly, null);
                result = false;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Clears the error and progress text, sets the progress bar to 0 and verbose off, and sets
        /// all three state counters to 0. sBootloaderFSMInit calls this first, so every run starts
        /// from state 0.
        /// </summary>
        public void sPrg_InitVar()
        {
            try
            {
                this.vfFSMErrorHandle = "";
                this.vfFSMProgressHandle.ProgressStr = "";
                this.vfFSMProgressHandle.ProgressBar = 0;
                this.vfFSMProgressHandle.Verbose = false;
                this.vfActualState = 0;
                this.vfInquiryState = 0;
                this.vfProgrammingState = 0;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(this.vfStrErrorString, MsgBoxStyle.OkOnly, null);
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Copies the selected port name into the COM handler and checks it. The comparison with
        /// null uses Visual Basic string rules, where null equals the empty string, so an empty
        /// name also yields "COM port not selected". The programming rate is placed in
        /// NewBaudRateValue before fCheckBaudRate runs.
        /// </summary>
        public bool fPrg_BootNewComCheck()
        {
            bool result;
            try
            {
                this.vfCOMHandle.vfComPort = this.vfComPort;
                // The board number is preset to 15 before detection. sFTDIConnState later replaces
                // it with the value read from the bridge, masked to the range 0 to 15. While a link
                // is still open, the number read when it was opened is kept.
                if (!this.vfCOMHandle.vfBolConnOpen)
                {
                    Board.BoardConnected = 15;
                }
                if (Operators.CompareString(this.vfCOMHandle.vfComPort, null, false) == 0)
                {
                    this.vfFSMErrorHandle = "COM port not selected";
                    result = false;
                }
                else
                {
                    this.vfCOMHandle.NewBaudRateValue = this.vfProgrammingBaudRate;
                    if (!this.fCheckBaudRate())
                    {
                        this.vfFSMErrorHandle = "New bit rate selection - Baud rate value error";
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(this.vfStrErrorString, MsgBoxStyle.OkOnly, null);
                result = false;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Dispatches the firmware check by micro type, and any other enum value returns false.
        /// Unlike the other methods here, an exception is cleared silently, without a message box,
        /// and false is returned.
        /// </summary>
        public bool fPrg_BootNewFwCheck(Board.EnumMicroType micro)
        {
            bool result = false;
            try
            {
                switch (micro)
                {
                    case Board.EnumMicroType.RX21A:
                        result = this.fPrg_BootNewFwCheck_RX21A();
                        break;
                    case Board.EnumMicroType.RX64M:
                        result = this.fPrg_BootNewFwCheck_RX64M();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Loads the .mot file for micro 0 and checks that it fits the window from vfStartAddress
        /// up to 4286578687 inclusive. On success it sets vfFirmwareSize, vfProgramAddress,
        /// vfCPUSelect and the progress text. Every failure sets vfFSMErrorHandle and returns
        /// false.
        /// </summary>
        public bool fPrg_BootNewFwCheck_RX21A()
        {
            bool result;
            try
            {
                // Sizes and addresses are cleared first, so a failed check does not leave values
                // from a previously loaded file.
                this.vfFirmwareSize = 0;
                this.vfProgramAddress = 0U;
                this.vfStartAddress = 0U;
                this.vfMemoryProgrammed = 0U;
                this.vfStartAddress = 4286562304U;
                uint num = 4286578687U;
                // The end minus the start is computed unsigned and gives 16383. Adding 1 under
                // checked arithmetic makes num2 16384 bytes.
                int num2 = checked((int)unchecked(num - this.vfStartAddress) + 1);
                this.vfProgramAddress = this.vfStartAddress;
                if (num2 < 0)
                {
                    this.vfFSMErrorHandle = "User boot area programming - Memory size error";
                    result = false;
                }
                else if (Operators.CompareString(this.vfPathNameFileName, null, false) == 0)
                {
                    this.vfFSMErrorHandle = "Name file or path file error";
                    result = false;
                }
                else
                {
                    this.vfMOTHandle.micro = 0;
                    this.vfMOTHandle.vfPathNameFileName = this.vfPathNameFileName;
                    // Drops the last four characters of the upper-cased path to form the base
                    // name: "c:\fw\app.mot" becomes "C:\FW\APP", and the handler receives
                    // "C:\FW\APP.bin". A path shorter than four characters gives Strings.Mid a
                    // negative length, so it throws ArgumentException and the catch below returns
                    // false.
                    this.vfPathNameFileNameBin = Strings.Mid(Strings.UCase(this.vfPathNameFileName), 1, checked(Strings.Len(this.vfPathNameFileName) - 4));
                    this.vfMOTHandle.vfPathNameFileNameBin = this.vfPathNameFileNameBin + ".bin";
                    this.vfMOTHandle.vfFileBinGenEnabled = false;
                    if (!this.vfMOTHandle.MotHandleMain())
                    {
                        // A parse failure passes the handler's own message through unchanged.
                        this.vfFSMErrorHandle = this.vfMOTHandle.vfMOTErrorHandle;
                        result = false;
                    }
                    else
                    {
                        this.vfFirmwareSize = this.vfMOTHandle.vfDataLength;
                        // The firmware must be 256 to 16384 bytes inclusive, so sizes of 255 or
                        // 16385 both fail. The non-short-circuit | evaluates both comparisons,
                        // which has no side effect here.
                        if (this.vfFirmwareSize > num2 | this.vfFirmwareSize < 256)
                        {
                            this.vfFSMErrorHandle = "User boot area programming - Firmware size error";
                            result = false;
                        }
                        else
                        {
                            // Out-of-range board and micro numbers from the file are clamped to
                            // the last index of board_connect and micro_family_str, so the lookups
                            // in those arrays below stay in range. For example, with 16 entries a
                            // board byte of 200 becomes 15.
                            if (this.vfMOTHandle.BoardFromHeaderMot > checked(Board.board_connect.Length - 1))
                            {
                                this.vfMOTHandle.BoardFromHeaderMot = checked((byte)(Board.board_connect.Length - 1));
                            }
                            if (this.vfMOTHandle.MicroFromFileName > checked(this.micro_family_str.Length - 1))
                            {
                                this.vfMOTHandle.MicroFromFileName = checked((byte)(this.micro_family_str.Length - 1));
                            }
                            // The file is rejected only when it names micro 0 and the board entry
                            // has no RX21A. A file naming a different micro passes this check.
                            if ((int)this.vfMOTHandle.MicroFromFileName == 0 && Board.board_connect[(int)this.vfMOTHandle.BoardFromHeaderMot].RX21A == 0)
                            {
                                this.vfFSMErrorHandle = string.Concat(new string[]
                                {
                                    "This board ",
                                    Board.board_connect[(int)this.vfMOTHandle.BoardFromHeaderMot].Product,
                                    "doesn't have a RX21A MCU \r\n(Check the file *.mot)\r\nWrong firmware error"
                                });
                                result = false;
                            }
                            else
                            {
                                // vfCPUSelect becomes true when the file names any micro other
                                // than 0; state 21 later passes it to sRtsIOEnable.
                                this.vfCPUSelect = ((int)this.vfMOTHandle.MicroFromFileName != 0);
                                this.vfFSMProgressHandle.ProgressStr = string.Concat(new string[]
                                {
                                    "Loading File..   SUCCESS\r\n\r\nBoot for board:  ",
                                    Board.board_connect[(int)this.vfMOTHandle.BoardFromHeaderMot].Product,
                                    "\r\nBoot for family: ",
                                    this.micro_family_str[(int)this.vfMOTHandle.MicroFromFileName],
                                    "\r\nBoot for micro:  ",
                                    Board.micro_str[(int)this.vfMOTHandle.MicroFromFileName]
                                });
                                this.vfFSMProgressHandle.Verbose = true;
                                // Only a successful load sets the progress bar to 100 and turns
                                // verbose on, so the file summary is shown.
                                this.vfFSMProgressHandle.ProgressBar = 100;
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(this.vfStrErrorString, MsgBoxStyle.OkOnly, null);
                result = false;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Mirrors fPrg_BootNewFwCheck_RX21A for micro 1, with three differences: the window starts
        /// lower, a file is rejected only when it names micro 1 on a board entry without an RX64M,
        /// and vfCPUSelect is set the opposite way.
        /// </summary>
        public bool fPrg_BootNewFwCheck_RX64M()
        {
            bool result;
            try
            {
                this.vfFirmwareSize = 0;
                this.vfProgramAddress = 0U;
                this.vfStartAddress = 0U;
                this.vfMemoryProgrammed = 0U;
                this.vfStartAddress = 4286545920U;
                uint num = 4286578687U;
                // Here the end minus the start is 32767, so num2 is 32768 and firmware from 256 to
                // 32768 bytes is accepted.
                int num2 = checked((int)unchecked(num - this.vfStartAddress) + 1);
                this.vfProgramAddress = this.vfStartAddress;
                if (num2 < 0)
                {
                    this.vfFSMErrorHandle = "User boot area programming - Memory size error";
                    result = false;
                }
                else if (Operators.CompareString(this.vfPathNameFileName, null, false) == 0)
                {
                    this.vfFSMErrorHandle = "Name file or path file error";
                    result = false;
                }
                else
                {
                    this.vfMOTHandle.micro = 1;
                    this.vfMOTHandle.vfPathNameFileName = this.vfPathNameFileName;
                    this.vfPathNameFileNameBin = Strings.Mid(Strings.UCase(this.vfPathNameFileName), 1, checked(Strings.Len(this.vfPathNameFileName) - 4));
                    this.vfMOTHandle.vfPathNameFileNameBin = this.vfPathNameFileNameBin + ".bin";
                    this.vfMOTHandle.vfFileBinGenEnabled = false;
                    if (!this.vfMOTHandle.MotHandleMain())
                    {
                        this.vfFSMErrorHandle = this.vfMOTHandle.vfMOTErrorHandle;
                        result = false;
                    }
                    else
                    {
                        this.vfFirmwareSize = this.vfMOTHandle.vfDataLength;
                        if (this.vfFirmwareSize > num2 | this.vfFirmwareSize < 256)
                        {
                            this.vfFSMErrorHandle = "User boot area programming - Firmware size error";
                            result = false;
                        }
                        else
                        {
                            if (this.vfMOTHandle.BoardFromHeaderMot > checked(Board.board_connect.Length - 1))
                            {
                                this.vfMOTHandle.BoardFromHeaderMot = checked((byte)(Board.board_connect.Length - 1));
                            }
                            if (this.vfMOTHandle.MicroFromFileName > checked(this.micro_family_str.Length - 1))
                            {
                                this.vfMOTHandle.MicroFromFileName = checked((byte)(this.micro_family_str.Length - 1));
                            }
                            if ((int)this.vfMOTHandle.MicroFromFileName == 1 && Board.board_connect[(int)this.vfMOTHandle.BoardFromHeaderMot].RX64M == 0)
                            {
                                this.vfFSMErrorHandle = string.Concat(new string[]
                                {
                                    "This board ",
                                    Board.board_connect[(int)this.vfMOTHandle.BoardFromHeaderMot].Product,
                                    "doesn't have a RX64M MCU \r\n(Check the file *.mot)\r\nWrong firmware error"
                                });
                                result = false;
                            }
                            else
                            {
                                // vfCPUSelect is true only when the file names micro 0, which is
                                // the reverse of the check for micro 0.
                                this.vfCPUSelect = ((int)this.vfMOTHandle.MicroFromFileName == 0);
                                this.vfFSMProgressHandle.ProgressStr = string.Concat(new string[]
                                {
                                    "Loading File...  SUCCESS\r\n\r\nBoot for board:  ",
                                    Board.board_connect[(int)this.vfMOTHandle.BoardFromHeaderMot].Product,
                                    "\r\nBoot for family: ",
                                    this.micro_family_str[(int)this.vfMOTHandle.MicroFromFileName],
                                    "\r\nBoot for micro:  ",
                                    Board.micro_str[(int)this.vfMOTHandle.MicroFromFileName]
                                });
                                this.vfFSMProgressHandle.Verbose = true;
                                this.vfFSMProgressHandle.ProgressBar = 100;
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(this.vfStrErrorString, MsgBoxStyle.OkOnly, null);
                result = false;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Asks the COM handler to search for ports and copies its report. The array has one slot
        /// more than the count, and only indices 0 to count minus 1 are filled, so the last slot
        /// stays null: with 3 ports, entries 0 to 2 are copied and entry 3 is null. When the search
        /// fails, the count is 0 and the array holds a single null.
        /// </summary>
        public bool fFindCom()
        {
            bool result;
            try
            {
                if (this.vfCOMHandle.fFTDISearchCom())
                {
                    this.vfCOMReportNum = this.vfCOMHandle.vfCOMReportNum;
                    this.vfCOMReport = new string[checked(this.vfCOMReportNum + 1)];
                    int last = checked(this.vfCOMReportNum - 1);
                    for (int i = 0; i <= last; i = checked(i + 1))
                    {
                        this.vfCOMReport[i] = this.vfCOMHandle.vfCOMReport[i];
                    }
                    result = true;
                }
                else
                {
                    this.vfCOMReportNum = 0;
                    this.vfCOMReport = new string[checked(this.vfCOMReportNum + 1)];
                    this.vfCOMReport[0] = null;
                    result = false;
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(this.vfStrErrorString, MsgBoxStyle.OkOnly, null);
                result = false;
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// Makes sure the serial link is up and that the detected board matches the board from the
        /// firmware file. The comparison is skipped in cfERASE_ONLY and cfCONFIGURE, which load no
        /// file in sBootloaderFSMInit. In the other modes a mismatch writes both board names into
        /// vfFSMErrorHandle and returns false.
        /// </summary>
        private bool sFTDIConnState()
        {
            bool result;
            try
            {
                // A link that is already open is reused. The board number is not read again; the
                // one kept from when the link was opened is matched against the file.
                if (this.vfCOMHandle.vfBolConnOpen)
                {
                    // A reused link reports ONLINE with the bar at 200 and verbose off.
                    this.vfFSMProgressHandle.ProgressStr = this.vfCOMHandle.vfCOMProgressHandle + " ONLINE  -> OK";
                    this.vfFSMProgressHandle.ProgressBar = 200;
                    this.vfFSMProgressHandle.Verbose = false;
                    if ((int)Board.BoardConnected != (int)this.vfMOTHandle.BoardFromHeaderMot && this.vfBootModeActive != FSMBoot.eBootModes.cfERASE_ONLY && this.vfBootModeActive != FSMBoot.eBootModes.cfCONFIGURE)
                    {
                        this.vfFSMErrorHandle = string.Concat(new string[]
                        {
                            "File Boot Error\r\nBoard is: ",
                            Board.board_connect[(int)Board.BoardConnected].Product,
                            "\r\nBoot for: ",
                            Board.board_connect[(int)this.vfMOTHandle.BoardFromHeaderMot].Product
                        });
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
                else if (this.vfCOMHandle.sFTDIConnection(true))
                {
                    // For example, a raw value of 35 (0x23) becomes 3 after the mask, and that
                    // value then selects the board_connect entry shown in the text below.
                    Board.BoardConnected = unchecked((byte)((int)Board.BoardConnected & 15));
                    this.vfFSMProgressHandle.ColorTxt = Color.Gray;
                    this.vfFSMProgressHandle.ProgressStr = "\r\n -- Detected Hardware -- \r\nBoard connected: " + Board.board_connect[(int)Board.BoardConnected].Product;
                    if ((int)Board.BoardConnected != (int)this.vfMOTHandle.BoardFromHeaderMot && this.vfBootModeActive != FSMBoot.eBootModes.cfERASE_ONLY && this.vfBootModeActive != FSMBoot.eBootModes.cfCONFIGURE)
                    {
                        Board.BoardConnected = unchecked((byte)((int)Board.BoardConnected & 15));
                        this.vfFSMErrorHandle = string.Concat(new string[]
                        {
                            "File Boot Error\r\nBoard is: ",
                            Board.board_connect[(int)Board.BoardConnected].Product,
                            "\r\nBoot for: ",
                            Board.board_connect[(int)this.vfMOTHandle.BoardFromHeaderMot].Product
                        });
                        result = false;
                    }
                    else
                    {
                        // Only a newly opened link whose board matches sets the bar to 500 and
                        // turns verbose on.
                        this.vfFSMProgressHandle.ProgressBar = 500;
                        this.vfFSMProgressHandle.Verbose = true;
                        result = true;
                    }
                }
                else
                {
                    // When opening the link fails, the COM handler's own error text is passed up
                    // unchanged.
                    this.vfFSMErrorHandle = this.vfCOMHandle.vfCOMErrorHandle;
                    result = false;
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(this.vfStrErrorString, MsgBoxStyle.OkOnly, null);
                result = false;
                ProjectData.ClearProjectError();
            }
            return result;
        }
    }
}
