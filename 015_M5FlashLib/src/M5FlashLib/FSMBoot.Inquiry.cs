/*
 * Polls the serial port for the boot-mode replies a device sends to each inquiry and selection
 * command, builds each reply frame, and decodes its fields into shared response fields.
 * fReceiveData is the common receiver. Every state method except the bit-rate wait passes it a
 * command code, the expected reply code, whether a bare one-byte acknowledge is enough, and a
 * delay of 250. Each state then maps the result onto the same three-way code: 1 for a finished
 * reply, 0 for still waiting, and 128 for failure, with the error already reported. The frame
 * position lives in vfRxBuffer.index, so a reply split across several reads is assembled over
 * repeated calls. On success, the states that report progress set a text and a ProgressBar value
 * that rises from 1100 to 2000.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using Microsoft.VisualBasic;

/* File Name  : <project directory>\FSMBoot.cs
 * 
 * General    : Host-to-device responses for FSCI boot mode functions.
 */ 
namespace M5FlashLib
{
    public partial class FSMBoot
    {
        /// <summary>
        /// Consumes the bytes of one serial read, driven by the frame position in vfRxBuffer.index.
        /// Position 0 waits for the reply code. Position 1 waits for the size byte, or for the
        /// error code after an error reply. Higher positions collect Size data bytes and then the
        /// checksum byte. Returns 1 when an acknowledge or a checksum-verified frame is complete,
        /// and 0 when the read runs out before the frame is finished. Returns 128 on timeout, port
        /// failure, an unexpected code, a device error reply or a bad checksum.
        /// </summary>
        private Byte fReceiveData(ref Byte aCmd, ref Byte aResp, ref Boolean aType, ref Int32 aDelay)
        {
            Int32 vfCount;

            try
            {
                // A true result from WaitTimer is treated as the reply window aDelay having run
                // out, so the port is read only while it returns false.
                if (!WaitTimer(ref aDelay))
                {
                    // fSerialRead leaves its bytes in afByteSerialBuffer and returns their count;
                    // a negative count means the read itself failed.
                    vfCount = (Int32)vfCOMHandle.fSerialRead();
                    if (vfCount < 0)
                    {
                        vfFSMErrorHandle = "Serial - General error";
                        return(128);
                    }

                    if (vfCount > 0)
                    {
                        // Bytes are handled one at a time, so a frame can begin, continue or end
                        // anywhere inside this read. The stored index lets the next call resume
                        // exactly where this one stopped.
                        for (UInt32 vfByteReceived = 0; vfByteReceived < (UInt32)(vfCount) ; vfByteReceived++)
                        {
                            // First byte of a frame. It is stored and added to the running sum
                            // before being classified, so the final checksum comparison covers the
                            // reply code too.
                            if (vfRxBuffer.index == 0)
                            {
                                vfRxBuffer.buffer[vfRxBuffer.index] = vfCOMHandle.afByteSerialBuffer[vfByteReceived];
                                // RespCmd is kept in vfErrorResp so that the position 1 branch can
                                // tell an error reply from a normal one.
                                vfErrorResp.RespCmd  = vfRxBuffer.buffer[vfRxBuffer.index];
                                fSumCalc(ref vfRxBuffer.buffer[vfRxBuffer.index]);
                                vfRxBuffer.index = 1;
                                if ((vfErrorResp.RespCmd == aResp))	
                                {
                                    // With aType false the matching code is only the header, so
                                    // the loop continues and reads a size byte next. With aType
                                    // true a single matching byte, such as the 0x06 acknowledge,
                                    // is the whole reply.
                                    if (!aType)
                                      continue;
                                    else
                                    {
                                        return(1);
                                    }
                                }                    
                                else if ((vfErrorResp.RespCmd == 128) || (vfErrorResp.RespCmd == (128 | aCmd)))
                                {
                                    // Either 0x80, or the sent command with its top bit set, marks
                                    // an error reply whose next byte is an error code. For command
                                    // 0x20 that second form is 0xA0.
                                    continue;
                                }
                                else
                                {
                                    // A reply code of 22 to command 0x40 gets its own message;
                                    // every other unexpected code is reported with the generic
                                    // response error.
                                    if ((aCmd == 0x40) && (vfErrorResp.RespCmd == 22))
                                    {
                                        vfFSMErrorHandle = "ID code protection is enabled - Error";
                                    }
                                    else
                                    {
                                        vfFSMErrorHandle = "Serial - Response command error";
                                    }
                                    return(128);
                                }
                            }
                            else if (vfRxBuffer.index == 1)
                            {
                                // Error reply path. The byte after the header is stored in
                                // ErrorType and passed to InqErrorMsg, and the frame ends as a
                                // failure with no checksum test.
                                if ((vfErrorResp.RespCmd == 128) || (vfErrorResp.RespCmd == (128 | aCmd)))						
                                {
                                    vfErrorResp.ErrorType = vfCOMHandle.afByteSerialBuffer[vfByteReceived];
                                    InqErrorMsg(ref vfErrorResp.ErrorType);
                                    return(128);
                                } 
                                else
                                {
                                    // Normal path. The second byte gives the number of data bytes
                                    // that follow, and it is summed like every stored byte.
                                    vfRxBuffer.buffer[vfRxBuffer.index] = vfCOMHandle.afByteSerialBuffer[vfByteReceived];
                                    vfErrorResp.Size = vfRxBuffer.buffer[vfRxBuffer.index];
                                    fSumCalc(ref vfRxBuffer.buffer[vfRxBuffer.index]);
                                    vfRxBuffer.index = 2;
                                }
                            }
                            else if (vfRxBuffer.index < (Int32)(vfErrorResp.Size + 2))
                            {
                                // Data bytes fill buffer positions 2 through Size+1. Example: with
                                // Size 5 they occupy positions 2 to 6, and at index 7 the next
                                // byte goes to the checksum branch. A Size of 0 sends the byte
                                // right after the size straight to the checksum test.
                                vfRxBuffer.buffer[vfRxBuffer.index] = vfCOMHandle.afByteSerialBuffer[vfByteReceived];
                                fSumCalc(ref vfRxBuffer.buffer[vfRxBuffer.index]);
                                vfRxBuffer.index++;
                            }
                            else
                            {
                                // The checksum byte is neither stored nor summed. It is compared
                                // with the fCheckSumCalc result over the reply code, size and data
                                // bytes already passed to fSumCalc.
                                vfErrorResp.CheckSum = vfCOMHandle.afByteSerialBuffer[vfByteReceived];
                                if (vfErrorResp.CheckSum == fCheckSumCalc())
                                {
                                    return(1);
                                }
                                else
                                {
                                    vfFSMErrorHandle = "Serial - Checksum error";
                                    return(128);
                                }
                            }
                        }
                    }
                    // Every received byte was consumed without completing a frame, or nothing has
                    // arrived yet, so the caller is expected to poll again.
                    return(0);
                        
                }
                else
                {
                    vfFSMErrorHandle = "Serial - Timeout error";
                    return(128);
                }
            }
            catch (Exception exc)
            {
                // Any exception is shown in a modal message box with its source, stack trace and
                // message. It is then reported as 128, so callers treat it like any protocol
                // failure.
                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }
        }

