/*
 * Runs the user boot area programming sequence over the serial link, along with the frame builders
 * and helpers that it and the inquiry phase share. Each call of fProgrammingFSM runs one step for
 * vfProgrammingState. That step either sends a command through SendProgramCommand or reads a reply
 * through one of the fPrg_ methods, then moves to the next state through sTransProgramFSM, which
 * also restarts the timer, the running sum and the receive buffer. Outgoing frames pass each byte
 * before the last through fSumCalc, and fCheckSumCalc supplies the closing byte. Reply readers
 * return 1 for success, 0 while nothing usable has arrived and 128 for failure; in fProgrammingFSM
 * a 128 sends the machine back to state 0.
 */
using System;
using Microsoft.VisualBasic;
using global::Microsoft.VisualBasic.CompilerServices;

namespace M5FlashLib
{
  public partial class FSMBoot
  {
    /// <summary>
    /// Reads the reply to the state transition command. The 64 given as the first receive parameter
    /// matches the single command byte sent for state 432 in sSendInqCommand, and the timeout of
    /// 18000 is far longer than the 250 used by the programming replies. Success sets the bar to
    /// 3500. While no reply is ready, each call adds 20 to the bar, so a slow reply still shows
    /// movement. The result is 1, 0 or 128, like the other reply readers.
    /// </summary>
    private byte fInq_ProgramErasureTransState()
    {
        byte aResponseLenStart;
        byte aResponseLenEnd;
        bool aCheckSumSend;
        int aTimeOut;
        byte response;
        byte result;
        try
        {
            aResponseLenStart = 64;
            aResponseLenEnd = 38;
            aCheckSumSend = true;
            aTimeOut = 18000;
            response = this.fReceiveData(ref aResponseLenStart, ref aResponseLenEnd, ref aCheckSumSend, ref aTimeOut);
            if (response == 1)
            {
                this.vfFSMProgressHandle.ProgressStr = "\r\nErasure Memory:      COMPLETE\r\n";
                this.vfFSMProgressHandle.ProgressBar = (short) 3500;
                this.vfFSMProgressHandle.Verbose = true;
                result = (byte) 1;
            }
            else if (response == (byte) 128)
            {
                result = (byte) 128;
            }
            else
            {
                this.vfFSMProgressHandle.ProgressBar = checked ((short) ((int) this.vfFSMProgressHandle.ProgressBar + 20));
                // Clamped so that waiting never moves past the erasure mark; for example, 3490 +
                // 20 = 3510 is set back to 3500.
                if ((int) this.vfFSMProgressHandle.ProgressBar >= 3500)
                    this.vfFSMProgressHandle.ProgressBar = (short) 3500;
                result = (byte) 0;
            }
        }
        catch (Exception ex)
        {
            // SetProjectError and ClearProjectError keep the Visual Basic Err object in step with
            // the caught exception. The same catch pattern appears in every method here.
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            // An exception becomes 128, the same code a failed reply gives, so the caller sees an
            // ordinary failure result instead of an exception.
            result = (byte) 128;
            ProjectData.ClearProjectError();
        }
        return result;
    }

