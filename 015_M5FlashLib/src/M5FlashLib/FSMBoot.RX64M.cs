/*
 * Runs the host side of a serial boot sequence as polled state machines. Each RX64M_FSM call
 * performs one step of the command selected by RX64M_Fsm_Status, and each command method is itself
 * a step machine keyed by RX64M_Sts that sends a framed packet, waits, reads the reply and judges
 * it. A command returns 0 while still working, 1 when done and 128 on failure, after putting a
 * reason in vfFSMErrorHandle. RX64M_FSM then moves to the next command through RX64M_change_sts,
 * or hands 0 or 101 to sTransitionFSM. Packets are SOH, two size bytes, command, data, a
 * two's-complement checksum and ETX, and caught exceptions are shown in a message box.
 */
using System;
using Microsoft.VisualBasic;

namespace M5FlashLib
{
    public partial class FSMBoot
    {
        /// <summary>
        /// Stores Environment.TickCount, the milliseconds since system start, in vfStartTimer.
        /// RX64M_change_sts calls it at every command change, so the stored mark is renewed each
        /// time a new command begins.
        /// </summary>
        private void StartTimer()
        {
            try
            {
                vfStartTimer = Environment.TickCount;
            }
            catch (Exception exVb6CatchVariable)
            {
                // Builds a report from the exception's source, stack trace and message and shows
                // it modally. The method then returns normally, so callers never see the
                // exception; the other catch blocks in these methods follow the same pattern.
                vfStrErrorString = "Class name: FSMBoot" + "\r\n" + "\r\n" +
                                   "Error source: " + exVb6CatchVariable.Source + "\r\n" + "\r\n" +
                                   "Error StackTrace: " + exVb6CatchVariable.StackTrace + "\r\n" + "\r\n" +
                                   "Error Message: " + exVb6CatchVariable.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly); return;
            }
        }
        /// <summary>
        /// Adds one byte to the running checksum in vCheckSumU32 and masks after each add, so the
        /// value stays in 0..0xFF; for example, 0xF0 then 0x20 gives 0x110, which is kept as 0x10.
        /// The sum continues from whatever vCheckSumU32 holds, so sResetSumCalc must run before a
        /// packet's first byte.
        /// </summary>
        private void fSumCalc(ref byte aNewByte)
        {
            try
            {
                vCheckSumU32 += aNewByte;
                // Keeping the sum below 0x100 lets fCheckSumCalc subtract it from 0x100 without
                // going below zero.
                vCheckSumU32 = vCheckSumU32 & 0xFF;
                return;
            }
            catch (Exception exVb6CatchVariable)
            {
                vfStrErrorString = "Class name: FSMBoot" + "\r\n" + "\r\n" +
                                   "Error source: " + exVb6CatchVariable.Source + "\r\n" + "\r\n" +
                                   "Error StackTrace: " + exVb6CatchVariable.StackTrace + "\r\n" + "\r\n" +
                                   "Error Message: " + exVb6CatchVariable.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly); return;
            }
        }
        /// <summary>
        /// Clears the shared running sum so a new packet's bytes are summed from zero.
        /// </summary>
        private void sResetSumCalc()
        {
            try
            {
                vCheckSumU32 = 0;
                return;
            }
            catch (Exception exVb6CatchVariable)
            {
                vfStrErrorString = "Class name: FSMBoot" + "\r\n" + "\r\n" +
                                   "Error source: " + exVb6CatchVariable.Source + "\r\n" + "\r\n" +
                                   "Error StackTrace: " + exVb6CatchVariable.StackTrace + "\r\n" + "\r\n" +
                                   "Error Message: " + exVb6CatchVariable.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly); return;
            }
        }
        /// <summary>
        /// Turns the running sum into the byte that, added to the summed bytes, gives 0 modulo 256.
        /// A sum of 0x39 gives 0x100 - 0x39 = 0xC7, the value written by hand in the device type
        /// packet; a sum of 0 gives 0x100, whose low byte is 0x00.
        /// </summary>
        private byte fCheckSumCalc()
        {
            byte[]  tCheckSum = new byte[4];
            byte    fCheckSumCalc;
            try
            {
                // Overwrites vCheckSumU32 with the complement, so a second call without a reset
                // gives a different byte: after 0xC7 it would yield 0x39.
                vCheckSumU32 = 0x100u - vCheckSumU32;
                // BitConverter uses the host byte order; on a little-endian host, index 0 holds
                // the low eight bits, which is the whole checksum.
                tCheckSum = BitConverter.GetBytes(vCheckSumU32);
                fCheckSumCalc = (byte)tCheckSum[0];
                return fCheckSumCalc;
            }
            catch (Exception exVb6CatchVariable)
            {
                vfStrErrorString = "Class name: FSMBoot" + "\r\n" + "\r\n" +
                                   "Error source: " + exVb6CatchVariable.Source + "\r\n" + "\r\n" +
                                   "Error StackTrace: " + exVb6CatchVariable.StackTrace + "\r\n" + "\r\n" +
                                   "Error Message: " + exVb6CatchVariable.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
                // On an exception the checksum is reported as 0.
                fCheckSumCalc = 0;
                return fCheckSumCalc;
            }
        }
        /// <summary>
        /// Moves the outer machine to another command by setting RX64M_Fsm_Status, putting the
        /// per-command step counter back to 0, clearing vfAutoAdjBitRateRepeat and renewing the
        /// timer mark. RX64M_FSM calls it only after a command has returned 1.
        /// </summary>
        private void RX64M_change_sts(ref byte status)
        {
            try
            {
                this.RX64M_Fsm_Status = status;
                // Without this reset, the next command's switch would read whatever step value the
                // previous command left behind, instead of starting at its send step.
                this.RX64M_Sts = (int)0;
                this.vfAutoAdjBitRateRepeat = 0;
                this.StartTimer();
                return;
            }
            catch (Exception exVb6CatchVariable)
            {
                vfStrErrorString = "Class name: FSMBoot" + "\r\n" + "\r\n" +
                                   "Error source: " + exVb6CatchVariable.Source + "\r\n" + "\r\n" +
                                   "Error StackTrace: " + exVb6CatchVariable.StackTrace + "\r\n" + "\r\n" +
                                   "Error Message: " + exVb6CatchVariable.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly); return;
            }
        }
        /// <summary>
        /// Polled entry point: each call runs one step of the current command and returns
        /// vfActualState. A result of 1 advances to the next command, and 128 hands 0 to
        /// sTransitionFSM. Any other value leaves the state alone, so the same command continues on
        /// the next call. The order is fixed: device type, endian notification, frequency, bit
        /// rate, synchronization, ID authentication mode, two area erases, programming, OFS setting
        /// and endian setting.
        /// </summary>
        public ushort RX64M_FSM()
        {
            ushort  RX64M_FSM;

            try
            {
                byte StatusByte;
                ushort Result;

                // Every case has the same shape. Only cases 7 and 10 can end differently, by
                // handing 101 to sTransitionFSM instead of moving on to another command.
                switch(this.RX64M_Fsm_Status)
                {
                    case 0: // RX64M_Device_Type_Acquisition_Cmd
                        Result = this.RX64M_Device_Type_Acquisition_Cmd();
                        // A result of 0 passes both tests, so the machine stays on this command
                        // for the next poll.
                        if (Result == 1)
                            {
                                StatusByte = 1;
                                this.RX64M_change_sts(ref StatusByte);
                            }
                        else
                            {
                                // 128 means the command failed and has already filled
                                // vfFSMErrorHandle; every failing case hands 0 to sTransitionFSM.
                                if (Result == 128)
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    case 1: // RX64M_Endian_Notification_Cmd
                        // StatusByte is reused as the endianness argument, so 0 is the value sent
                        // in the packet's data byte.
                        StatusByte = 0;
                        Result = this.RX64M_Endian_Notification_Cmd(ref StatusByte);
                        if ((Result == 1))
                            {
                                StatusByte = 2;
                                this.RX64M_change_sts(ref StatusByte);
                            }
                        else
                            {
                                if ((Result == 128))
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    case 2: // RX64M_Frequency_Setting_Cmd
                        Result = this.RX64M_Frequency_Setting_Cmd();
                        if ((Result == 1))
                            {
                                StatusByte = 3;
                                this.RX64M_change_sts(ref StatusByte);
                            }
                        else
                            {
                                if ((Result == 128))
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    case 3: // RX64M_Bit_Rate_Setting_Cmd
                        // vfProgrammingBaudRate is passed by reference, so the bit rate command
                        // works on the field itself.
                        Result = this.RX64M_Bit_Rate_Setting_Cmd(ref this.vfProgrammingBaudRate);
                        if ((Result == 1))
                            {
                                StatusByte = 4;
                                this.RX64M_change_sts(ref StatusByte);
                            }
                        else
                            {
                                if ((Result == 128))
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    case 4: // RX64M_Synchronization_Cmd
                        Result = this.RX64M_Synchronization_Cmd();
                        if ((Result == 1))
                            {
                                StatusByte = 5;
                                this.RX64M_change_sts(ref StatusByte);
                            }
                        else
                            {
                                if ((Result == 128))
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    case 5: // RX64M_ID_Authentication_Mode_Acquisition_Cmd
                        Result = this.RX64M_ID_Authentication_Mode_Acquisition_Cmd();
                        if ((Result == 1))
                            {
                                StatusByte = 6;
                                this.RX64M_change_sts(ref StatusByte);
                            }
                        else
                            {
                                if ((Result == 128))
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    case 6: // RX64M_Area_Erase_Cmd (16)
                        // Cases 6 and 7 call the same erase method, first with 16 and then with 0;
                        // both must return 1 before the programming command runs.
                        Result = this.RX64M_Area_Erase_Cmd(16);
                        if ((Result == 1))
                            {
                                StatusByte = 7;
                                this.RX64M_change_sts(ref StatusByte);
                            }
                        else
                            {
                                if ((Result == 128))
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    case 7: // RX64M_Area_Erase_Cmd (0)
                        Result = this.RX64M_Area_Erase_Cmd(0);
                        if ((Result == 1))
                            {
                                // In erase-only mode the sequence ends here, with 101 passed to
                                // sTransitionFSM, and programming, OFS setting and endian setting
                                // are skipped.
                                if ((this.vfBootModeActive == eBootModes.cfERASE_ONLY))
                                    {
                                        StatusByte = 101;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                                else
                                    {
                                        // Appends to ProgressStr, unlike the command methods,
                                        // which each replace it with a single line.
                                        this.vfFSMProgressHandle.ProgressStr = this.vfFSMProgressHandle.ProgressStr + "\r\n\r\nErasure Memory:      COMPLETE\r\n\r\n -- Programming Bootloader -- \r\n\r\nFlashing Bootloader...\r\n";
                                        StatusByte = 8;
                                        this.RX64M_change_sts(ref StatusByte);
                                    }
                            }
                        else
                            {
                                if ((Result == 128))
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    case 8: // RX64M_Programming_Cmd
                        Result = this.RX64M_Programming_Cmd();
                        if ((Result == 1))
                            {
                                StatusByte = 9;
                                this.RX64M_change_sts(ref StatusByte);
                            }
                        else
                            {
                                if ((Result == 128))
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    case 9: // RX64M_OFS_Setting_Cmd
                        Result = this.RX64M_OFS_Setting_Cmd();
                        if ((Result == 1))
                            {
                                StatusByte = 10;
                                this.RX64M_change_sts(ref StatusByte);
                            }
                        else
                            {
                                if ((Result == 128))
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    case 10: // RX64M_Endian_Setting_Cmd
                        StatusByte = 0;
                        // The endian setting command also receives 0 through StatusByte.
                        Result = this.RX64M_Endian_Setting_Cmd(ref StatusByte);
                        if ((Result == 1))
                            {
                                // 101 is handed to sTransitionFSM at both possible ends of the
                                // sequence: after the second erase in erase-only mode, or here
                                // after the full run.
                                StatusByte = 101;
                                this.sTransitionFSM(ref StatusByte);
                            }
                        else
                            {
                                if ((Result == 128))
                                    {
                                        StatusByte = 0;
                                        this.sTransitionFSM(ref StatusByte);
                                    }
                            }
                        break;
                    default:
                        // Reached only when RX64M_Fsm_Status is outside 0..10; the state is
                        // reported as an error and 0 is handed on, as for any failed command.
                        this.vfFSMErrorHandle = "FSM Status Unknow";
                        StatusByte = 0;
                        this.sTransitionFSM(ref StatusByte);
                        break;
                }

                // vfActualState is read after the step, so any change sTransitionFSM made to it
                // during this call reaches the caller at once.
                RX64M_FSM = this.vfActualState;
                return RX64M_FSM;
            }
            catch (Exception exVb6CatchVariable)
            {
                vfStrErrorString = "Class name: FSMBoot" + "\r\n" + "\r\n" +
                                   "Error source: " + exVb6CatchVariable.Source + "\r\n" + "\r\n" +
                                   "Error StackTrace: " + exVb6CatchVariable.StackTrace + "\r\n" + "\r\n" +
                                   "Error Message: " + exVb6CatchVariable.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
                // An exception leaves RX64M_Fsm_Status and RX64M_Sts untouched and still returns
                // the current state, so the next poll runs the same step again.
                RX64M_FSM = this.vfActualState;
                return RX64M_FSM;
            }
        }
        /// <summary>
        /// Device type query in up to seven steps, one per call. It sends the command, pauses,
        /// reads a first reply and writes it back if it carries the command code. It then pauses
        /// again, reads a second reply of at least 30 bytes and judges it. Returns 0 while working,
        /// 1 on success, and 128 on failure with the reason in vfFSMErrorHandle.
        /// </summary>
        private ushort RX64M_Device_Type_Acquisition_Cmd()
        {
            // Starts at 0, so every break out of the switch reports "still working" to RX64M_FSM.
            ushort  RX64M_Device_Type_Acquisition_Cmd = default(ushort);

            try
            {
                byte  StatusByte;
                int   Length;
                int   WaitTime;
                uint  index, indexB;

                switch (RX64M_Sts)
                {
                    case 0: // > Send Command
                        this.RX64M_TX_Buf = new byte[6];
                        this.RX64M_TX_Buf[0] = 0x01;                    // -SOH
                        // Bytes 1 and 2 form a count, high byte first, of the command byte plus
                        // its data: 1 here, 2 for endian notification and 9 for frequency setting.
                        this.RX64M_TX_Buf[1] = 0x00;                    // Size byte
                        this.RX64M_TX_Buf[2] = 0x01;                    // Size bytes
                        this.RX64M_TX_Buf[3] = 0x38;                    // Device Type Acquisition Command
                        // The checksum is the two's complement of the bytes from the size field
                        // through the command: 0x00 + 0x01 + 0x38 = 0x39, and 0x100 - 0x39 = 0xC7,
                        // so these bytes plus the checksum sum to 0 modulo 256.
                        this.RX64M_TX_Buf[4] = 0xC7;                    // Check-sum
                        this.RX64M_TX_Buf[5] = 0x03;                    // -ETX

                        this.vfCOMHandle.sSerialWrite(ref this.RX64M_TX_Buf);
                        // The value passed to RX64M_comand_change_status matches the next case
                        // label, so the following call enters case 1.
                        StatusByte = 1;
                        this.RX64M_comand_change_status(ref StatusByte);
                        break;
                    case 1:
                        // WaitTimer is given 100 for the pause steps and 2000 in the read steps,
                        // where a true result is reported as a timeout.
                        WaitTime = 100;
                        if (this.WaitTimer(ref WaitTime))
                            {
                                StatusByte = 2;
                                this.RX64M_comand_change_status(ref StatusByte);
                            }
                        break;
                    case 2: // > Check for Answer | 0x00 Arrived

                        // The result is treated as either a negative error flag or a count of
                        // bytes waiting in afByteSerialBuffer.
                        Length = this.vfCOMHandle.fSerialRead();

                        if (Length < 0) // Serial error
                            {
                                this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Serial - General error";
                                RX64M_Device_Type_Acquisition_Cmd = 128;

                                return RX64M_Device_Type_Acquisition_Cmd;
                            }

                        // Six bytes is the smallest framed packet (SOH, two size bytes, command,
                        // checksum, ETX). Shorter reads leave the step at 2, so the next poll
                        // reads again.
                        if (Length >= 6)
                            {
                                // Length - 1 + 1 is simply Length; the loop copies indexes 0
                                // through Length - 1 inclusive.
                                this.RX64M_RX_Buf = new byte[Length - 1 + 1];
                                this.RX64M_TX_Buf = new byte[Length - 1 + 1];

                                indexB = (uint)0;
                                index = (uint)(Length - 1);
                                for (uint IndexA = indexB; IndexA <= index; IndexA++)
                                    this.RX64M_RX_Buf[(int)IndexA] = this.vfCOMHandle.afByteSerialBuffer[(int)IndexA];

                                // Both fields now refer to the same array, so the received reply
                                // is exactly what case 3 writes back.
                                this.RX64M_TX_Buf = this.RX64M_RX_Buf;

                                StatusByte = 3;
                                this.RX64M_comand_change_status(ref StatusByte);
                            }

                        // This check runs on every pass through case 2, and the command fails with
                        // 128 whenever WaitTimer returns true here.
                        WaitTime = 2000;
                        if (this.WaitTimer(ref WaitTime))
                            {
                                this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Serial - Timeout error";
                                RX64M_Device_Type_Acquisition_Cmd = 128;

                                return RX64M_Device_Type_Acquisition_Cmd;
                            }
                        break;
                    case 3:
                        // Byte 3 is the reply's command code. The same code means the command was
                        // accepted. The code with 0x80 set (0x38 | 0x80 = 0xB8) marks an error
                        // reply, whose byte 4 holds the error code.
                        if (this.RX64M_RX_Buf[3] == 0x38)
                            {
                                // The received packet is sent back unchanged, and the code then
                                // waits for a second, longer reply.
                                this.vfCOMHandle.sSerialWrite(ref this.RX64M_TX_Buf);

                                StatusByte = 4;
                                this.RX64M_comand_change_status(ref StatusByte);

                                // Returns the default 0, so RX64M_FSM keeps this command for the
                                // next poll.
                                return RX64M_Device_Type_Acquisition_Cmd;
                            }
                        else if (this.RX64M_RX_Buf[3] == 0xB8)
                            {
                                // Subtracting 0xC1 yields an int, so codes below 0xC1 become
                                // negative and fall to default, while 0xC1, 0xC2 and 0xC3 map to
                                // 0, 1 and 2.
                                switch(this.RX64M_RX_Buf[4] - 0xC1)
                                {
                                    case 0: // 0xC1
                                        this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Packet Error";
                                        break;
                                    case 1: // 0xC2
                                        this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Checksum Error";
                                        break;
                                    case 2: // 0xC3
                                        this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Flow Error";
                                        break;
                                    default:
                                        this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Serial Data Error";
                                        break;
                                }

                                RX64M_Device_Type_Acquisition_Cmd = 128;
                                return RX64M_Device_Type_Acquisition_Cmd;
                            }
                        else
                            {
                                this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Serial Data Error";
                                RX64M_Device_Type_Acquisition_Cmd = 128;

                                return RX64M_Device_Type_Acquisition_Cmd;
                            }
                    case 4:
                        // A fixed pause after the echo, before the second reply is read.
                        WaitTime = 100;
                        if (this.WaitTimer(ref WaitTime))
                            {
                                StatusByte = 5;
                                this.RX64M_comand_change_status(ref StatusByte);
                            }
                        break;
                    case 5: // > Check for Answer | 0x00 Arrived

                        Length = this.vfCOMHandle.fSerialRead();

                        if (Length < 0) // Serial error
                            {
                                this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Serial - General error";
                                RX64M_Device_Type_Acquisition_Cmd = 128;

                                return RX64M_Device_Type_Acquisition_Cmd;
                            }

                        // The second reply is accepted only at 30 bytes or more; shorter reads
                        // keep the step at 5 until the 2000 check below fires.
                        if (Length >= 30)
                            {
                                this.RX64M_RX_Buf = new byte[Length - 1 + 1];

                                indexB = (uint)0;
                                index = (uint)(Length - 1);
                                for (uint IndexA = indexB; IndexA <= index; IndexA++)
                                    this.RX64M_RX_Buf[(int)IndexA] = this.vfCOMHandle.afByteSerialBuffer[(int)IndexA];

                                StatusByte = 6;
                                this.RX64M_comand_change_status(ref StatusByte);
                            }

                        WaitTime = 2000;
                        if (this.WaitTimer(ref WaitTime))
                            {
                                this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Serial - Timeout error";
                                RX64M_Device_Type_Acquisition_Cmd = 128;

                                return RX64M_Device_Type_Acquisition_Cmd;
                            }
                        break;
                    case 6:
                        // Step 0 is handed on before the reply is judged, so success and every
                        // failure alike leave the command ready to start again from its send step.
                        StatusByte = 0;
                        this.RX64M_comand_change_status(ref StatusByte);

                        // Only the command code is tested; the rest of the reply stays in
                        // RX64M_RX_Buf and is not read here.
                        if (this.RX64M_RX_Buf[3] == 0x38)
                            {
                                this.vfFSMProgressHandle.ProgressStr = "Device Type Acquisition --> OK";
                                this.vfFSMProgressHandle.Verbose = true;

                                RX64M_Device_Type_Acquisition_Cmd = 1;

                                return RX64M_Device_Type_Acquisition_Cmd;
                            }
                        else if (this.RX64M_RX_Buf[3] == 0xB8)
                            {
                                switch (this.RX64M_RX_Buf[4] - 0xC1)
                                {
                                    case 0: // 0xC1
                                        this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Packet Error";
                                        break;
                                    case 1: // 0xC2
                                        this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Checksum Error";
                                        break;
                                    case 2: // 0xC3
                                        this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Flow Error";
                                        break;
                                    default:
                                        this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Serial Data Error";
                                        break;
                                }

                                RX64M_Device_Type_Acquisition_Cmd = 128;
                                return RX64M_Device_Type_Acquisition_Cmd;
                            }
                        else
                            {
                                this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Serial Data Error";
                                RX64M_Device_Type_Acquisition_Cmd = 128;

                                return RX64M_Device_Type_Acquisition_Cmd;
                            }
                    // A step value outside 0..6 counts as a software error, and the step is reset
                    // to 0.
                    default:
                        StatusByte = 0;
                        this.RX64M_comand_change_status(ref StatusByte);

                        this.vfFSMErrorHandle = "RX64M Device Type Acquisition Command" + "\r\n" + "Programming send command - Software error";
                        RX64M_Device_Type_Acquisition_Cmd = 128;

                        return RX64M_Device_Type_Acquisition_Cmd;
                }
            }
            catch (Exception exVb6CatchVariable)
            {
                vfStrErrorString = "Class name: FSMBoot" + "\r\n" + "\r\n" +
                                   "Error source: " + exVb6CatchVariable.Source + "\r\n" + "\r\n" +
                                   "Error StackTrace: " + exVb6CatchVariable.StackTrace + "\r\n" + "\r\n" +
                                   "Error Message: " + exVb6CatchVariable.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
                // Any exception ends the command with 128 after the message box, which RX64M_FSM
                // treats like any other failure.
                RX64M_Device_Type_Acquisition_Cmd = 128;
            }

            return RX64M_Device_Type_Acquisition_Cmd;
        }
        /// <summary>
        /// Sends the endian notification with endianess as its one data byte, then reads a single
        /// reply, in four steps of one call each. Unlike the device type and frequency commands,
        /// there is no echo round. Returns 0, 1 or 128 as the other command methods do, and
        /// endianess is only read, never changed.
        /// </summary>
        private ushort RX64M_Endian_Notification_Cmd(ref byte endianess)
        {
            ushort  RX64M_Endian_Notification_Cmd = default(ushort);
            int     Length = 0;

            try
            {
                int   temp;
                byte  StatusByte;
                int   WaitTime;

                switch (RX64M_Sts)
                {
                    case 0: // > Send Command
                        RX64M_TX_Buf = new byte[7];
                        RX64M_TX_Buf[0] = 0x01;             // SOH
                        RX64M_TX_Buf[1] = 0x00;             // Size byte
                        RX64M_TX_Buf[2] = 0x02;             // Size bytes
                        RX64M_TX_Buf[3] = 0x36;             // Endian Notification Command
                        RX64M_TX_Buf[4] = endianess;        // Endianess

                        // Sums the fixed bytes 0x00 + 0x02 + 0x36 = 0x38 plus the data byte, then
                        // negates and masks to 8 bits. Endianess 0 gives 0x100 - 0x38 = 0xC8, and
                        // endianess 1 gives 0xC7. The byte cast wraps sums above 0xFF, which the
                        // mask would do anyway.
                        temp = (0 - (byte)(0x38 + endianess));
                        RX64M_TX_Buf[5] = (byte)(temp & 0xFF); // Check-sum
                        RX64M_TX_Buf[6] = 0x03;             // ETX

                        this.vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);

                        StatusByte = 1;
                        this.RX64M_comand_change_status(ref StatusByte);
                        break;
                    case 1:
                        WaitTime = 100;
                        if (this.WaitTimer(ref WaitTime))
                            {
                                StatusByte = 2;
                                this.RX64M_comand_change_status(ref StatusByte);
                            }
                        break;
                    case 2: // > Check for Answer | 0x00 Arrived

                        Length = this.vfCOMHandle.fSerialRead();

                        if (Length < 0) // Serial error
                            {
                                this.vfFSMErrorHandle = "RX64M Endian Notification Comand" + "\r\n" + "Serial - General error";
                                RX64M_Endian_Notification_Cmd = 128;

                                return RX64M_Endian_Notification_Cmd;
                            }

                        // Six bytes is the smallest framed reply; shorter reads keep the step at 2
                        // until the 2000 check below fires.
                        if (Length >= 6)
                            {
                                this.RX64M_RX_Buf = new byte[Length - 1 + 1];

                                uint indexB = (uint)0;
                                uint index = (uint)(Length - 1);
                                for (uint IndexA = indexB; IndexA <= index; IndexA++)
                                    this.RX64M_RX_Buf[(int)IndexA] = this.vfCOMHandle.afByteSerialBuffer[(int)IndexA];

                                StatusByte = 3;
                                this.RX64M_comand_change_status(ref StatusByte);
                            }

                        WaitTime = 2000;
                        if (this.WaitTimer(ref WaitTime))
                            {
                                this.vfFSMErrorHandle = "RX64M Endian Notification Command" + "\r\n" + "Serial - Timeout error";
                                RX64M_Endian_Notification_Cmd = 128;

                                return RX64M_Endian_Notification_Cmd;
                            }
                        break;
                    case 3:
                        // Resetting the step first means the next attempt at this command begins
                        // at case 0, whatever the reply was.
                        StatusByte = 0;
                        this.RX64M_comand_change_status(ref StatusByte);

                        if (this.RX64M_RX_Buf[3] == 0x36)
                            {
                                this.vfFSMProgressHandle.ProgressStr = "Endian Notification     --> OK";
                                this.vfFSMProgressHandle.Verbose = true;

                                RX64M_Endian_Notification_Cmd = 1;
                                return RX64M_Endian_Notification_Cmd;
                            }
                        else if (this.RX64M_RX_Buf[3] == 0xB6)
                            {
                                // Unlike the other commands, this switch tests the error byte
                                // directly, and adds 0xD7 as an endian error.
                                switch (this.RX64M_RX_Buf[4])
                                {
                                    case 0xC1:
                                        this.vfFSMErrorHandle = "RX64M Endian Notification Command" + "\r\n" + "Packet Error";
                                        break;
                                    case 0xC2:
                                        this.vfFSMErrorHandle = "RX64M Endian Notification Command" + "\r\n" + "Checksum Error";
                                        break;
                                    case 0xC3:
                                        this.vfFSMErrorHandle = "RX64M Endian Notification Command" + "\r\n" + "Flow Error";
                                        break;
                                    case 0xD7:
                                        this.vfFSMErrorHandle = "RX64M Endian Notification Command" + "\r\n" + "Endian Error";
                                        break;
                                    default:
                                        this.vfFSMErrorHandle = "RX64M Endian Notification Command" + "\r\n" + "Serial data error";
                                        break;
                                }
                            }
                        else
                            {
                                this.vfFSMErrorHandle = "RX64M Endian Notification Command" + "\r\n" + "Serial data error";
                            }
                        // Both error branches end here with 128; only the 0x36 branch above
                        // returns 1.
                        RX64M_Endian_Notification_Cmd = 128;
                        return RX64M_Endian_Notification_Cmd;
                    default:
                        StatusByte = 0;
                        this.RX64M_comand_change_status(ref StatusByte);

                        this.vfFSMErrorHandle = "RX64M Endian Notification Command" + "\r\n" + "Programming send command - Software error";
                        RX64M_Endian_Notification_Cmd = 128;
                        return RX64M_Endian_Notification_Cmd;
                }
            }
            catch (Exception exVb6CatchVariable)
            {
                vfStrErrorString = "Class name: FSMBoot" + "\r\n" + "\r\n" +
                                   "Error source: " + exVb6CatchVariable.Source + "\r\n" + "\r\n" +
                                   "Error StackTrace: " + exVb6CatchVariable.StackTrace + "\r\n" + "\r\n" +
                                   "Error Message: " + exVb6CatchVariable.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
                RX64M_Endian_Notification_Cmd = 128;
            }

            return RX64M_Endian_Notification_Cmd;
        }
        /// <summary>
        /// Frequency setting follows the same seven-step pattern as the device type query. It
        /// sends, pauses, reads a first reply and writes it back when it carries 0x32, pauses
        /// again, reads a second reply of at least 14 bytes and judges it. Returns 0, 1 or 128 in
        /// the same way.
        /// </summary>
        private ushort RX64M_Frequency_Setting_Cmd()
        {
            // temp starts at 0 on every call and is used only to build the checksum in case 0.
            int     temp = default(int);
            ushort  RX64M_Frequency_Setting_Cmd = default(ushort);

            try
            {
                byte  StatusByte;
                int   Length;
                int   WaitTime;
                uint  indexB, index;

                switch (RX64M_Sts)
                {
                    case 0: // > Send Command
                        RX64M_TX_Buf = new byte[14];
                        RX64M_TX_Buf[0] = 0x01;         // SOH
                        RX64M_TX_Buf[1] = 0x00;         // Size byte
                        RX64M_TX_Buf[2] = 0x09;         // Size bytes
                        RX64M_TX_Buf[3] = 0x32;         // Frequency Setting Command
                        RX64M_TX_Buf[4] = 0x00;         // Clk_source
                        RX64M_TX_Buf[5] = 0xF4;         // Input Frequency
                        RX64M_TX_Buf[6] = 0x24;
                        RX64M_TX_Buf[7] = 0x00;
                        RX64M_TX_Buf[8] = 0x07;         // System Clock ICLK Frequency
                        RX64M_TX_Buf[9] = 0x27;
                        RX64M_TX_Buf[10] = 0x0E;
                        RX64M_TX_Buf[11] = 0x00;

                        // Sums bytes 1 through 11: the two size bytes, the command and all eight
                        // data bytes counted by the size field's value of 9.
                        for (int i = 0; i <= 10; i++)
                            temp = temp + RX64M_TX_Buf[1 + i];

                        // Negating and masking gives the two's complement of the sum's low byte: a
                        // sum of 0x18F has low byte 0x8F, and -0x18F & 0xFF = 0x71, so 0x8F + 0x71
                        // = 0x100.
                        RX64M_TX_Buf[12] = (byte)((-temp) & 0xFF);    // Check-sum
                        RX64M_TX_Buf[13] = 0x03;        // ETX

                        vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);

                        StatusByte = 1;
                        RX64M_comand_change_status(ref StatusByte);
                        break;
                    case 1:
                        WaitTime = 100;
                        if (WaitTimer(ref WaitTime))
                            {
                                StatusByte = 2;
                                RX64M_comand_change_status(ref StatusByte);
                            }
                        break;
                    case 2: // > Check for Answer | 0x00 Arrived
                        Length = vfCOMHandle.fSerialRead();
                        if (Length < 0) // Serial error
                            {
                                vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Serial - General error";
                                RX64M_Frequency_Setting_Cmd = 128;
                                return RX64M_Frequency_Setting_Cmd;
                            }

                        // As in the device type query, a reply of at least six bytes is copied
                        // and, through the shared reference set below, becomes the packet written
                        // back in case 3.
                        if (Length >= 6)
                            {
                                RX64M_RX_Buf = new byte[Length - 1 + 1];
                                RX64M_TX_Buf = new byte[Length - 1 + 1];

                                indexB = (uint)0;
                                index = (uint)(Length - 1);
                                for (uint IndexA = indexB; IndexA <= index; IndexA++)
                                    RX64M_RX_Buf[(int)IndexA] = vfCOMHandle.afByteSerialBuffer[(int)IndexA];

                                RX64M_TX_Buf = RX64M_RX_Buf;

                                StatusByte = 3;
                                RX64M_comand_change_status(ref StatusByte);
                            }

                        WaitTime = 2000;
                        if (WaitTimer(ref WaitTime))
                            {
                                vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Serial - Timeout error";
                                RX64M_Frequency_Setting_Cmd = 128;
                                return RX64M_Frequency_Setting_Cmd;
                            }
                        break;
                    case 3:
                        // 0x32 is accepted; 0xB2 (0x32 | 0x80) marks an error reply.
                        if (RX64M_RX_Buf[3] == 0x32)
                            {
                                vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);

                                StatusByte = 4;
                                RX64M_comand_change_status(ref StatusByte);
                                // Returns 0, so the reply to the echoed packet is awaited on later
                                // polls.
                                return RX64M_Frequency_Setting_Cmd;
                            }
                        else if (RX64M_RX_Buf[3] == 0xB2)
                            {
                                switch (RX64M_RX_Buf[4] - 0xC1)
                                {
                                    case 0: // 0xC1
                                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Packet Error";
                                        break;
                                    case 1: // 0xC2
                                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Checksum Error";
                                        break;
                                    case 2: // 0xC3
                                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Flow Error";
                                        break;
                                    default:
                                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Serial Data Error";
                                        break;
                                }
                                RX64M_Frequency_Setting_Cmd = 128;
                                return RX64M_Frequency_Setting_Cmd;
                            }
                        else
                            {
                                vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Serial Data Error";
                                RX64M_Frequency_Setting_Cmd = 128;
                                return RX64M_Frequency_Setting_Cmd;
                            }
                    case 4:
                        WaitTime = 100;
                        if (WaitTimer(ref WaitTime))
                            {
                                StatusByte = 5;
                                RX64M_comand_change_status(ref StatusByte);
                            }
                        break;
                    case 5: // > Check for Answer | 0x00 Arrived
                        Length = vfCOMHandle.fSerialRead();
                        if (Length < 0) // Serial error
                            {
                                vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Serial - General error";
                                RX64M_Frequency_Setting_Cmd = 128;
                                return RX64M_Frequency_Setting_Cmd;
                            }

                        // The second reply needs at least 14 bytes, the length of the packet that
                        // was sent.
                        if (Length >= 14)
                            {
                                RX64M_RX_Buf = new byte[Length - 1 + 1];

                                indexB = (uint)0;
                                index = (uint)(Length - 1);
                                for (uint IndexA = indexB; IndexA <= index; IndexA++)
                                    RX64M_RX_Buf[(int)IndexA] = vfCOMHandle.afByteSerialBuffer[(int)IndexA];

                                StatusByte = 6;
                                RX64M_comand_change_status(ref StatusByte);
                            }

                        WaitTime = 2000;
                        if (WaitTimer(ref WaitTime))
                            {
                                vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Serial - Timeout error";
                                RX64M_Frequency_Setting_Cmd = 128;
                                return RX64M_Frequency_Setting_Cmd;
                            }
                        break;
                    case 6:
                        StatusByte = 0;
                        RX64M_comand_change_status(ref StatusByte);

                        if (RX64M_RX_Buf[3] == 0x32)
                            {
                                vfFSMProgressHandle.ProgressStr = "Frequency Setting       --> OK";
                                vfFSMProgressHandle.Verbose = true;

                                RX64M_Frequency_Setting_Cmd = 1;
                                return RX64M_Frequency_Setting_Cmd;
                            }
                        else if (RX64M_RX_Buf[3] == 0xB2)
                            {
                                // Besides the three common errors, this check knows the two
                                // frequency-specific codes; the first check in case 3 reports
                                // those same codes as Serial Data Error.
                                switch (RX64M_RX_Buf[4] - 0xC1)
                                {
                                    case 0: // 0xC1
                                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Packet Error";
                                        break;
                                    case 1: // 0xC2
                                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Checksum Error";
                                        break;
                                    case 2: // 0xC3
                                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Flow Error";
                                        break;
                                    case 0x10: // 0xD1
                                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Input Frequency Error";
                                        break;
                                    case 0x11: // 0xD2
                                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "System Clock ICLK Frequency Error";
                                        break;
                                    default:
                                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Serial Data Error";
                                        break;
                                }
                                RX64M_Frequency_Setting_Cmd = 128;
                                return RX64M_Frequency_Setting_Cmd;
                            }
                        else
                            {
                                vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Serial Data Error";
                                RX64M_Frequency_Setting_Cmd = 128;
                                return RX64M_Frequency_Setting_Cmd;
                            }
                    // Unknown step values are treated as a software error, and the step is reset.
                    default:
                        StatusByte = 0;
                        RX64M_comand_change_status(ref StatusByte);

                        vfFSMErrorHandle = "RX64M Frequency Setting Command" + "\r\n" + "Programming send command - Software error";
                        RX64M_Frequency_Setting_Cmd = 128;
                        return RX64M_Frequency_Setting_Cmd;
                }
            }
            catch (Exception exVb6CatchVariable)
            {
                vfStrErrorString = "Class name: FSMBoot" + "\r\n" + "\r\n" +
                                   "Error source: " + exVb6CatchVariable.Source + "\r\n" + "\r\n" +
                                   "Error StackTrace: " + exVb6CatchVariable.StackTrace + "\r\n" + "\r\n" +
                                   "Error Message: " + exVb6CatchVariable.Message;

                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly);
                // 128 after an exception makes RX64M_FSM hand 0 to sTransitionFSM, as with any
                // other failure.
                RX64M_Frequency_Setting_Cmd = 128;
            }

            return RX64M_Frequency_Setting_Cmd;
        }
    }
}