        /// <summary>
        /// Reads the 0x30 reply to the 0x20 supported-device inquiry and requires exactly two
        /// device entries. It copies each entry's four-character device code and product code, then
        /// identifies the processor from the LE product code. Returns 1 only after the processor is
        /// found and, in the complete boot mode, matches the file's processor.
        /// </summary>
        private byte fInq_SuppDevState()
        {
            try
            {
                // Functions of FSCI response
                // BYTE 0: Byte commanded
                // BYTE 1: Size device commanded in bytes
                // BYTE 2: Number of devices supported
                // BYTE 3: Size of LE ASCII
                // BYTE 4 ..4 bytes: LE Device Code
                // BYTE 5 ..n bytes: LE Product Code
                // BYTE n+1: Size of BE ASCII
                // BYTE n+2 ..4 bytes: BE Device Code
                // BYTE n+3 ..n bytes: BE Product Code

                Byte vfCmd = 0x20;
                Byte vfResp = 0x30;
                Boolean vfType = false;
                Int32 vfDelay = 250;
                Byte vfCommState;
                Int32 vfIndex;
                Int32 vfEstSize;

                vfCommState = fReceiveData(ref vfCmd, ref vfResp, ref vfType, ref vfDelay);

                if (vfCommState == 1)
                {
                    // Position 2 skips the reply code and the size byte that fReceiveData already
                    // consumed.
                    vfIndex = 2;
                    // Two device codes are supported.
                    vfSuppDevResp.DeviceCount = vfRxBuffer.buffer[vfIndex++];
                    // The parsing below reads exactly one LE entry followed by one BE entry, so
                    // any other count is refused.
                    if (vfSuppDevResp.DeviceCount != (Byte)2)
                    {
                        vfFSMErrorHandle = "Supported device - Device count error";
                        return(128);
                    }

                    // Each entry's character count covers its four device-code characters plus its
                    // product code.
                    vfSuppDevResp.CharCountLE = vfRxBuffer.buffer[vfIndex++];

                    vfSuppDevResp.DeviceCodeLE = new Char[4];
                    vfSuppDevResp.DeviceCodeLE[0] = Strings.Chr(vfRxBuffer.buffer[vfIndex]);
                    vfSuppDevResp.DeviceCodeLE[1] = Strings.Chr(vfRxBuffer.buffer[vfIndex + 1]);
                    vfSuppDevResp.DeviceCodeLE[2] = Strings.Chr(vfRxBuffer.buffer[vfIndex + 2]);
                    vfSuppDevResp.DeviceCodeLE[3] = Strings.Chr(vfRxBuffer.buffer[vfIndex + 3]);
                    vfIndex += 4;

                    // The product code length is CharCountLE - 4, held here as one less so the
                    // array gets vfEstSize + 1 slots. With a count of 12, vfEstSize is 7 and 8
                    // product characters are copied. A count below 5 would leave no product
                    // character, so it fails.
                    vfEstSize = vfSuppDevResp.CharCountLE - 5;
                    if (vfEstSize < 0)
                    {
                        vfFSMErrorHandle = "Supported device - Product code LE length error";
                        return(128);
                    }

                    vfSuppDevResp.ProductCodeLE = new Char[vfEstSize + 1];
                    for (Int32 i = 0; i <= vfEstSize; i++)
                    {
                        vfSuppDevResp.ProductCodeLE[i] = Strings.Chr(vfRxBuffer.buffer[vfIndex + i]);
                    }

                    // Moves past the product code. With a count of 12 this adds 8 and lands on the
                    // BE entry's count byte.
                    vfIndex = vfIndex + vfEstSize + 1;

                    vfSuppDevResp.CharCountBE = vfRxBuffer.buffer[vfIndex++];

                    vfSuppDevResp.DeviceCodeBE = new Char[4];
                    vfSuppDevResp.DeviceCodeBE[0] = Strings.Chr(vfRxBuffer.buffer[vfIndex]);
                    vfSuppDevResp.DeviceCodeBE[1] = Strings.Chr(vfRxBuffer.buffer[vfIndex + 1]);
                    vfSuppDevResp.DeviceCodeBE[2] = Strings.Chr(vfRxBuffer.buffer[vfIndex + 2]);
                    vfSuppDevResp.DeviceCodeBE[3] = Strings.Chr(vfRxBuffer.buffer[vfIndex + 3]);
                    vfIndex += 4;

                    // The BE entry follows the same length rule as the LE entry, and at least one
                    // product character is required.
                    vfEstSize = vfSuppDevResp.CharCountBE - 5;
                    if (vfEstSize < 0)
                    {
                        vfFSMErrorHandle = "Supported device  - Product code BE length error";
                        return(128);
                    }

                    vfSuppDevResp.ProductCodeBE = new Char[vfEstSize + 1];
                    for (Int32 i = 0; i <= vfEstSize; i++)
                    {
                        vfSuppDevResp.ProductCodeBE[i] = Strings.Chr(vfRxBuffer.buffer[vfIndex + i]);
                    }

                    vfProcessorIndex = -1;
                    // The processor name is the first five characters of the LE product code.
                    // Strings.Mid counts from 1 and returns fewer characters if the code is
                    // shorter.
                    vfProcessor = Strings.Mid(new String(vfSuppDevResp.ProductCodeLE),1,5);

                    // Ordinal, case-sensitive search of micro_family_str. The first equal entry
                    // sets vfProcessorIndex, and the -1 set above remains when nothing matches.
                    for (Int32 i = 0; i <= (micro_family_str.Length - 1); i++)
                    {
                        if (String.CompareOrdinal(micro_family_str[i], vfProcessor) == 0)
                        {
                            vfProcessorIndex = i;
                            break;
                        }
                    }

                    if (vfProcessorIndex < 0)
                    {
                        vfFSMErrorHandle = "Supported device  - Processor unknown error";
                        return (128);
                    }

                    // In the cfCOMPLETE boot mode, the processor reported by the device must be
                    // the same table entry as MicroFromFileName from vfMOTHandle. The error text
                    // names both processors.
                    if ((vfBootModeActive == eBootModes.cfCOMPLETE) && (vfProcessorIndex != vfMOTHandle.MicroFromFileName))
                    {
                        vfFSMErrorHandle = "Processor read(HW):     " + micro_family_str[vfProcessorIndex] + "\r\n" +
                                           "Processor file mot(SW): " + micro_family_str[vfMOTHandle.MicroFromFileName] + "\r\n" + 
                                           "Processor incongruity error";
                        return (128);
                    }

                    // This is the only state here whose progress report is marked Verbose.
                    vfFSMProgressHandle.ProgressStr = "Micro family:   " + vfProcessor + "\r\n\r\n -- Programming -- ";
                    vfFSMProgressHandle.ProgressBar = 1100;
                    vfFSMProgressHandle.Verbose = true;

                    return(1);
                }
                else
                {
                    // 0 means the reply is still arriving; 128 passes on the receiver's failure,
                    // which has already been reported.
                    if (vfCommState == 128)
                    {
                        return(128);
                    }
                    else
                    {
                        return(0);
                    }						
                }
            }
            catch (Exception exc)
            {
                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }
        }