    /// <summary>
    /// Sends the command for an inquiry-phase state. Most states write a single command byte, while
    /// 288, 320 and 368 build a frame whose second byte counts the payload bytes that sit between
    /// it and the trailing checksum byte. An unlisted state only shows a message box and writes
    /// nothing.
    /// </summary>
    private void sSendInqCommand(ref ushort aInqCmdState)
    {
        try
        {
            byte command;
            byte[] frame;
            switch (aInqCmdState)
            {
                case 49:
                    command = 85;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                case 272:
                    command = 32;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                case 288:
                    // Frame: command 16, payload length 4, the four device code bytes in the order
                    // stored in DeviceCodeBE, then the checksum. If any conversion throws, the
                    // catch is reached before sSerialWrite, so no partial frame is sent.
                    frame = new byte[7]
                    {
                        (byte) 16,
                        (byte) 4,
                        Convert.ToByte(this.vfSuppDevResp.DeviceCodeBE[0]),
                        Convert.ToByte(this.vfSuppDevResp.DeviceCodeBE[1]),
                        Convert.ToByte(this.vfSuppDevResp.DeviceCodeBE[2]),
                        Convert.ToByte(this.vfSuppDevResp.DeviceCodeBE[3]),
                        (byte) 0
                    };
                    // Every byte before the last goes through fSumCalc in send order, the same
                    // pattern SendProgramCommand follows. This path does not call sResetSumCalc
                    // itself, whereas SendProgramCommand does.
                    this.fSumCalc(ref frame[0]);
                    this.fSumCalc(ref frame[1]);
                    this.fSumCalc(ref frame[2]);
                    this.fSumCalc(ref frame[3]);
                    this.fSumCalc(ref frame[4]);
                    this.fSumCalc(ref frame[5]);
                    frame[6] = this.fCheckSumCalc();
                    this.vfCOMHandle.sSerialWrite(ref frame);
                    break;
                case 304:
                    command = 33;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                case 320:
                    // Frame: command 17, payload length 1, the first clock mode byte, then the
                    // checksum.
                    frame = new byte[4]
                    {
                        (byte) 17,
                        (byte) 1,
                        Convert.ToByte(this.vfClockModeResp.Mode[0]),
                        (byte) 0
                    };
                    this.fSumCalc(ref frame[0]);
                    this.fSumCalc(ref frame[1]);
                    this.fSumCalc(ref frame[2]);
                    frame[3] = this.fCheckSumCalc();
                    this.vfCOMHandle.sSerialWrite(ref frame);
                    break;
                case 336:
                    command = 34;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                case 352:
                    command = 35;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                case 368:
                    // Template for the 10-byte frame. Command 63 and length 7 cover payload bytes
                    // 2 to 8; the zeros are overwritten below, and the last byte becomes the
                    // checksum.
                    frame = new byte[10]
                    {
                        (byte) 63,
                        (byte) 7,
                        (byte) 0,
                        (byte) 0,
                        (byte) 0,
                        (byte) 0,
                        (byte) 2,
                        (byte) 0,
                        (byte) 0,
                        (byte) 0
                    };
                    this.fSumCalc(ref frame[0]);
                    this.fSumCalc(ref frame[1]);
                    // BitConverter follows the host's byte order. On a little-endian host,
                    // baudBytes[1] is the high byte and baudBytes[0] the low byte, so the value
                    // goes out high byte first: 1152 (0x0480) is sent as 04 then 80 hex. Only the
                    // two lowest bytes are used.
                    byte[] baudBytes = BitConverter.GetBytes(this.vfCOMHandle.NewBaudRateValue);
                    frame[2] = baudBytes[1];
                    this.fSumCalc(ref frame[2]);
                    frame[3] = baudBytes[0];
                    this.fSumCalc(ref frame[3]);
                    // When vfProcessor equals micro_family_str[1] in a case-sensitive comparison,
                    // the frequency comes from cf_QuartzFreq; otherwise it comes from MinFreq of
                    // the first frequency entry. Either value is sent high byte first, like the
                    // bit rate.
                    byte[] freqBytes = Operators.CompareString(this.micro_family_str[1], this.vfProcessor, false) == 0 ? BitConverter.GetBytes(this.cf_QuartzFreq) : BitConverter.GetBytes(this.vfOperatFreqResp.FreqType[0].MinFreq);
                    frame[4] = freqBytes[1];
                    this.fSumCalc(ref frame[4]);
                    frame[5] = freqBytes[0];
                    this.fSumCalc(ref frame[5]);
                    // The 2 written here is followed by exactly two ratio bytes, one from each of
                    // the first two MultiType entries.
                    frame[6] = (byte) 2;
                    this.fSumCalc(ref frame[6]);
                    // The same family test picks index 2 of each MultRatio array for the matching
                    // family and index 0 otherwise, so on the matching path each array must hold
                    // at least three entries.
                    frame[7] = Operators.CompareString(this.micro_family_str[1], this.vfProcessor, false) == 0 ? this.vfMultiRatioResp.MultiType[0].MultRatio[2] : this.vfMultiRatioResp.MultiType[0].MultRatio[0];
                    this.fSumCalc(ref frame[7]);
                    frame[8] = Operators.CompareString(this.micro_family_str[1], this.vfProcessor, false) == 0 ? this.vfMultiRatioResp.MultiType[1].MultRatio[2] : this.vfMultiRatioResp.MultiType[1].MultRatio[0];
                    this.fSumCalc(ref frame[8]);
                    frame[9] = this.fCheckSumCalc();
                    this.vfCOMHandle.sSerialWrite(ref frame);
                    break;
                case 370:
                    command = 6;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                case 384:
                    command = 36;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                case 432:
                    command = 64;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                case 448:
                    command = 79;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                // A state with no case of its own reaches here. Nothing is written to the port,
                // and the only trace is the message box.
                default:
                    Interaction.MsgBox((object) "Inquiry send command - Software error", MsgBoxStyle.OkOnly, (object) null);
                    break;
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// Returns true only when NewBaudRateValue is one of the five listed values; anything else,
    /// including zero, returns false. Because supported starts as false, the catch also yields
    /// false.
    /// </summary>
    private bool fCheckBaudRate()
    {
        bool supported = false;
        try
        {
            switch (this.vfCOMHandle.NewBaudRateValue)
            {
                case 96:
                case 384:
                case 576:
                case 768:
                case 1152:
                    supported = true;
                    break;
                default:
                    supported = false;
                    break;
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            ProjectData.ClearProjectError();
        }
        return supported;
    }

    /// <summary>
    /// Moves to a new state and clears the per-state context: the timer is restarted, the running
    /// sum is reset and the receive buffer is reset, so the new state starts without bytes left in
    /// that buffer. Callers that also send a command call this before sending, so these resets
    /// happen before the command goes out.
    /// </summary>
    private void sTransProgramFSM(ref ushort aInqCmd)
    {
        try
        {
            this.vfProgrammingState = aInqCmd;
            this.StartTimer();
            this.sResetSumCalc();
            this.vfRxBuffer.sReset();
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// Runs one step of the user boot area programming sequence and returns the state it ends in.
    /// State 0 sends the selection command and waits in 528. State 561 sends a block, and 560 waits
    /// for its acknowledgement and returns to 561; this repeats until 561 sends the end frame and
    /// moves to 562. The acknowledgement in 562 leads to the checksum request and a wait in 592,
    /// and a matching checksum ends in 767. A reader result of 0 keeps the state, so the same
    /// reader runs again on the next call; 128 restarts from 0.
    /// </summary>
    private ushort fProgrammingFSM()
    {
        ushort nextState;
        uint startAddress;
        uint address;
        uint blockLen;
        byte stateResult;
        ushort programmingState;
        try
        {
            switch (this.vfProgrammingState)
            {
                // The transition comes first, then the input is reset and command 66 is sent.
                // startAddress, address and blockLen are placeholders here, because
                // SendProgramCommand reads them only in state 561.
                case 0:
                    nextState = 528;
                    this.sTransProgramFSM(ref nextState);
                    this.vfCOMHandle.ResetInbuff();
                    nextState = 528;
                    startAddress = 0U;
                    address = 0U;
                    blockLen = 1U;
                    this.SendProgramCommand(ref nextState, ref startAddress, ref address, ref blockLen);
                    break;
                case 528:
                    stateResult = this.fPrg_BootSelState();
                    if (stateResult == (byte) 1)
                    {
                        nextState = 561;
                        this.sTransProgramFSM(ref nextState);
                    }
                    else if (stateResult == (byte) 128)
                    {
                        nextState = 0;
                        this.sTransProgramFSM(ref nextState);
                    }
                    break;
                case 561:
                    // The port input is reset before each block or end frame is sent, as it is
                    // before the other sends in this method.
                    this.vfCOMHandle.ResetInbuff();
                    stateResult = this.fPrg_BootProgramSendState();
                    if (stateResult == (byte) 1)
                    {
                        nextState = 560;
                        this.sTransProgramFSM(ref nextState);
                    }
                    else if (stateResult == (byte) 16)
                    {
                        nextState = 562;
                        this.sTransProgramFSM(ref nextState);
                    }
                    else if (stateResult == (byte) 128)
                    {
                        nextState = 0;
                        this.sTransProgramFSM(ref nextState);
                    }
                    break;
                case 560:
                    stateResult = this.fPrg_BootProgramState();
                    if (stateResult == (byte) 1)
                    {
                        nextState = 561;
                        this.sTransProgramFSM(ref nextState);
                    }
                    else if (stateResult == (byte) 128)
                    {
                        nextState = 0;
                        this.sTransProgramFSM(ref nextState);
                    }
                    break;
                case 562:
                    stateResult = this.fPrg_BootProgramEndState();
                    if (stateResult == (byte) 1)
                    {
                        // The transition precedes the input reset and the sending of command 74,
                        // so the sum, buffer and timer are fresh for the checksum reply.
                        nextState = 592;
                        this.sTransProgramFSM(ref nextState);
                        this.vfCOMHandle.ResetInbuff();
                        nextState = 592;
                        startAddress = 0U;
                        address = 0U;
                        blockLen = 1U;
                        this.SendProgramCommand(ref nextState, ref startAddress, ref address, ref blockLen);
                    }
                    else if (stateResult == (byte) 128)
                    {
                        nextState = 0;
                        this.sTransProgramFSM(ref nextState);
                    }
                    break;
                case 592:
                    stateResult = this.fPrg_BootChecksumState();
                    if (stateResult == (byte) 1)
                    {
                        // 767 has no case in this switch. Another call made in that state would
                        // fall into default, reset to 0 and set the programming error text.
                        nextState = 767;
                        this.sTransProgramFSM(ref nextState);
                    }
                    else if (stateResult == (byte) 128)
                    {
                        nextState = 0;
                        this.sTransProgramFSM(ref nextState);
                    }
                    break;
                // Any state not listed, 767 included, restarts at 0 and records the programming
                // error message.
                default:
                    nextState = 0;
                    this.sTransProgramFSM(ref nextState);
                    this.vfFSMErrorHandle = "User boot area programming - Programming error";
                    break;
            }
            // The current state is returned on both the normal and the exception path, so after an
            // exception the caller still sees where the machine stands.
            programmingState = this.vfProgrammingState;
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            programmingState = this.vfProgrammingState;
            ProjectData.ClearProjectError();
        }
        return programmingState;
    }

    /// <summary>
    /// Reads the reply to the selection command. The 66 matches the byte sent in state 528, and the
    /// timeout is 250. Success adds 100 to the bar and leaves Verbose false, so this line is not
    /// shown as a headline.
    /// </summary>
    private byte fPrg_BootSelState()
    {
        byte aResponseLenStart;
        byte aResponseLenEnd;
        bool aCheckSumSend;
        int aTimeOut;
        byte response;
        byte result;
        try
        {
            aResponseLenStart = 66;
            aResponseLenEnd = 6;
            aCheckSumSend = true;
            aTimeOut = 250;
            response = this.fReceiveData(ref aResponseLenStart, ref aResponseLenEnd, ref aCheckSumSend, ref aTimeOut);
            if (response == 1)
            {
                this.vfFSMProgressHandle.ProgressStr = "User boot area selection -> OK";
                this.vfFSMProgressHandle.ProgressBar = checked ((short) ((int) this.vfFSMProgressHandle.ProgressBar + 100));
                this.vfFSMProgressHandle.Verbose = false;
                result = (byte) 1;
            }
            else if (response == (byte) 128)
            {
                result = (byte) 128;
            }
            else
            {
                result = (byte) 0;
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            result = (byte) 128;
            ProjectData.ClearProjectError();
        }
        return result;
    }

    /// <summary>
    /// Sends the next 256-byte block or, once the sent byte count reaches vfFirmwareSize, the end
    /// frame. It returns 1 after a block, 16 after the end frame and 128 when vfProgramAddress lies
    /// below vfStartAddress. vfProgramAddress is advanced here after each block.
    /// </summary>
    private byte fPrg_BootProgramSendState()
    {
        byte result;
        try
        {
            // This test comes before the subtraction below, which is checked unsigned arithmetic
            // and would throw if the address were lower than the start.
            if (this.vfProgramAddress < this.vfStartAddress)
            {
                this.vfFSMErrorHandle = "User boot area programming - Programming error";
                result = (byte) 128;
            }
            else
            {
                // Example: a start of 0x1000 and an address of 0x1200 give 512 bytes sent. With
                // vfFirmwareSize 600 another block goes out, covering offsets 512 to 767. The last
                // block always copies a full 256 bytes, so vfFirmwareData must reach that far.
                this.vfMemoryProgrammed = checked (this.vfProgramAddress - this.vfStartAddress);
                uint aBlockLen = 256U;
                ushort command = 561;
                if ((long) this.vfMemoryProgrammed < (long) this.vfFirmwareSize)
                {
                    this.SendProgramCommand(ref command, ref this.vfStartAddress, ref this.vfProgramAddress, ref aBlockLen);
                    // The address moves by the block length only after the send, so the next call
                    // measures progress from the new address.
                    this.vfProgramAddress = checked (this.vfProgramAddress + aBlockLen);
                    // The bar gains 100 per block and stops at 9500, below the 9600 set when the
                    // end acknowledgement arrives.
                    this.vfFSMProgressHandle.ProgressBar = checked ((short) ((int) this.vfFSMProgressHandle.ProgressBar + 100));
                    if ((int) this.vfFSMProgressHandle.ProgressBar > 9500)
                        this.vfFSMProgressHandle.ProgressBar = (short) 9500;
                    result = (byte) 1;
                }
                else
                {
                    // End frame: address cfPRG_ADDRENDING and zero data bytes, so
                    // SendProgramCommand writes six bytes: command 80, four address bytes and the
                    // checksum.
                    uint endAddress = cfPRG_ADDRENDING;
                    uint emptyBlockLen = 0U;
                    this.SendProgramCommand(ref command, ref this.vfStartAddress, ref endAddress, ref emptyBlockLen);
                    result = (byte) 16;
                }
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            result = (byte) 128;
            ProjectData.ClearProjectError();
        }
        return result;
    }

    /// <summary>
    /// Reads the acknowledgement of one block. The 80 matches the command byte that
    /// SendProgramCommand places first in each block frame, and the timeout is 250. The result 1,
    /// 128 or 0 is passed through without touching progress.
    /// </summary>
    private byte fPrg_BootProgramState()
    {
        byte aResponseLenStart;
        byte aResponseLenEnd;
        bool aCheckSumSend;
        int aTimeOut;
        byte response;
        byte result;
        try
        {
            aResponseLenStart = 80;
            aResponseLenEnd = 6;
            aCheckSumSend = true;
            aTimeOut = 250;
            response = this.fReceiveData(ref aResponseLenStart, ref aResponseLenEnd, ref aCheckSumSend, ref aTimeOut);
            if (response == 1)
                result = (byte) 1;
            else if (response == (byte) 128)
                result = (byte) 128;
            else
                result = (byte) 0;
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            result = (byte) 128;
            ProjectData.ClearProjectError();
        }
        return result;
    }

    /// <summary>
    /// Reads the acknowledgement of the end frame with the same parameters as a block
    /// acknowledgement. Success sets the bar to 9600 and shows the completion line with Verbose
    /// set.
    /// </summary>
    private byte fPrg_BootProgramEndState()
    {
        byte aResponseLenStart;
        byte aResponseLenEnd;
        bool aCheckSumSend;
        int aTimeOut;
        byte response;
        byte result;
        try
        {
            aResponseLenStart = 80;
            aResponseLenEnd = 6;
            aCheckSumSend = true;
            aTimeOut = 250;
            response = this.fReceiveData(ref aResponseLenStart, ref aResponseLenEnd, ref aCheckSumSend, ref aTimeOut);
            if (response == 1)
            {
                this.vfFSMProgressHandle.ProgressStr = "\r\nBootloader Loaded:    COMPLETE";
                this.vfFSMProgressHandle.ProgressBar = (short) 9600;
                this.vfFSMProgressHandle.Verbose = true;
                result = (byte) 1;
            }
            else if (response == (byte) 128)
                result = (byte) 128;
            else
                result = (byte) 0;
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            result = (byte) 128;
            ProjectData.ClearProjectError();
        }
        return result;
    }

    /// <summary>
    /// Reads the reply to command 74 with a 2000 timeout and the checksum flag off, unlike the
    /// other readers here. It then checks the returned size byte and four checksum bytes against
    /// vfMOTHandle.vfUserBootChecksum. A size other than 4, or a mismatch, records an error message
    /// and returns 128.
    /// </summary>
    private byte fPrg_BootChecksumState()
    {
        byte result;
        try
        {
            byte aResponseLenStart = 74;
            byte aPayloadLen = 90;
            bool aCheckSumSend = false;
            int aTimeOut = 2000;
            byte response = this.fReceiveData(ref aResponseLenStart, ref aPayloadLen, ref aCheckSumSend, ref aTimeOut);
            if (response == (byte) 1)
            {
                // The size is read from buffer[1] and the checksum from buffer[2] to buffer[5];
                // element 0 is not read here.
                int bufferIndex = 1;
                this.vfBootChecksum.Size = this.vfRxBuffer.buffer[bufferIndex];
                bufferIndex = checked (bufferIndex + 1);
                if ((int) this.vfBootChecksum.Size != 4)
                {
                    this.vfFSMErrorHandle = "User Boot Area Checksum - Size Error";
                    result = (byte) 128;
                }
                else
                {
                    int checksumSize = (int) this.vfBootChecksum.Size;
                    byte[] checksumBytes = new byte[checksumSize];
                    // The bytes are stored in reverse so that BitConverter, which reads in host
                    // order, yields the value that was sent high byte first on a little-endian
                    // host. For example, received bytes 12 34 56 78 hex become 78 56 34 12 in
                    // checksumBytes and read back as 0x12345678.
                    for (int byteIndex = 0; byteIndex <= checked (checksumSize - 1); byteIndex = checked (byteIndex + 1))
                    {
                        checksumBytes[checked (checksumSize - 1 - byteIndex)] = this.vfRxBuffer.buffer[bufferIndex];
                        bufferIndex = checked (bufferIndex + 1);
                    }
                    this.vfBootChecksum.BootChecksum = BitConverter.ToUInt32(checksumBytes, 0);
                    if (this.vfBootChecksum.BootChecksum != this.vfMOTHandle.vfUserBootChecksum)
                    {
                        this.vfFSMErrorHandle = "User Boot Area Checksum - Firmware Checksum Error";
                        result = (byte) 128;
                    }
                    else
                    {
                        this.vfFSMProgressHandle.ProgressStr = "Bootloader Checksum:   CORRECT\r\n";
                        this.vfFSMProgressHandle.ProgressBar = (short) 9700;
                        this.vfFSMProgressHandle.Verbose = true;
                        result = (byte) 1;
                    }
                }
            }
            else if (response == (byte) 128)
                result = (byte) 128;
            else
                result = (byte) 0;
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            result = (byte) 128;
            ProjectData.ClearProjectError();
        }
        return result;
    }

    /// <summary>
    /// Writes the command for a programming state; 528 and 592 send the single bytes 66 and 74. For
    /// 561 it builds a frame of aBlockLen + 6 bytes: command 80, aAddress high byte first,
    /// aBlockLen bytes of vfFirmwareData starting at offset aAddress - aStartAddress, and a closing
    /// checksum. The ref parameters are read but never assigned.
    /// </summary>
    private void SendProgramCommand(ref ushort aPrgCmdState, ref uint aStartAddress, ref uint aAddress, ref uint aBlockLen)
    {
        try
        {
            byte command;
            switch (aPrgCmdState)
            {
                case 561:
                    byte[] frame = new byte[checked ((int) (aBlockLen + 5U) + 1)];
                    // The running sum is reset at the start of each block frame, so its checksum
                    // starts from a fresh sum whatever was summed before.
                    this.sResetSumCalc();
                    frame[0] = (byte) 80;
                    this.fSumCalc(ref frame[0]);
                    // Example: address 0x00012300 gives GetBytes 00 23 01 00 on a little-endian
                    // host, and the loop writes frame[1] to frame[4] as 00 01 23 00.
                    byte[] addressBytes = BitConverter.GetBytes(aAddress);
                    int byteIndex = 0;
                    do
                    {
                        frame[checked (byteIndex + 1)] = addressBytes[checked (3 - byteIndex)];
                        this.fSumCalc(ref frame[checked (byteIndex + 1)]);
                        checked { ++byteIndex; }
                    }
                    while (byteIndex <= 3);
                    // This is the offset of the first data byte. A difference beyond int range
                    // makes the checked cast throw, and the catch then shows a message box with
                    // nothing written.
                    int dataOffset = checked ((int) (aAddress - aStartAddress));
                    // With aBlockLen 0, as for the end frame, no data is copied and the checksum
                    // lands at index 5.
                    if ((long) aBlockLen > 0L)
                    {
                        int lastIndex = checked ((int) unchecked ((long) aBlockLen - 1L));
                        for (int index = 0; index <= lastIndex; index = checked (index + 1))
                        {
                            frame[checked (index + 5)] = this.vfMOTHandle.vfFirmwareData[checked (dataOffset + index)];
                            this.fSumCalc(ref frame[checked (index + 5)]);
                        }
                    }
                    frame[checked ((int) (5U + aBlockLen))] = this.fCheckSumCalc();
                    this.vfCOMHandle.sSerialWrite(ref frame);
                    break;
                case 528:
                    command = 66;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                case 592:
                    command = 74;
                    this.vfCOMHandle.sSerialWriteOneByte(ref command);
                    break;
                default:
                    Interaction.MsgBox((object) "Programming send command - Software error", MsgBoxStyle.OkOnly, (object) null);
                    break;
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// Turns an error code from the device into the message stored in vfFSMErrorHandle. Code 0
    /// leaves the current message as it is, and any code not listed gets the unknown error text.
    /// </summary>
    private void InqErrorMsg(ref byte aInqErr)
    {
        try
        {
            switch (aInqErr)
            {
                case 0:
                    return;
                case 17:
                    this.vfFSMErrorHandle = "Error - Transmitted data checksum error";
                    return;
                case 33:
                    this.vfFSMErrorHandle = "Error - Incorrect device code error";
                    return;
                case 34:
                    this.vfFSMErrorHandle = "Error - Incorrect clock mode error";
                    return;
                case 35:
                    this.vfFSMErrorHandle = "Error - Operating frequency command error";
                    return;
                case 36:
                    this.vfFSMErrorHandle = "Error - Bit rate selection error";
                    return;
                case 37:
                    this.vfFSMErrorHandle = "Error - Input frequency  error";
                    return;
                case 38:
                    this.vfFSMErrorHandle = "Error - Multiplication ratio error";
                    return;
                case 39:
                    this.vfFSMErrorHandle = "Error - Operating frequency error";
                    return;
                case 41:
                    this.vfFSMErrorHandle = "Error - Block number error";
                    return;
                case 42:
                    this.vfFSMErrorHandle = "Error - Address error";
                    return;
                case 43:
                    this.vfFSMErrorHandle = "Error - Data size error";
                    return;
                case 64:
                    this.vfFSMErrorHandle = "Error - Programming/Erasure state transition command error";
                    return;
                case 66:
                    this.vfFSMErrorHandle = "Error - User boot area programming selection command error";
                    return;
                case 67:
                    this.vfFSMErrorHandle = "Error - User area programming selection command error";
                    return;
                case 72:
                    this.vfFSMErrorHandle = "Error - Erasure selection command error";
                    return;
                case 74:
                    this.vfFSMErrorHandle = "Error - User boot area checksum command error";
                    return;
                case 75:
                    this.vfFSMErrorHandle = "Error - User area checksum command error";
                    return;
                case 76:
                    this.vfFSMErrorHandle = "Error - User boot area blank check command error";
                    return;
                case 77:
                    this.vfFSMErrorHandle = "Error - User area blank check command error";
                    return;
                case 79:
                    this.vfFSMErrorHandle = "Error - Embedded program status command error";
                    return;
                case 80:
                    this.vfFSMErrorHandle = "Error - Programming command error";
                    return;
                case 81:
                    this.vfFSMErrorHandle = "Error - Erasure error";
                    return;
                case 82:
                    this.vfFSMErrorHandle = "Error - Incomplete erasure error";
                    return;
                case 83:
                    this.vfFSMErrorHandle = "Error - Programming error";
                    return;
                case 84:
                    this.vfFSMErrorHandle = "Error - Selection error";
                    return;
                case 88:
                    this.vfFSMErrorHandle = "Error - Block erasure command error";
                    return;
                case 128:
                    this.vfFSMErrorHandle = "Error - Command error";
                    return;
                case 255:
                    this.vfFSMErrorHandle = "Error - Bit rate adjustment confirmation error";
                    return;
                default:
                    this.vfFSMErrorHandle = "Error - Unknown error";
                    return;
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            ProjectData.ClearProjectError();
        }
    }

    /// <summary>
    /// Reports whether more than aTimeDelay milliseconds have passed since vfStartTimer. Both
    /// signed tick counts are shifted by 2^31 into the unsigned range, so int.MinValue maps to 0
    /// and int.MaxValue to 4294967295, which keeps their order across the sign change.
    /// </summary>
    private bool WaitTimer(ref int aTimeDelay)
    {
        bool expired;
        try
        {
            uint startTicks = checked ((uint) ((long) this.vfStartTimer - -2147483648L));
            uint currentTicks = checked ((uint) ((long) My.MyProject.Computer.Clock.TickCount - -2147483648L));
            // If the current count is below the start, the counter has wrapped and the gap is
            // measured from cfPRG_ADDRENDING instead. Example without a wrap: vfStartTimer -5 and
            // TickCount 245 shift to 2147483643 and 2147483893, giving an elapsed time of 250.
            uint elapsed = startTicks <= currentTicks ? checked (currentTicks - startTicks) : checked (cfPRG_ADDRENDING - (startTicks - currentTicks));
            // The comparison is strictly greater: with aTimeDelay 250, an elapsed time of 250 is
            // still false and 251 is true. Expiry is logged, while a caught exception returns
            // false rather than reporting expiry.
            if ((long) elapsed > (long) aTimeDelay)
            {
                this.vfCOMHandle.Log("WaitTimer::: aTimeDelay=" + aTimeDelay.ToString());
                expired = true;
            }
            else
            {
                expired = false;
            }
        }
        catch (Exception ex)
        {
            ProjectData.SetProjectError(ex);
            this.vfStrErrorString = "Class name: FSMBoot\r\n\r\nError source: " + ex.Source + "\r\n\r\nError StackTrace: " + ex.StackTrace + "\r\n\r\nError Message: " + ex.Message;
            Interaction.MsgBox((object) this.vfStrErrorString, MsgBoxStyle.OkOnly, (object) null);
            expired = false;
            ProjectData.ClearProjectError();
        }
        return expired;
    }
  }
}
