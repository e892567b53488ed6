/*
 * Drives the bootloader's device-side steps over an FTDI USB-serial link. It writes the FTDI
 * EEPROM, sets the reset, MD and PC7 control pins through CBUS bit masks, opens and closes the
 * serial port, runs a two-step bit-rate adjustment, and steps the inquiry state machine once per
 * call. Most step methods share one byte result scheme: 1 means the step finished, 0 means not yet
 * (call again), and 128 means failure with a reason in vfFSMErrorHandle. The progress values they
 * set rise from 300 to 10000 across the states. State lives in fields such as vfInquiryState,
 * vfAutoAdjBitRateRepeat, micro and vfBootModeActive.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace M5FlashLib
{
    public partial class FSMBoot
    {
        /// <summary>
        /// Unlike the byte-returning states, this reports plain success or failure as a bool. On
        /// success it writes a progress block; on failure it takes the COM layer's error text.
        /// </summary>
        private bool sFTDIEEPROMWrite()
        {
            bool EEPROMWrite;
            try
            {
                // The write flag is true only in cfCONFIGURE mode. In every other boot mode
                // sFTDIEEPROMConn is asked for a connection with the flag false.
                if (this.vfBootModeActive == FSMBoot.eBootModes.cfCONFIGURE)
                    EEPROMWrite = true;
                else
                    EEPROMWrite = false;

                // EEPROMWrite is passed by ref, so sFTDIEEPROMConn may change it. Its value is not
                // read again here.
                if (this.vfCOMHandle.sFTDIEEPROMConn(ref EEPROMWrite))
                {
                    // vfCOMProgressHandle from the COM layer is joined into the text, so whatever
                    // that object turns into as a string appears between the header and " EEPROM
                    // --> OK".
                    this.vfFSMProgressHandle.ProgressStr = "\r\n -- FTDI Configuration -- \r\n" + this.vfCOMHandle.vfCOMProgressHandle + " EEPROM --> OK";
                    this.vfFSMProgressHandle.ProgressBar = 300;
                    this.vfFSMProgressHandle.Verbose = false;
                    this.vfFSMProgressHandle.ColorTxt = System.Drawing.Color.Black;
                    return true;
                }
                else
                {
                    // The COM layer's error text is copied so the caller of this class finds the
                    // failure reason in vfFSMErrorHandle, the same field the byte states fill.
                    this.vfFSMErrorHandle = this.vfCOMHandle.vfCOMErrorHandle;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Each catch block in this file follows this pattern: it builds a report from the
                // exception's source, stack trace and message, shows it in a modal OK box, and
                // returns the method's failure value. It fills vfStrErrorString, not
                // vfFSMErrorHandle.
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return false;

            }

        }

        //  ==========================================
        //  ***** [Logging execution call stack] *****
        //  ==========================================
        private void Log(string s)
        {
            // Forwards the text to the Stampa delegate only when one is attached. Any exception
            // the handler throws is swallowed, so a failing logger cannot abort a boot step.
            try
            {
                if (this.Stampa != null)
                {
                    this.Stampa(s);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns 0 and leaves progress untouched when IsFTDIdisconnect(0) reports true. Otherwise
        /// it returns 1 after updating progress, and 128 if an exception is caught.
        /// </summary>
        private byte sUnmountUSB()
        {
            try
            {
                //  ==========================================
                //  ***** [Logging execution call stack] *****
                //  ==========================================
                this.Log("sUnmountUSB");
                if (this.vfCOMHandle.IsFTDIdisconnect(0u)) return 0;

                // In configure mode, progress jumps straight to 10000 with no text. Other modes
                // report "Restart USB" at 400.
                if (this.vfBootModeActive == FSMBoot.eBootModes.cfCONFIGURE)
                    this.vfFSMProgressHandle.ProgressBar = 10000;
                else
                {
                    this.vfFSMProgressHandle.ProgressStr = "Restart USB --> OK";
                    this.vfFSMProgressHandle.ProgressBar = 400;
                    this.vfFSMProgressHandle.Verbose = false;
                }

                return 1;
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return 128;
            }

        }

        /// <summary>
        /// Drives both reset lines to the given levels while keeping MD and PC7 fixed. It waits
        /// before reporting "Reset MCU" at 600.
        /// </summary>
        private byte sMicroResetState(bool Reset1, bool Reset2)
        {
            try
            {
                // Calls made by the RENRORIX caller are refused before any pin is touched. The
                // result is 128 with a permission message. The same guard opens every method here
                // that writes CBUS pins.
                if (this.BootProgramCaller == FSMBoot.EnumProgramCaller.RENRORIX)
                {
                    this.vfFSMErrorHandle = " Permission denied: RENRORIX is not authorized to set up FTDI pins";
                    return 128;
                }

                // Each mask helper returns the bit pattern for one pin at the requested level.
                // OR-ing the four patterns into one byte lets a single sFTDICBusCtrl call set all
                // of them together.
                byte FTDIPins = 0;
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_1_Mask(Reset1));            //Shutdown RESET1 line
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_2_Mask(Reset2));            //Shutdown RESET2 line
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fMDMask(true));                    //Shutdown pull-down on MD
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fPC7Mask(true));                   //Don't care

                // The method name is passed as a label for the COM layer. A false result copies
                // the COM error text and fails with 128.
                if (!this.vfCOMHandle.sFTDICBusCtrl(FTDIPins, "sMicroResetState"))
                {
                    this.vfFSMErrorHandle = this.vfCOMHandle.vfCOMErrorHandle;
                    return 128;
                }
                // A zero wait time is passed to WaitTimer. While WaitTimer reports false the
                // method returns 0, and because the pins are written before this check, each
                // repeat call writes the same CBUS byte again.
                int WaitTime = 0;
                if (!this.WaitTimer(ref WaitTime)) return 0;

                this.vfFSMProgressHandle.ProgressStr = "\r\nReset MCU               --> OK";
                this.vfFSMProgressHandle.ProgressBar = 600;
                this.vfFSMProgressHandle.Verbose = false;
                return 1;
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return 128;

            }

        }

        /// <summary>
        /// Chooses which microcontroller's reset line is activated, based on the board type
        /// reported by Board and, on dual-micro boards, on the micro field. It then writes the
        /// pins, waits, and reports "MCU Boot Mode active" at 700.
        /// </summary>
        private byte sBootModeState()
        {
            try
            {
                if (this.BootProgramCaller == FSMBoot.EnumProgramCaller.RENRORIX)
                {
                    this.vfFSMErrorHandle = " Permission denied: RENRORIX is not authorized to set up FTDI pins";
                    return 128;
                }

                byte FTDIPins = 0;
                // The board check result selects the pin pattern below. Case 2 is a board where
                // either micro can be chosen.
                byte board_check = (byte)Board.Check_micro_board(Board.BoardConnected);

                switch (board_check)
                {
                    //caso in cui si puo' programmare solo il microA
                    case (0):
                        {
                            FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_1_Mask(false));            //Activate RESET1 line
                            FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_2_Mask(true));            //Shutdown RESET2 line                    
                        }
                        break;
                    //caso in cui si puo' programmare solo il microB
                    case (1):
                        {
                            FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_1_Mask(false));            //Activate RESET1 line
                            FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_2_Mask(true));            //Shutdown RESET2 line
                        }
                        break;
                    //caso in cui si puo' programmare Micro A e Micro B --> bisogna controllare se la micro da programmare e' il micro A o il micro B
                    case (2):
                        // When micro is neither 0 nor 1, neither reset mask is OR-ed in. The byte
                        // then carries only the MD and PC7 bits set after the switch.
                        if (this.micro == 0)
                        {
                            FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_1_Mask(false));            //Activate RESET1 line
                            FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_2_Mask(true));            //Shutdown RESET2 line
                        }
                        else if (this.micro == 1)
                        {
                            FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_1_Mask(true));            //Shutdown RESET1 line
                            FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_2_Mask(false));           //Activate RESET2 line
                        }
                        break;
                    // Any board check result other than 0, 1 or 2 stops here with 128 before any
                    // pin is written.
                    default:
                        {
                            this.vfFSMErrorHandle = "Invalid selection - uC doesn't exist";
                            return 128;
                        }
                }

                // MD and PC7 are added after the switch, so every accepted board case ends with
                // the same levels on these two pins.
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fMDMask(true));					//Shutdown pull-down on MD
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fPC7Mask(true));                   //Don't care

                if (!this.vfCOMHandle.sFTDICBusCtrl(FTDIPins, "sBootModeState"))
                {
                    this.vfFSMErrorHandle = this.vfCOMHandle.vfCOMErrorHandle;
                    return 128;
                }
                int WaitTime = 0;
                if (!this.WaitTimer(ref WaitTime)) return 0;

                this.vfFSMProgressHandle.ProgressStr = "MCU Boot Mode active    --> OK";
                this.vfFSMProgressHandle.Verbose = false;
                this.vfFSMProgressHandle.ProgressBar = 700;
                return 1;
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return 128;

            }

        }

        /// <summary>
        /// Opens vfComPort at 9600 baud, waits, then reports "Open COM" at 800. A failed open gives
        /// 128 with a fixed message instead of the COM layer's text.
        /// </summary>
        private byte fOpenComState()
        {
            try
            {
                // The open runs before the wait check, so each call that returns 0 while waiting
                // calls fBolOpenPort again on the next pass.
                if (!this.vfCOMHandle.fBolOpenPort(this.vfComPort, 9600))
                {
                    this.vfFSMErrorHandle = "The COM is closed - COM Closed Error";
                    return (byte)128;
                }

                int WaitTime = 0;
                if (!this.WaitTimer(ref WaitTime)) return 0;

                this.vfFSMProgressHandle.ProgressStr = "Open COM                --> OK";
                this.vfFSMProgressHandle.Verbose = false;
                this.vfFSMProgressHandle.ProgressBar = 800;
                return 1;
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return 128;

            }

        }

        /// <summary>
        /// Closes the bootloader's serial link through sBootloaderCloseSerial, then waits before
        /// reporting progress 9800. As with the other states, the close runs again on every call
        /// that returns 0.
        /// </summary>
        private byte fCloseSerialState()
        {
            try
            {
                this.sBootloaderCloseSerial();
                int WaitTime = 0;
                if (!this.WaitTimer(ref WaitTime)) return 0;

                this.vfFSMProgressHandle.ProgressStr = "Close serial port       --> OK";
                this.vfFSMProgressHandle.ProgressBar = 9800;
                this.vfFSMProgressHandle.Verbose = false;
                return 1;
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return 128;

            }

        }

        /// <summary>
        /// Releases both reset lines, keeps MD at the same level as the boot steps, and drives PC7
        /// false. It then waits and reports "Reset MCU" at 9900.
        /// </summary>
        private byte fMicroResetAfterProgrState()
        {
            try
            {
                if (this.BootProgramCaller == FSMBoot.EnumProgramCaller.RENRORIX)
                {
                    this.vfFSMErrorHandle = " Permission denied: RENRORIX is not authorized to set up FTDI pins";
                    return 128;
                }

                byte FTDIPins = 0;
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_1_Mask(true));              //Shutdown RESET1 line
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_2_Mask(true));              //Shutdown RESET2 line
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fMDMask(true));                    //Shutdown pull-down on MD
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fPC7Mask(false));                  //Comunica al micro che vogliamo eseguire il codice applicativo

                if (!this.vfCOMHandle.sFTDICBusCtrl(FTDIPins, "fMicroResetAfterProgrState"))
                {
                    this.vfFSMErrorHandle = this.vfCOMHandle.vfCOMErrorHandle;
                    return 128;
                }
                int WaitTime = 0;
                if (!this.WaitTimer(ref WaitTime)) return 0;

                this.vfFSMProgressHandle.ProgressStr = "Reset MCU               --> OK";
                this.vfFSMProgressHandle.ProgressBar = 9900;
                this.vfFSMProgressHandle.Verbose = false;
                return 1;
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return 128;
            }
        }

        /// <summary>
        /// This is the one public state here. It activates both reset lines together and drives PC7
        /// false, then waits and reports "User Boot mode MCU" at 10000.
        /// </summary>
        public byte fUserBootModeState()
        {
            try
            {
                if (this.BootProgramCaller == FSMBoot.EnumProgramCaller.RENRORIX)
                {
                    this.vfFSMErrorHandle = " Permission denied: RENRORIX is not authorized to set up FTDI pins";
                    return 128;
                }

                byte FTDIPins = 0;
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_1_Mask(false));             //Activate RESET1 line
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fReset_2_Mask(false));             //Activate RESET2 line
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fMDMask(true));                    //Shutdown pull-down on MD
                FTDIPins = (byte)(FTDIPins | this.vfCOMHandle.fPC7Mask(false));                  //Comunica al micro che vogliamo eseguire il codice applicativo

                if (!this.vfCOMHandle.sFTDICBusCtrl(FTDIPins, "fUserBootModeState"))
                {
                    this.vfFSMErrorHandle = this.vfCOMHandle.vfCOMErrorHandle;
                    return 128;
                }
                int WaitTime = 0;
                if (!this.WaitTimer(ref WaitTime)) return 0;

                this.vfFSMProgressHandle.ProgressStr = "User Boot mode MCU  --> OK";
                this.vfFSMProgressHandle.ProgressBar = 10000;
                this.vfFSMProgressHandle.Verbose = false;
                return 1;
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return 128;
            }

        }

        /// <summary>
        /// First bit-rate step: it writes a zero byte and then looks for a zero byte on the serial
        /// input. A match reports progress 900 and returns 1. A miss returns 0 so the step is
        /// retried, until too many misses make it fail.
        /// </summary>
        private byte fBitRateAdjustState()
        {
            try
            {
                // The write takes SentData by ref, so SentData is set back to 0 before the search.
                // This makes the search always look for a zero byte, whatever the write left
                // there.
                byte SentData = 0;
                this.vfCOMHandle.sSerialWriteOneByte(ref SentData);
                SentData = 0;
                if (this.vfCOMHandle.fSerialFindOneByte(ref SentData))
                {
                    this.vfFSMProgressHandle.ProgressStr = "Adj. Bit Rate 1st step  --> OK";
                    this.vfFSMProgressHandle.ProgressBar = 900;
                    this.vfFSMProgressHandle.Verbose = false;
                    return 1;
                }
                else
                {
                    // The counter goes up on each miss and is tested before the increment.
                    // Starting from 0, misses 1 to 31 raise it to 31, and the 32nd miss finds 31 >
                    // 30, clears it and fails with 128.
                    if (this.vfAutoAdjBitRateRepeat > 30)
                    {
                        this.vfAutoAdjBitRateRepeat = 0;
                        this.vfFSMErrorHandle = "MCU is not in BOOT MODE - Boot Mode Error";
                        return 128;
                    }
                    else
                        this.vfAutoAdjBitRateRepeat++;

                    return 0;
                }
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return (byte)128;

            }

        }

        /// <summary>
        /// Second bit-rate step: it waits for one byte whose expected value depends on which micro
        /// is being addressed. While the 250 wait has not run out, a match returns 1 and a miss
        /// returns 0. Once WaitTimer reports true, it fails with a timeout error.
        /// </summary>
        private byte fBitRateAdjustEndState()
        {
            try
            {
                byte SentData = 0;
                // 250 is handed to WaitTimer as the wait time for this step. The other states here
                // pass 0.
                int WaitTime = 250;

                // The sense is the reverse of the other states: searching happens only while
                // WaitTimer reports false. A true result means the allowed time has run out.
                if (!this.WaitTimer(ref WaitTime))
                {
                    // For single-micro boards the expected byte follows from the board alone. For
                    // dual boards the micro number decides it: 0 expects 0xE6 and 1 expects 0xC1.
                    byte board_check = (byte)Board.Check_micro_board(Board.BoardConnected);

                    switch (board_check)
                    {
                        //esiste solo il microA 
                        case (0):
                            SentData = 0xE6;
                            break;
                        //esiste solo il microB 
                        case (1):
                            SentData = 0xC1;
                            break;
                        case (2):
                            // In erase-only mode the micro comes from the micro field. In other
                            // modes it comes from MicroFromFileName on vfMOTHandle.
                            if (this.vfBootModeActive == FSMBoot.eBootModes.cfERASE_ONLY)
                            {
                                if (this.micro == 0)
                                    SentData = 0xE6;
                                else if (this.micro == 1)
                                    SentData = 0xC1;
                            }
                            else
                            {
                                // If the micro number is neither 0 nor 1, or the board check is
                                // outside 0 to 2, SentData stays 0. A zero byte is then searched
                                // for.
                                if (this.vfMOTHandle.MicroFromFileName == 0)
                                    SentData = 0xE6;
                                else if (this.vfMOTHandle.MicroFromFileName == 1)
                                    SentData = 0xC1;
                            }
                            break;
                    }

                    // A miss returns 0 without touching vfAutoAdjBitRateRepeat, so only the 250
                    // wait limits the retries in this step.
                    if (this.vfCOMHandle.fSerialFindOneByte(ref SentData))
                    {
                        this.vfFSMProgressHandle.ProgressStr = "Adj. Bit Rate 2nd step  --> OK";
                        this.vfFSMProgressHandle.ProgressBar = 1000;
                        this.vfFSMProgressHandle.Verbose = false;
                        return 1;
                    }
                    else
                        return 0;
                }
                else
                {
                    // This message is set only when WaitTimer reports true before a matching byte
                    // has been seen.
                    this.vfFSMErrorHandle = "Automatic Adjustament Bit Rate - Timeout Error";
                    return (byte)128;
                }
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return (byte)128;
            }
        }

        /// <summary>
        /// Runs one step of fInquiryFSM and maps the resulting state to the shared result scheme. 0
        /// gives 128, 511 gives 1, and any other state gives 0. For example, the first call from
        /// state 0 moves the machine to 272, so this returns 0.
        /// </summary>
        private byte fWaitInquiryState()
        {
            UInt16 FSMState;

            try
            {
                FSMState = this.fInquiryFSM();

                // State 0 is read as failure because fInquiryFSM falls back to 0 whenever a
                // sub-state reports 128 or the state is unknown.
                if (FSMState == 0)
                    return (byte)128;
                else if (FSMState == 511)
                    return 1;
                else
                    return 0;
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return (byte)128;
            }
        }

        /// <summary>
        /// Works like fWaitInquiryState but for fProgrammingFSM. 767 counts as done and 0 as
        /// failure, though the result is returned as a UInt16.
        /// </summary>
        private UInt16 fWaitProgrammingState()
        {
            UInt16 FSMState;

            try
            {
                FSMState = this.fProgrammingFSM();

                // Every other programming state returns 0, so the caller is asked to call again.
                if (FSMState == 0)
                    return 128;
                else if (FSMState == 767)
                    return 1;
                else
                    return 0;
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return 128;
            }
        }

        /// <summary>
        /// Moves the inquiry machine to a new state and clears per-exchange data: it restarts the
        /// timeout timer, empties the COM input buffer, resets the Rx/Tx checksums and clears the
        /// local Rx buffer. fInquiryFSM calls this before sSendInqCommand, so the clearing drops
        /// stale bytes without losing the reply to the new command.
        /// </summary>
        private void sTransInqFSM(ref UInt16 aInqCmd)
        {
            //Generic function for any type of protocol (with lower protocol)
            try
            {
                //Passage to new state
                vfInquiryState = aInqCmd;

                //starting timeout timer
                this.StartTimer();

                //Reset COM Input buffer
                this.vfCOMHandle.ResetInbuff();

                //Reset the ChkSum for Rx and Tx
                this.sResetSumCalc();

                //Reset the local Rx Buffer
                this.vfRxBuffer.sReset();
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
            }

        }

        /// <summary>
        /// Advances the inquiry conversation by at most one step per call and returns the state it
        /// ends in. Each state asks its handler for the reply: 1 moves on and usually sends the
        /// next command, 128 restarts at 0, and 0 keeps the state for the next call. The order runs
        /// 0, 0x110, 0x120, 0x130, 0x140, 0x150, 0x160, 0x180, 0x1C0, 368, 369, 370, 0x1B0, then
        /// 511.
        /// </summary>
        private ushort fInquiryFSM()
        {
            try
            {
                short FSMState;
                ushort InqCmd;
                byte InqDev_Result;
                // The stored state is compared as a short. All state values used here fit well
                // below 32768, so the cast keeps them unchanged.
                FSMState = (short)vfInquiryState;
                if (FSMState == (short)0)                                      //Initial state of the FSM
                {
                    // Leaving state 0 always sends the first inquiry command. No reply is checked
                    // here, because no command has been sent yet in this conversation.
                    InqCmd = 272;      // 272 = 0x110
                    this.sTransInqFSM(ref InqCmd);
                    InqCmd = 272;
                    this.sSendInqCommand(ref InqCmd);
                }
                else if (FSMState == (short)272)
                {
                    InqDev_Result = this.fInq_SuppDevState();
                    if (InqDev_Result == (byte)1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 0x120;        // 288
                        this.sTransInqFSM(ref InqCmd);
                        InqCmd = 0x120;
                        this.sSendInqCommand(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }
                }

                else if (FSMState == (short)0x120)                            //288
                {
                    InqDev_Result = this.fInq_DeviceSelectState();
                    if (InqDev_Result == (byte)1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 0x130;        // 304
                        this.sTransInqFSM(ref InqCmd);
                        InqCmd = 0x130;
                        this.sSendInqCommand(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }
                }

                else if (FSMState == 0x130)                               //304
                {
                    InqDev_Result = this.fInq_ClockModeState();
                    if (InqDev_Result == 1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 0x140;        // 320
                        this.sTransInqFSM(ref InqCmd);
                        InqCmd = 0x140;
                        this.sSendInqCommand(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }
                }

                else if (FSMState == (short)0x140)                            //320
                {
                    InqDev_Result = this.fInq_ClockModeSelectState();
                    if (InqDev_Result == 1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 0x150;        // 336
                        this.sTransInqFSM(ref InqCmd);
                        InqCmd = 0x150;
                        this.sSendInqCommand(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }

                }

                else if (FSMState == 0x150)                             //336
                {
                    InqDev_Result = this.fInq_MultiplRatioState();
                    if (InqDev_Result == 1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 0x160;        // 352
                        this.sTransInqFSM(ref InqCmd);
                        InqCmd = 0x160;
                        this.sSendInqCommand(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }

                }

                else if (FSMState == 0x160)                                //352
                {
                    InqDev_Result = this.fInq_OperatingFreqState();
                    if (InqDev_Result == 1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 0x180;        // 384
                        this.sTransInqFSM(ref InqCmd);
                        InqCmd = 0x180;
                        this.sSendInqCommand(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }

                }

                else if (FSMState == 0x180)                                   //384
                {
                    InqDev_Result = this.fInq_UserBootAreaInfoState();
                    if (InqDev_Result == 1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 0x1C0;        // 448
                        this.sTransInqFSM(ref InqCmd);
                        InqCmd = 0x1C0;
                        this.sSendInqCommand(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }

                }

                else if (FSMState == 0x190)
                    this.vfInquiryState = 0x0;   // k_Start state of the Interrogation FSM

                else if (FSMState == 0x1A0)
                    this.vfInquiryState = 0x0; // k_Start state of the Interrogation FSM
                else if (FSMState == 0x1C0)                               //448
                {
                    InqDev_Result = this.fInq_ProgramStatusState();
                    if (InqDev_Result == 1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 368;
                        this.sTransInqFSM(ref InqCmd);
                        InqCmd = 368;
                        this.sSendInqCommand(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }

                }
                else if (FSMState == 368)
                {
                    // After a good reply to the 368 command, the machine enters 369 without
                    // sending anything. State 369 only waits, through fInq_NewBitRateSelWaitState,
                    // before 370 sends its command.
                    InqDev_Result = this.fInq_NewBitRateSelectState();
                    if (InqDev_Result == 1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 369;
                        this.sTransInqFSM(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }
                }
                else if (FSMState == 369)
                {
                    InqDev_Result = this.fInq_NewBitRateSelWaitState();
                    if (InqDev_Result == 1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 370;
                        this.sTransInqFSM(ref InqCmd);
                        InqCmd = 370;
                        this.sSendInqCommand(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }

                }
                else if (FSMState == 370)
                {
                    InqDev_Result = this.fInq_NewBitRateConfState();
                    if (InqDev_Result == 1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 0x1B0;        // 432
                        this.sTransInqFSM(ref InqCmd);
                        InqCmd = 0x1B0;
                        this.sSendInqCommand(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }

                }

                else if (FSMState == 0x1B0)                                    //432
                {
                    // After a good 0x1B0 reply, the machine moves to 511 without sending a
                    // command. That is the state fWaitInquiryState treats as finished.
                    InqDev_Result = this.fInq_ProgramErasureTransState();
                    if (InqDev_Result == 1)
                    {
                        /* Execute next state of the FSM */
                        InqCmd = 511;          // k_Stop state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }
                    else if (InqDev_Result == 128)
                    {
                        InqCmd = 0x0;          // k_Start state of the Interrogation FSM
                        this.sTransInqFSM(ref InqCmd);
                    }

                }
                else
                {
                    // Any state not listed, including 511 if the machine is stepped again after
                    // finishing, restarts at 0. The buffers, timer and checksums are reset by the
                    // transition. States 0x190 and 0x1A0 above also go back to 0, but they set the
                    // field directly, so nothing is cleared.
                    InqCmd = 0x0;              // k_Start state of the Interrogation FSM
                    this.sTransInqFSM(ref InqCmd);
                }

                // The returned value is the state after this step, not the handler's result. A
                // step that stays put therefore returns the same non-zero state again.
                return (ushort)vfInquiryState;
            }
            catch (Exception ex)
            {
                this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                // After an exception, the current state is returned unchanged. fWaitInquiryState
                // reads it as failure only if that state is 0.
                return (ushort)this.vfInquiryState;
            }
        }



    }
}