        /// <summary>
        /// Waits for the single-byte 0x06 acknowledge to the 0x10 device selection. No data is
        /// parsed, so success only moves the progress to 1200.
        /// </summary>
        private byte fInq_DeviceSelectState()
        {
            Byte vfCmd = 0x10;
            Byte vfResp = 0x06;
            Boolean vfType = true;
            Int32 vfDelay = 250;
            Byte vfCommState;

            try
            {
                vfCommState = fReceiveData(ref vfCmd, ref vfResp, ref vfType, ref vfDelay);

                if (vfCommState == 1)
                {
                    vfFSMProgressHandle.ProgressStr = "Device selection req    --> OK";
                    vfFSMProgressHandle.ProgressBar = 1200;
                    vfFSMProgressHandle.Verbose = false;

                    return(1);
                }
                else
                {
                    if (vfCommState == 128)
                    {
                        return(128);
                    }
                    else
                    {
                        return(0);
                    }
                }
            }
            catch (Exception exc)
            {
                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }			
        }

        /// <summary>
        /// Reads the 0x31 reply to the 0x21 clock mode inquiry and copies the listed clock modes
        /// into vfClockModeResp.Mode.
        /// </summary>
        private byte fInq_ClockModeState()
        {
            byte vfCmd = 0x21;
            byte vfResp = 0x31;
            bool vfType = false;
            Int32 vfDelay = 250;
            byte vfCommState;
            Int32 vfIndex;

            try
            {
                vfCommState = fReceiveData(ref vfCmd, ref vfResp, ref vfType, ref vfDelay);

                if (vfCommState == 1)
                {
                    // Functions of FSCI response
                    // BYTE 0: Byte commanded
                    // BYTE 1: Size data in bytes
                    // BYTE 2: Available clock modes

                    vfIndex = 1;
                    // In this reply the size byte doubles as the number of clock modes, and it is
                    // accepted only from 1 to 9.
                    vfClockModeResp.Size = vfRxBuffer.buffer[vfIndex++];
                    if (vfClockModeResp.Size > 9)
                    {
                        vfFSMErrorHandle = "Clock mode - Too many clock modes error";
                        return(128);
                    }
                    else
                    {
                        if (vfClockModeResp.Size == 0)
                        {
                            vfFSMErrorHandle = "Clock mode - Zero clock mode error";
                            return(128);
                        }

                        // The array has one slot more than the modes copied. With Size 2,
                        // buffer[2] and buffer[3] go to Mode[0] and Mode[1], and Mode[2] stays 0.
                        vfClockModeResp.Mode = new byte[vfClockModeResp.Size + 1];

                        for (Int32 i = 0; i <= (vfClockModeResp.Size - 1); i++)
                        {
                            vfClockModeResp.Mode[i] = vfRxBuffer.buffer[vfIndex++];
                        }

                        vfFSMProgressHandle.ProgressStr = "Clock mode request      --> OK";
                        vfFSMProgressHandle.ProgressBar = 1300;
                        vfFSMProgressHandle.Verbose = false;

                        return(1);
                    }
                }
                else
                {
                    if (vfCommState == 128)
                    {
                        return(128);
                    }
                    else
                    {
                        return(0);
                    }					
                }
            }
            catch (Exception exc)
            {
                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }			
        }

        /// <summary>
        /// Waits for the 0x06 acknowledge to the 0x11 clock mode selection and moves the progress
        /// to 1400 on success.
        /// </summary>
        private byte fInq_ClockModeSelectState()
        {
            byte vfCmd = 0x11;
            byte vfResp = 0x06;
            bool vfType = true;
            Int32 vfDelay = 250;
            byte vfCommState;

            try
            {
                vfCommState = fReceiveData(ref vfCmd, ref vfResp, ref vfType, ref vfDelay);

                if (vfCommState == 1)
                {
                    vfFSMProgressHandle.ProgressStr = "Clock mode select req   --> OK";
                    vfFSMProgressHandle.ProgressBar = 1400;
                    vfFSMProgressHandle.Verbose = false;

                    return(1);
                }
                else
                {
                    if (vfCommState == 128)
                    {
                        return(128);
                    }
                    else
                    {
                        return(0);
                    }		
                }
            }
            catch (Exception exc)
            {

                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }			
        }
        
        /// <summary>
        /// Reads the 0x32 reply to the 0x22 multiplication ratio inquiry. The reply holds a clock
        /// type count, then for each clock type a ratio count followed by that many ratio bytes,
        /// all copied into vfMultiRatioResp.MultiType.
        /// </summary>
        private byte fInq_MultiplRatioState()
        {
            byte vfCmd = 0x22;
            byte vfResp = 0x32;
            bool vfType = false;
            Int32 vfDelay = 250;
            byte vfCommState;
            Int32 vfIndex;

            try
            {
                vfCommState = fReceiveData(ref vfCmd, ref vfResp, ref vfType, ref vfDelay);

                if (vfCommState == 1)
                {
                    vfIndex = 1;
                    // Functions of FSCI response
                    // BYTE 0: Byte commanded
                    // BYTE 1: Size data in bytes
                    // BYTE 2: Number of clock types
                    // BYTE 3: Number of multiplication ratio for each clock.
                    // BYTE 4...n bytes: ratio frequencies.

                    vfMultiRatioResp.Size = vfRxBuffer.buffer[vfIndex++];
                    // The clock type count is read without advancing, hence the separate increment
                    // after the array is created. Being a byte, it can fail the check below only
                    // by being 0.
                    vfMultiRatioResp.ClockTypeCount = vfRxBuffer.buffer[vfIndex];

                    if (vfMultiRatioResp.ClockTypeCount <= 0)
                    {
                        vfFSMErrorHandle = "Multiplication ratio - Clock type count error";
                        return(128);
                    }

                    vfMultiRatioResp.MultiType = new MULTIRATIOFORMAT[vfMultiRatioResp.ClockTypeCount]; 

                    ++vfIndex;

                    // The blocks have variable length, so vfIndex advances one byte at a time.
                    // Example: bytes 2, 1, A, 2, B, C after the size give two clock types, the
                    // first with ratio A and the second with ratios B and C. A ratio count of 0
                    // yields an empty array.
                    for (Int32 i = 0; i <= (vfMultiRatioResp.ClockTypeCount - 1) ; i++)
                    {
                        vfMultiRatioResp.MultiType[i].MultRatioCount = vfRxBuffer.buffer[vfIndex];

                        vfIndex++;

                        vfMultiRatioResp.MultiType[i].MultRatio = new Byte[vfMultiRatioResp.MultiType[i].MultRatioCount];

                        for (Int32 j = 0; j <= (vfMultiRatioResp.MultiType[i].MultRatioCount - 1) ; j++)
                        {
                            vfMultiRatioResp.MultiType[i].MultRatio[j] = vfRxBuffer.buffer[vfIndex];
                            ++vfIndex;
                        }
                    }

                    vfFSMProgressHandle.ProgressStr = "Multipl. ratio request  --> OK";
                    vfFSMProgressHandle.ProgressBar = 1500;
                    vfFSMProgressHandle.Verbose = false;

                    return(1);
                }
                else
                {
                    if (vfCommState == 128)
                    {
                        return(128);
                    }
                    else
                    {
                        return(0);
                    }
                }
            }
            catch (Exception exc)
            {

                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }		
        }
        
        /// <summary>
        /// Reads the 0x33 reply to the 0x23 operating frequency inquiry. The reply holds a clock
        /// type count, then four bytes per clock type with a minimum and a maximum as 16-bit
        /// values, high byte first.
        /// </summary>
        private byte fInq_OperatingFreqState()
        {
            byte vfCmd = 0x23;
            byte vfResp = 0x33;
            bool vfType = false;
            Int32 vfDelay = 250;
            byte vfCommState;
            Int32 vfIndex;

            try
            {
                vfCommState = fReceiveData(ref vfCmd, ref vfResp, ref vfType, ref vfDelay);

                // Functions of FSCI response
                // BYTE 0: Byte commanded
                // BYTE 1: Size data in bytes
                // BYTE 2: Number of clock types
                // BYTE 3-6: Min/Max frequency for each clock type

                if (vfCommState == 1)
                {
                    vfIndex = 1;

                    vfOperatFreqResp.Size			= vfRxBuffer.buffer[vfIndex++];
                    vfOperatFreqResp.ClockTypeCount = vfRxBuffer.buffer[vfIndex];

                    // As in the multiplication ratio reply, a byte count can fail this check only
                    // when it is 0.
                    if (vfOperatFreqResp.ClockTypeCount <= 0)
                    {
                        vfFSMErrorHandle = "Operating frequency - Clock type count error";
                        return(128);
                    }

                    vfOperatFreqResp.FreqType = new OPERATFREQFORMAT[vfOperatFreqResp.ClockTypeCount];

                    ++vfIndex;

                    var vfFreq = new Byte[2];

                    for (Int32 i = 0; i <= (vfOperatFreqResp.ClockTypeCount - 1); i++)
                    {
                        // The two bytes are swapped before BitConverter.ToUInt16, which on a
                        // little-endian Windows host turns the high-byte-first pair into its
                        // value. Example: bytes 0x0F, 0xA0 give 0x0FA0, which is 4000.
                        vfFreq[0] = vfRxBuffer.buffer[vfIndex + 1];
                        vfFreq[1] = vfRxBuffer.buffer[vfIndex];
                        vfOperatFreqResp.FreqType[i].MinFreq = BitConverter.ToUInt16(vfFreq, 0);

                        vfFreq[0] = vfRxBuffer.buffer[vfIndex + 3];
                        vfFreq[1] = vfRxBuffer.buffer[vfIndex + 2];
                        vfOperatFreqResp.FreqType[i].MaxFreq = BitConverter.ToUInt16(vfFreq, 0);

                        // Each clock type occupies exactly four bytes: the minimum at offsets 0-1
                        // and the maximum at 2-3.
                        vfIndex += 4;
                    }

                    vfFSMProgressHandle.ProgressStr = "Operating frequency req --> OK";
                    vfFSMProgressHandle.ProgressBar = 1600;
                    vfFSMProgressHandle.Verbose = false;

                    return(1);
                }
                else
                {
                    if (vfCommState == 128)
                    {
                        return(128);
                    }
                    else
                    {
                        return(0);
                    }
                }
            }
            catch (Exception exc)
            {

                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }		
        }
        
        /// <summary>
        /// Reads the 0x34 reply to the 0x24 user boot area inquiry. It requires exactly one area
        /// whose start and end addresses equal cfMEM_USER_BOOT_START_ADDR_RX21A and
        /// cfMEM_USERBOOTENDADDR.
        /// </summary>
        private byte fInq_UserBootAreaInfoState()
        {
            byte vfCmd = 0x24;
            byte vfResp = 0x34;
            bool vfType = false;
            Int32 vfDelay = 250;
            byte vfCommState;
            Int32 vfIndex;

            try
            {
                vfCommState = fReceiveData(ref vfCmd, ref vfResp, ref vfType, ref vfDelay);
                
                if (vfCommState == 1)
                {
                    // Functions of FSCI response
                    // BYTE 0: Byte commanded
                    // BYTE 1: Size data in bytes
                    // BYTE 2: Number of boot area
                    // BYTE 3...6: Start address of available user boot area defined with MCU.
                    // BYTE 7...10: End address of available user boot area defined with MCU.

                    vfIndex = 1;

                    vfUserBootAreaResp.Size = vfRxBuffer.buffer[vfIndex++];
                    vfUserBootAreaResp.AreaCount = vfRxBuffer.buffer[vfIndex];
                    if (vfUserBootAreaResp.AreaCount <= 0)
                    {
                        vfFSMErrorHandle = "User boot area info - Area count error";
                        return(128);
                    }

                    // Counts above 1 are refused, so the loop below runs exactly once.
                    if (vfUserBootAreaResp.AreaCount > 1)
                    {
                        vfFSMErrorHandle = "RX MCU has only a user boot area - Area count error";
                        return(128);
                    }

                    vfUserBootAreaResp.UserBootArea = new MEMAREAFORMAT[vfUserBootAreaResp.AreaCount];

                    var vfFreq = new Byte[4];

                    ++vfIndex;

                    for (Int32 i = 0; i <= (vfUserBootAreaResp.AreaCount - 1); i++)
                    {
                        // Addresses arrive high byte first. Reversing them into vfFreq lets
                        // BitConverter.ToUInt32 on a little-endian host produce the value, so
                        // bytes 0x12, 0x34, 0x56, 0x78 give 0x12345678.
                        vfFreq[0] = vfRxBuffer.buffer[vfIndex + 3];
                        vfFreq[1] = vfRxBuffer.buffer[vfIndex + 2];
                        vfFreq[2] = vfRxBuffer.buffer[vfIndex + 1];
                        vfFreq[3] = vfRxBuffer.buffer[vfIndex];

                        vfUserBootAreaResp.UserBootArea[i].StartAddress = BitConverter.ToUInt32(vfFreq, 0);
                        if (vfUserBootAreaResp.UserBootArea[i].StartAddress != cfMEM_USER_BOOT_START_ADDR_RX21A)
                        {
                            vfFSMErrorHandle = "User Boot Area starts to 0xFF7FC000h - RX MCU error";
                            return(128);
                        }

                        // The end address is the next four bytes, offsets 4-7 of the area's
                        // eight-byte block.
                        vfFreq[0] = vfRxBuffer.buffer[vfIndex + 7];
                        vfFreq[1] = vfRxBuffer.buffer[vfIndex + 6];
                        vfFreq[2] = vfRxBuffer.buffer[vfIndex + 5];
                        vfFreq[3] = vfRxBuffer.buffer[vfIndex + 4];

                        vfUserBootAreaResp.UserBootArea[i].EndAddress   = BitConverter.ToUInt32(vfFreq, 0);
                        if (vfUserBootAreaResp.UserBootArea[i].EndAddress != cfMEM_USERBOOTENDADDR)
                        {
                            vfFSMErrorHandle = "User Boot Area ends to 0xFF800000h - RX MCU error";
                            return(128);
                        }

                        vfIndex += 8;
                    }

                    vfFSMProgressHandle.ProgressStr = "User boot area info req --> OK";
                    vfFSMProgressHandle.ProgressBar = 1700;
                    vfFSMProgressHandle.Verbose = false;

                    return(1);
                }
                else
                {
                    if (vfCommState == 128)
                    {
                        return(128);
                    }
                    else
                    {
                        return(0);
                    }	
                }
            }
            catch (Exception exc)
            {

                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }		
        }
        
        /// <summary>
        /// Reads the 0x5F reply to the 0x4F program status inquiry. The status code and error code
        /// are stored in vfProgramStatusResp but not checked here.
        /// </summary>
        private byte fInq_ProgramStatusState()
        {
            byte vfCmd = 0x4F;
            byte vfResp = 0x5F;
            bool vfType = false;
            Int32 vfDelay = 250;
            byte vfCommState;
            Int32 vfIndex;

            try
            {
                vfCommState = fReceiveData(ref vfCmd, ref vfResp, ref vfType, ref vfDelay);

                if (vfCommState == 1)
                {
                    // Functions of FSCI response
                    // BYTE 0: Byte commanded
                    // BYTE 1: Size byte response
                    // BYTE 2: Status code
                    // BYTE 3: Error code

                    vfIndex = 1;

                    vfProgramStatusResp.Size = vfRxBuffer.buffer[vfIndex++];

                    // Exactly two bytes must follow the size byte, the status code and the error
                    // code, so any other size fails.
                    if (vfProgramStatusResp.Size != 2)
                    {
                        vfFSMErrorHandle = "Program status - Size error";
                        return(128);
                    }

                    vfProgramStatusResp.StatusCode = vfRxBuffer.buffer[vfIndex++];
                    vfProgramStatusResp.ErrorCode = vfRxBuffer.buffer[vfIndex];

                    vfFSMProgressHandle.ProgressStr = "Program status request  --> OK";
                    vfFSMProgressHandle.ProgressBar = 1800;
                    vfFSMProgressHandle.Verbose = false;

                    return(1);
                }
                else
                {
                    if (vfCommState == 128)
                    {
                        return(128);
                    }
                    else
                    {
                        return(0);
                    }	
                }
            }
            catch (Exception exc)
            {

                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }	
        }

        /// <summary>
        /// Waits for the 0x06 acknowledge to the 0x3F new bit rate command, and only after
        /// receiving it calls NewBaudRateCom on vfCOMHandle. This order keeps the acknowledge on
        /// the rate in use when the command was answered.
        /// </summary>
        private byte fInq_NewBitRateSelectState()
        {
            byte vfCmd = 0x3F;
            byte vfResp = 0x06;
            bool vfType = true;
            Int32 vfDelay = 250;
            byte vfCommState;

            try
            {
                vfCommState = fReceiveData(ref vfCmd, ref vfResp, ref vfType, ref vfDelay);

                if (vfCommState == 1)
                {
                    // A false return from NewBaudRateCom fails the state even though the device
                    // has already acknowledged.
                    if (!vfCOMHandle.NewBaudRateCom())
                    {
                        vfFSMErrorHandle = "New bit rate selection - COM problem error";
                        return(128);
                    }

                    vfFSMProgressHandle.ProgressStr = "New bit rate selection  --> OK";
                    vfFSMProgressHandle.ProgressBar = 1900;
                    vfFSMProgressHandle.Verbose = false;

                    return(1);
                }
                else
                {
                    if (vfCommState == 128)
                    {
                        return(128);
                    }
                    else
                    {
                        return(0);
                    }	
                }
            }
            catch (Exception exc)
            {

                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }	
        }

        /// <summary>
        /// Pause with no serial traffic. It returns 0 until WaitTimer reports that the delay of 20
        /// has passed, then returns 1, so the caller keeps polling it until then.
        /// </summary>
        private byte fInq_NewBitRateSelWaitState()
        {
            Int32 vfDelay = 20;

            try
            {
                if (WaitTimer(ref vfDelay))
                {
                    return(1);
                }
                else
                {
                    return(0);
                }
            }
            catch (Exception exc)
            {

                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }	
        }

        /// <summary>
        /// Waits for the 0x06 acknowledge to command 0x06, the confirmation step whose progress
        /// follows the bit rate selection. An error reply here would arrive as 0x80 or 0x86.
        /// </summary>
        private byte fInq_NewBitRateConfState()
        {
            byte vfCmd = 0x06;
            byte vfResp = 0x06;
            bool vfType = true;
            Int32 vfDelay = 250;
            byte vfCommState;

            try
            {
                vfCommState = fReceiveData(ref vfCmd, ref vfResp, ref vfType, ref vfDelay);

                if (vfCommState == 1)
                {
                    vfFSMProgressHandle.ProgressStr = "New bit rate confirm.   --> OK";
                    vfFSMProgressHandle.ProgressBar = 2000;
                    vfFSMProgressHandle.Verbose = false;

                    return(1);
                }
                else
                {
                    if (vfCommState == 128)
                    {
                        return(128);
                    }
                    else
                    {
                        return(0);
                    }
                }
            }
            catch (Exception exc)
            {

                vfStrErrorString = "Class name: FSMBoot\r\n\r\n" +
                                   "Error source: " + exc.Source + "\r\n\r\n" +
                                   "Error StackTrace: " + exc.StackTrace + "\r\n\r\n" +
                                   "Error Message: " + exc.Message;
                Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
                return(128);
            }	
        }

    }
}
