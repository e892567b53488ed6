/*
 * Drives a serial boot-mode conversation with an RX64M target through step-by-step state machines.
 * The caller calls each command method repeatedly, and each call runs one step. The shared field
 * RX64M_Sts holds the current step, and RX64M_TX_Buf and RX64M_RX_Buf hold the last packet sent
 * and received. Each command method returns 0 while still in progress, 1 on success and 128 on
 * failure, with the failure text in vfFSMErrorHandle. Synchronization, ID authentication mode,
 * bit-rate setting and programming all share that step field, so one command must finish before
 * the next one starts. Programming sends an address range and then alternates 256-byte data blocks
 * with reply checks.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace M5FlashLib
{
	public partial class FSMBoot
	{

	    /// <summary>
	    /// Sends the bit-rate command for bitrate×100 bits per second, waits, reads the reply and,
	    /// if the target accepts, switches the host COM port to vfProgrammingBaudRate. The caller
	    /// must keep calling it while it returns 0.
	    /// </summary>
	    private ushort RX64M_Bit_Rate_Setting_Cmd(ref ushort bitrate)
		{
			// Stays 0 on every pass that neither finishes nor fails, so 0 means "call again".
			ushort result = default(ushort);
			int count = 0;
			int delay;
			byte status;
			try
			{
				switch (RX64M_Sts)
				{
					case 0:
						// The packet is 01, a two-byte length, command 0x34, four bit-rate bytes
						// (big-endian), a checksum and 03. Length 5 counts the command byte plus
						// four data bytes.
						RX64M_TX_Buf = new byte[10];
						RX64M_TX_Buf[0] = 0x1;
						RX64M_TX_Buf[1] = 0x0;
						RX64M_TX_Buf[2] = 0x5;
						RX64M_TX_Buf[3] = 0x34;
						// bitrate is a ushort, so the product is at most 6,553,500 and fits in
						// int; the checked context cannot throw here.
						int bitsPerSecond = checked(bitrate * 100);
						// -16777216 is the mask 0xFF000000, so this byte is bits 24..31; the next
						// two masks take bits 16..23 and 8..15.
						RX64M_TX_Buf[4] = unchecked((byte) ((bitsPerSecond & (int) (-16777216)) >> 24));
						RX64M_TX_Buf[5] = unchecked((byte) ((bitsPerSecond & 16711680) >> 16));
						RX64M_TX_Buf[6] = unchecked((byte) ((bitsPerSecond & 65280) >> 8));
						// The low byte carries bits 0..7 of the bit rate.
						RX64M_TX_Buf[7] = unchecked((byte) (bitsPerSecond & 255));
						// 57 is the sum of bytes 1..3 (0x00+0x05+0x34). The checksum is the low
						// byte of the negated sum of bytes 1..7. Example: bitrate 1152 gives
						// 115200 = 00 01 C2 00, so the sum is 57+0+1+194+0 = 252 and the checksum
						// is (-252)&255 = 4.
						int checksum = -(57 + RX64M_TX_Buf[4] + RX64M_TX_Buf[5] + RX64M_TX_Buf[6] + RX64M_TX_Buf[7]);
						byte value = unchecked((byte) (checksum & 255));
						RX64M_TX_Buf[8] = value;
						// 0x03 ends the packet.
						RX64M_TX_Buf[9] = 0x3;
						vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);
						status = 1;
						// Moves to the waiting step; RX64M_comand_change_status also calls
						// StartTimer, which starts the next WaitTimer check from here.
						RX64M_comand_change_status(ref status);
						break;
					case 1:
						// Gives the target 100 before reading, and then moves to the read step.
						delay = 100;
						if (WaitTimer(ref delay))
						{
							status = 2;
							RX64M_comand_change_status(ref status);
						}

						break;
					case 2:
						// A negative count means the port read failed. The method returns 128 at
						// once, and RX64M_Sts is left at 2.
						count = vfCOMHandle.fSerialRead();
						if (count < 0)
						{
							vfFSMErrorHandle = "RX64M Bit-Rate Setting Comand" + '\r' + '\n' + "Serial - General error";
							result = unchecked((ushort) 128);
							break;
						}

						// A reply shorter than 6 bytes is left unread, and the next call reads
						// again. Once 6 or more bytes arrive, they are copied out of the shared
						// serial buffer before the step changes.
						if (count >= 6)
						{
							RX64M_RX_Buf = new byte[count];
							for (int i = 0; i < count; i++)
							{
								RX64M_RX_Buf[i] = vfCOMHandle.afByteSerialBuffer[i];
							}

							status = 3;
							RX64M_comand_change_status(ref status);
						}

						// On every pass that stays in step 2, a WaitTimer check of 2000 ends the
						// command with a timeout.
						delay = 2000;
						if (WaitTimer(ref delay))
						{
							vfFSMErrorHandle = "RX64M Bit-Rate Setting Command" + '\r' + '\n' + "Serial - Timeout error";
							result = unchecked((ushort) 128);
						}

						break;
					case 3:
						// The step is reset before the reply is judged, so the next command method
						// starts from step 0 whatever the outcome.
						status = 0;
						RX64M_comand_change_status(ref status);
						// An OK reply echoes command 0x34 in byte 3. An error reply carries 180
						// (0xB4, the same command with bit 7 set), with the error code in byte 4.
						if (RX64M_RX_Buf[3] == unchecked((byte) 52))
						{
							vfFSMProgressHandle.ProgressStr = "Bit-Rate Setting        --> OK";
							vfFSMProgressHandle.Verbose = true;
							// The host port changes speed only after the target has acknowledged.
							// If NewBaudRateCom returns false, the command fails even though the
							// target has accepted it.
							vfCOMHandle.NewBaudRateValue = vfProgrammingBaudRate;
							if (vfCOMHandle.NewBaudRateCom())
							{
								result = unchecked((ushort) 1);
							}
							else
							{
								vfFSMErrorHandle = "Bit rate setting error - COM problem error";
								result = unchecked((ushort) 128);
							}
						}
						else if (RX64M_RX_Buf[3] == unchecked((byte) (180)))
						{
							// Byte 4 of an error reply picks the message. Any code not listed
							// falls through to "Serial data error".
							byte b = RX64M_RX_Buf[4];
							if (b == unchecked((byte) (193)))
							{
								vfFSMErrorHandle = "RX64M Bit Rate Setting Command" + '\r' + '\n' + "Packet Error";
							}
							else if (b == unchecked((byte) (194)))
							{
								vfFSMErrorHandle = "RX64M Bit Rate Setting Command" + '\r' + '\n' + "Checksum Error";
							}
							else if (b == unchecked((byte) (195)))
							{
								vfFSMErrorHandle = "RX64M Bit Rate Setting Command" + '\r' + '\n' + "Flow Error";
							}
							else if (b == unchecked((byte) (212)))
							{
								vfFSMErrorHandle = "RX64M Bit Rate Setting Command" + '\r' + '\n' + "Bit Rate Error";
							}
							else
							{
								vfFSMErrorHandle = "RX64M Bit Rate Setting Command" + '\r' + '\n' + "Serial data error";
							}

							result = unchecked((ushort) 128);
						}
						else
						{
							vfFSMErrorHandle = "RX64M Bit Rate Setting Command" + '\r' + '\n' + "Serial data error";
							result = unchecked((ushort) 128);
						}

						break;
					default:
						// Any step value other than 0..3 is reset to 0 and reported as a software
						// error.
						status = 0;
						RX64M_comand_change_status(ref status);
						vfFSMErrorHandle = "RX64M Bit-Rate Setting Command" + '\r' + '\n' + "Programming send command - Software error";
						result = unchecked((ushort) 128);
						break;
				}
			}
			catch (Exception ex)
			{
				// Any exception, including one from a short reply being indexed at [3] or [4], is
				// shown in a modal MsgBox. The call then returns 128, and the VB Err state is set
				// and cleared around it.
				ProjectData.SetProjectError(ex);
				vfStrErrorString = "Class name: FSMBoot" + '\r' + '\n' + '\r' + '\n' + "Error source: " + ex.Source + '\r' + '\n' + '\r' + '\n' + "Error StackTrace: " + ex.StackTrace + '\r' + '\n' + '\r' + '\n' + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
				result = unchecked((ushort) 128);
				ProjectData.ClearProjectError();
			}

			return result;
		}


	    /// <summary>
	    /// Sends the synchronization packet and reads the reply through steps 0..3. The overflow
	    /// checks in the checked block turn arithmetic errors into the 128 path of the catch.
	    /// </summary>
	    private ushort RX64M_Synchronization_Cmd()
		{
			ushort result = default(ushort);
			int count = 0;
			int delay;
			byte status;
			try
			{
				checked
				{
					switch (RX64M_Sts)
					{
						case 0:
							// The length of 1 counts only command byte 0x00. The checksum in byte
							// 4 is (-(0+1+0))&255 = 0xFF.
							RX64M_TX_Buf = new byte[6];
							RX64M_TX_Buf[0] = 0x1;
							RX64M_TX_Buf[1] = 0x0;
							RX64M_TX_Buf[2] = 0x1;
							RX64M_TX_Buf[3] = 0x0;
							// Writes 0xFF, the checksum worked out above, as a constant.
							RX64M_TX_Buf[4] = (byte) unchecked(255L);
							RX64M_TX_Buf[5] = 0x3;
							vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);
							status = 1;
							RX64M_comand_change_status(ref status);
							break;
						case 1:
							delay = 100;
							if (WaitTimer(ref delay))
							{
								status = 2;
								RX64M_comand_change_status(ref status);
							}

							break;
						case 2:
							count = vfCOMHandle.fSerialRead();
							if (count < 0)
							{
								vfFSMErrorHandle = "RX64M Synchronization Comand" + '\r' + '\n' + "Serial - General error";
								result = unchecked((ushort) 128);
								break;
							}

							if (count >= 6)
							{
								RX64M_RX_Buf = new byte[count];
								for (int i = 0; i < count; i++)
								{
									RX64M_RX_Buf[i] = vfCOMHandle.afByteSerialBuffer[i];
								}

								status = 3;
								RX64M_comand_change_status(ref status);
							}

							delay = 2000;
							if (WaitTimer(ref delay))
							{
								vfFSMErrorHandle = "RX64M Synchronization Command" + '\r' + '\n' + "Serial - Timeout error";
								result = unchecked((ushort) 128);
							}

							break;
						case 3:
							status = 0;
							RX64M_comand_change_status(ref status);
							// An OK reply carries 0x00 in byte 3. This success path ends with
							// break and skips the error assignment below.
							if (RX64M_RX_Buf[3] == 0x0)
							{
								vfFSMProgressHandle.ProgressStr = "Synchronization         --> OK";
								vfFSMProgressHandle.Verbose = true;
								result = unchecked((ushort) 1);
								break;
							}

							// An error reply carries 128 (0x80, the command with bit 7 set) in
							// byte 3. Any other value in byte 3 is reported as a data error.
							if (RX64M_RX_Buf[3] == unchecked((byte) 128))
							{
								byte b = RX64M_RX_Buf[4];
								if (b == unchecked((byte) (193)))
								{
									vfFSMErrorHandle = "RX64M Synchronization Command" + '\r' + '\n' + "Packet Error";
								}
								else if (b == unchecked((byte) (194)))
								{
									vfFSMErrorHandle = "RX64M Synchronization Command" + '\r' + '\n' + "Checksum Error";
								}
								else if (b == unchecked((byte) (195)))
								{
									vfFSMErrorHandle = "RX64M Synchronization Command" + '\r' + '\n' + "Flow Error";
								}
								else if (b == unchecked((byte) (220)))
								{
									vfFSMErrorHandle = "RX64M Synchronization Command" + '\r' + '\n' + "Serial Programmer Connection Prohibition Error";
								}
								else
								{
									vfFSMErrorHandle = "RX64M Synchronization Command" + '\r' + '\n' + "Serial Data Error";
								}
							}
							else
							{
								vfFSMErrorHandle = "RX64M Synchronization Command" + '\r' + '\n' + "Serial Data Error";
							}
							result = unchecked((ushort) 128);
							break;
						default:
							status = 0;
							RX64M_comand_change_status(ref status);
							vfFSMErrorHandle = "RX64M Synchronizationn Command" + '\r' + '\n' + "Programming send command - Software error";
							result = unchecked((ushort) 128);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				vfStrErrorString = "Class name: FSMBoot" + '\r' + '\n' + '\r' + '\n' + "Error source: " + ex.Source + '\r' + '\n' + '\r' + '\n' + "Error StackTrace: " + ex.StackTrace + '\r' + '\n' + '\r' + '\n' + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
				result = unchecked((ushort) 128);
				ProjectData.ClearProjectError();
			}

			return result;
		}


	    /// <summary>
	    /// Asks the target for its ID authentication mode in two exchanges. The first reply is sent
	    /// back to the target unchanged, and the second reply's byte 4 sets
	    /// RX64M_ID_Authentication_Enabled. Steps run 0..6.
	    /// </summary>
	    private ushort RX64M_ID_Authentication_Mode_Acquisition_Cmd()
		{
			ushort result = default(ushort);
			int count;
			int delay;
			byte status;
			try
			{
				checked
				{
					switch (RX64M_Sts)
					{
						case 0:
							// Command 0x2C with length 1. The checksum is (-(1+0x2C))&255 = 256-45
							// = 211 = 0xD3.
							RX64M_TX_Buf = new byte[6];
							RX64M_TX_Buf[0] = 0x1;
							RX64M_TX_Buf[1] = 0x0;
							RX64M_TX_Buf[2] = 0x1;
							RX64M_TX_Buf[3] = 0x2C;
							RX64M_TX_Buf[4] = 0xD3;
							RX64M_TX_Buf[5] = 0x3;
							vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);
							status = 1;
							RX64M_comand_change_status(ref status);
							break;
						case 1:
							delay = 100;
							if (WaitTimer(ref delay))
							{
								status = 2;
								RX64M_comand_change_status(ref status);
							}

							break;
						case 2:
							count = vfCOMHandle.fSerialRead();
							if (count < 0)
							{
								vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Serial - General error";
								result = unchecked((ushort) 128);
								break;
							}

							if (count >= 6)
							{
								RX64M_RX_Buf = new byte[count];
								RX64M_TX_Buf = new byte[count];
								for (int i = 0; i < count; i++)
								{
									RX64M_RX_Buf[i] = vfCOMHandle.afByteSerialBuffer[i];
								}

								// RX64M_TX_Buf now refers to the same array as RX64M_RX_Buf, so
								// step 3 transmits exactly the bytes just received.
								RX64M_TX_Buf = RX64M_RX_Buf;
								status = 3;
								RX64M_comand_change_status(ref status);
							}

							delay = 2000;
							if (WaitTimer(ref delay))
							{
								vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Serial - Timeout error";
								result = unchecked((ushort) 128);
							}

							break;
						case 3:
							// A reply echoing 0x2C is sent straight back, and the method moves on
							// to wait for the second reply. Its error form carries 172 (0xAC). In
							// the error branches RX64M_Sts stays at 3.
							if (RX64M_RX_Buf[3] == unchecked((byte) 44))
							{
								vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);
								status = 4;
								RX64M_comand_change_status(ref status);
							}
							else if (RX64M_RX_Buf[3] == unchecked((byte) 172))
							{
								byte b = RX64M_RX_Buf[4];
								if (b == unchecked((byte) (193)))
								{
									vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Packet Error";
								}
								else if (b == unchecked((byte) (194)))
								{
									vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Checksum Error";
								}
								else if (b == unchecked((byte) (195)))
								{
									vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Flow Error";
								}
								else
								{
									vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Serial Data Error";
								}

								result = unchecked((ushort) 128);
							}
							else
							{
								vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Serial Data Error";
								result = unchecked((ushort) 128);
							}

							break;
						case 4:
							delay = 100;
							if (WaitTimer(ref delay))
							{
								status = 5;
								RX64M_comand_change_status(ref status);
							}

							break;
						case 5:
							count = vfCOMHandle.fSerialRead();
							if (count < 0)
							{
								vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Serial - General error";
								result = unchecked((ushort) 128);
								break;
							}

							// The second reply must be at least 7 bytes.
							if (count >= 7)
							{
								RX64M_RX_Buf = new byte[count];
								for (int i = 0; i < count; i++)
								{
									RX64M_RX_Buf[i] = vfCOMHandle.afByteSerialBuffer[i];
								}

								status = 6;
								RX64M_comand_change_status(ref status);
							}

							delay = 2000;
							if (WaitTimer(ref delay))
							{
								vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Serial - Timeout error";
								result = unchecked((ushort) 128);
							}

							break;
						case 6:
							status = 0;
							RX64M_comand_change_status(ref status);
							if (RX64M_RX_Buf[3] == unchecked((byte) 44))
							{
								vfFSMProgressHandle.ProgressStr = "ID Auth. Mode Acquis.   --> OK";
								vfFSMProgressHandle.Verbose = true;
								// 0x00 sets authentication enabled and 0xFF sets it disabled. Any
								// other mode byte is a structure error and returns 128 without
								// setting the flag.
								if (RX64M_RX_Buf[4] == 0x0)
								{
									RX64M_ID_Authentication_Enabled = true;
								}
								else if (RX64M_RX_Buf[4] == unchecked((byte) unchecked(255L)))
								{
									RX64M_ID_Authentication_Enabled = false;
								}
								else
								{
									vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Error in data packet structure (MOD)";
									result = unchecked((ushort) 128);
									break;
								}

								result = unchecked((ushort) 1);
								break;
							}

							// Only codes 193 and 194 get their own message in this second reply;
							// every other code reads as a data error.
							if (RX64M_RX_Buf[3] == unchecked((byte) 172))
							{
								byte b = RX64M_RX_Buf[4];
								if (b == unchecked((byte) (193)))
								{
									vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Packet Error";
								}
								else if (b == unchecked((byte) (194)))
								{
									vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Checksum Error";
								}
								else
								{
									vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Serial Data Error";
								}
							}
							else
							{
								vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Serial Data Error";
							}
							result = unchecked((ushort) 128);
							break;
						default:
							status = 0;
							RX64M_comand_change_status(ref status);
							vfFSMErrorHandle = "RX64M ID Authentication Mode Acquisition Command" + '\r' + '\n' + "Programming send command - Software error";
							result = unchecked((ushort) 128);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				vfStrErrorString = "Class name: FSMBoot" + '\r' + '\n' + '\r' + '\n' + "Error source: " + ex.Source + '\r' + '\n' + '\r' + '\n' + "Error StackTrace: " + ex.StackTrace + '\r' + '\n' + '\r' + '\n' + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
				result = unchecked((ushort) 128);
				ProjectData.ClearProjectError();
			}

			return result;
		}
		/// <summary>
		/// Builds and sends one 256-byte data packet, taken from vfFirmwareData at offset
		/// vfProgramAddress − vfStartAddress, then advances vfProgramAddress. It returns 1 after a
		/// block is sent, 16 once the offset has reached vfFirmwareSize, and 128 on error. It does
		/// not read the reply; RX64M_Programming_Cmd does that.
		/// </summary>
		private byte Rx64M_Programming_Boot()
		{
			uint sum = default(uint);
			byte result;
			try
			{
				// vfProgramAddress must not be below vfStartAddress, or the offset subtraction
				// below would have no valid result.
				if (vfProgramAddress < vfStartAddress)
				{
					vfFSMErrorHandle = "User boot area programming - Programming error";
					result = unchecked((byte) 128);
				}
				else
				{
					// Offset of the next block. Example: start 0x1000 with vfProgramAddress 0x1200
					// gives 0x200, the third block.
					vfMemoryProgrammed = checked(vfProgramAddress - vfStartAddress);
					uint blockSize = unchecked(256U);
					if (vfMemoryProgrammed < vfFirmwareSize)
					{
						checked
						{
							// The packet is 0x81, length 257 (0x01 0x01: command plus 256 data
							// bytes), command 0x13, the data in bytes 4..259, the checksum in byte
							// 260, and an end byte in 261, 262 bytes in all.
							RX64M_TX_Buf = new byte[(int) blockSize + 6];
							RX64M_TX_Buf[0] = 0x81;
							RX64M_TX_Buf[1] = (byte) ((blockSize + 1U) >> 8);
							RX64M_TX_Buf[2] = (byte) ((blockSize + 1U) & 255U);
							RX64M_TX_Buf[3] = 0x13;
							int offset = (int) vfMemoryProgrammed;
							// With blockSize 256 this is 255, so the loop copies 256 bytes. The
							// byte cast keeps this count right only while blockSize stays at most
							// 256.
							int last = (byte) (blockSize - 1U);
							for (int i = 0; i <= last; i++)
							{
								RX64M_TX_Buf[i + 4] = vfMOTHandle.vfFirmwareData[offset + i];
							}

							int checksumIndex = (int) (4U + blockSize);
							// Sums bytes 1..260. Byte 260 is still 0 in the new array, so the sum
							// covers the header and data only. Example: all-0xFF data gives
							// 21+65280 = 65301, and (-65301)&255 = 235.
							for (int i = 1; i <= checksumIndex; i++)
							{
								sum += RX64M_TX_Buf[i];
							}

							// Negates in long so that the uint sum cannot overflow the checked
							// conversion; only the low byte is kept.
							int checksum = (int) (-(long) sum);
							byte value = (byte) (checksum & 255);
							RX64M_TX_Buf[checksumIndex] = value;
							// 0x17 marks a block with more to follow, and 0x03 marks the last
							// block. Example: size 0x300 at offset 0x200 gives 0x300, which is not
							// below 0x300, so the end byte is 0x03.
							if (vfMemoryProgrammed + blockSize < vfFirmwareSize)
							{
								RX64M_TX_Buf[checksumIndex + 1] = 0x17;
							}
							else
							{
								RX64M_TX_Buf[checksumIndex + 1] = 0x3;
							}

							vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);
							// The address advances as soon as the packet is written, before any
							// reply; the next call works out its offset from this value.
							vfProgramAddress += blockSize;
						}

						// Adds 100 for each block and caps the bar at 9500.
						vfFSMProgressHandle.ProgressBar += 100;
						if (vfFSMProgressHandle.ProgressBar > 9500)
						{
							vfFSMProgressHandle.ProgressBar = 9500;
						}

						result = unchecked((byte) 1);
					}
					else
					{
						// Nothing is left to send; the caller reads 16 as programming complete.
						result = unchecked((byte) 16);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				vfStrErrorString = "Class name: FSMBoot" + '\r' + '\n' + '\r' + '\n' + "Error source: " + ex.Source + '\r' + '\n' + '\r' + '\n' + "Error StackTrace: " + ex.StackTrace + '\r' + '\n' + '\r' + '\n' + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
				result = unchecked((byte) 128);
				ProjectData.ClearProjectError();
			}

			return result;
		}


	    /// <summary>
	    /// Sets the shared step and calls StartTimer. Every step change in this file goes through
	    /// here, so each WaitTimer check follows a fresh StartTimer. On an exception it shows a
	    /// MsgBox and returns without reporting a result.
	    /// </summary>
	    private void RX64M_comand_change_status(ref byte status)
		{
			try
			{
				RX64M_Sts = status;
				StartTimer();
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				vfStrErrorString = "Class name: FSMBoot" + '\r' + '\n' + '\r' + '\n' + "Error source: " + ex.Source + '\r' + '\n' + '\r' + '\n' + "Error StackTrace: " + ex.StackTrace + '\r' + '\n' + '\r' + '\n' + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
				ProjectData.ClearProjectError();
			}
		}


	    /// <summary>
	    /// Programs the firmware image. Step 0 sends the address range from vfStartAddress to its
	    /// last byte, and steps 1..3 check the reply. Steps 4..7 then loop once per data block,
	    /// sending the block with Rx64M_Programming_Boot, waiting 50, reading, and returning to
	    /// step 4 on each acknowledgement.
	    /// </summary>
	    private ushort RX64M_Programming_Cmd()
		{
			uint sum = default(uint);
			ushort result = default(ushort);
			int count;
			int delay;
			byte status;
			try
			{
				checked
				{
					// Worked out on every call. Example: start 0x1000 and size 0x2000 give 0x2FFF.
					// With start 0 and size 0 the long is -1, and the checked cast to uint throws,
					// so the call returns 128.
					uint endAddress = (uint) unchecked((long) ((ulong) vfStartAddress) + vfFirmwareSize - 1L);
					switch (RX64M_Sts)
					{
						case 0:
							// Command 0x13 with length 9 (command plus two four-byte addresses).
							// Bytes 4..7 hold the start and bytes 8..11 the end, both big-endian,
							// then the checksum and 03.
							RX64M_TX_Buf = new byte[14];
							RX64M_TX_Buf[0] = 0x1;
							RX64M_TX_Buf[1] = 0x0;
							RX64M_TX_Buf[2] = 0x9;
							RX64M_TX_Buf[3] = 0x13;
							// The 64-bit mask clears bits below 24, and after the shift the byte
							// cast keeps bits 24..31.
							RX64M_TX_Buf[4] = unchecked((byte) (unchecked((long) ((ulong) vfStartAddress & unchecked(18446744073692774400uL))) >> 24));
							RX64M_TX_Buf[5] = unchecked((byte) (unchecked((long) ((ulong) vfStartAddress & 16711680uL)) >> 16));
							RX64M_TX_Buf[6] = unchecked((byte) (unchecked((long) ((ulong) vfStartAddress & 65280uL)) >> 8));
							RX64M_TX_Buf[7] = unchecked((byte) (vfStartAddress & 255uL));
							RX64M_TX_Buf[8] = unchecked((byte) (unchecked((long) ((ulong) endAddress & unchecked(18446744073692774400uL))) >> 24));
							RX64M_TX_Buf[9] = unchecked((byte) (unchecked((long) ((ulong) endAddress & 16711680uL)) >> 16));
							RX64M_TX_Buf[10] = unchecked((byte) (unchecked((long) ((ulong) endAddress & 65280uL)) >> 8));
							RX64M_TX_Buf[11] = unchecked((byte) (endAddress & 255uL));
							// Sums bytes 1..11, so the checksum in byte 12 is the low byte of the
							// negated sum.
							uint position = 1U;
							do
							{
								sum += RX64M_TX_Buf[(int) position];
								position = checked(position + 1U);
							}
							while (position <= 11U);
							int checksum = unchecked((int) (-(long) sum & 255L));
							byte value = unchecked((byte) checksum);
							RX64M_TX_Buf[12] = value;
							RX64M_TX_Buf[13] = 0x3;
							vfCOMHandle.sSerialWrite(ref RX64M_TX_Buf);
							status = 1;
							RX64M_comand_change_status(ref status);
							break;
						case 1:
							// The programming steps wait 50 rather than the 100 of the other
							// commands before reading.
							delay = 50;
							if (WaitTimer(ref delay))
							{
								status = 2;
								RX64M_comand_change_status(ref status);
							}

							break;
						case 2:
							count = vfCOMHandle.fSerialRead();
							if (count < 0)
							{
								vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Serial - General error";
								result = unchecked((ushort) 128);
								break;
							}

							if (count >= 6)
							{
								RX64M_RX_Buf = new byte[count];
								RX64M_TX_Buf = new byte[count];
								for (int i = 0; i < count; i++)
								{
									RX64M_RX_Buf[i] = vfCOMHandle.afByteSerialBuffer[i];
								}

								status = 3;
								RX64M_comand_change_status(ref status);
							}

							delay = 2000;
							if (WaitTimer(ref delay))
							{
								vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Serial - Timeout error";
								result = unchecked((ushort) 128);
							}

							break;
						case 3:
							// An acknowledgement echoing 0x13 starts the block loop; 147 (0x93)
							// carries an error code in byte 4. On an error RX64M_Sts stays at 3.
							if (RX64M_RX_Buf[3] == 0x13)
							{
								status = 4;
								RX64M_comand_change_status(ref status);
							}
							else if (RX64M_RX_Buf[3] == unchecked((byte) 147))
							{
								byte b = RX64M_RX_Buf[4];
								if (b == unchecked((byte) (193)))
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Packet Error";
								}
								else if (b == unchecked((byte) (194)))
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Checksum Error";
								}
								else if (b == unchecked((byte) (195)))
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Flow Error";
								}
								else if (b == unchecked((byte) (208)))
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Address Error";
								}
								else if (b == unchecked((byte) (218)))
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Protection Error";
								}
								else
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Serial Data Error";
								}

								result = unchecked((ushort) 128);
							}
							else
							{
								vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Serial Data Error";
								result = unchecked((ushort) 128);
							}

							break;
						// A result of 16 from Rx64M_Programming_Boot ends programming with
						// success here, and its error result of 128 ends it with an error.
						case 4:
							byte bootResult = Rx64M_Programming_Boot();
							if (bootResult == 1)
							{
								// After a block is sent, steps 5 and 6 wait and read its reply
								// before step 7 decides whether to send the next one.
								status = 5;
								RX64M_comand_change_status(ref status);
							}
							else if (bootResult == 16)
							{
								vfFSMProgressHandle.ProgressStr = "Programming             --> OK";
								vfFSMProgressHandle.Verbose = true;
								result = unchecked((ushort) 1);
							}
							else
							{
								result = unchecked((ushort) 128);
							}

							break;
						case 5:
							delay = 50;
							if (WaitTimer(ref delay))
							{
								status = 6;
								RX64M_comand_change_status(ref status);
							}

							break;
						case 6:
							count = vfCOMHandle.fSerialRead();
							if (count < 0)
							{
								vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Serial - General error";
								result = unchecked((ushort) 128);
								break;
							}

							if (count >= 6)
							{
								RX64M_RX_Buf = new byte[count];
								RX64M_TX_Buf = new byte[count];
								for (int i = 0; i < count; i++)
								{
									RX64M_RX_Buf[i] = vfCOMHandle.afByteSerialBuffer[i];
								}

								status = 7;
								RX64M_comand_change_status(ref status);
							}

							delay = 2000;
							if (WaitTimer(ref delay))
							{
								vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Serial - Timeout error";
								result = unchecked((ushort) 128);
							}

							break;
						case 7:
							// Each acknowledged block sends control back to step 4, which sends
							// the next block or finishes once Rx64M_Programming_Boot returns 16.
							if (RX64M_RX_Buf[3] == 0x13)
							{
								status = 4;
								RX64M_comand_change_status(ref status);
							}
							else if (RX64M_RX_Buf[3] == unchecked((byte) 147))
							{
								byte b = RX64M_RX_Buf[4];
								if (b == unchecked((byte) (193)))
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Packet Error";
								}
								else if (b == unchecked((byte) (194)))
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Checksum Error";
								}
								else if (b == unchecked((byte) (195)))
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Flow Error";
								}
								else if (b == unchecked((byte) (226)))
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Program Error";
								}
								else
								{
									vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Serial Data Error";
								}

								result = unchecked((ushort) 128);
							}
							else
							{
								vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Serial Data Error";
								result = unchecked((ushort) 128);
							}

							break;
						default:
							status = 0;
							RX64M_comand_change_status(ref status);
							vfFSMErrorHandle = "RX64M Programming Command" + '\r' + '\n' + "Programming send command - Software error";
							result = unchecked((ushort) 128);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				// As in the other methods, the exception shows a blocking MsgBox and the call
				// returns 128; RX64M_Sts is not changed here.
				ProjectData.SetProjectError(ex);
				vfStrErrorString = "Class name: FSMBoot" + '\r' + '\n' + '\r' + '\n' + "Error source: " + ex.Source + '\r' + '\n' + '\r' + '\n' + "Error StackTrace: " + ex.StackTrace + '\r' + '\n' + '\r' + '\n' + "Error Message: " + ex.Message;
				Interaction.MsgBox(vfStrErrorString, MsgBoxStyle.OkOnly, null);
				result = unchecked((ushort) 128);
				ProjectData.ClearProjectError();
			}

			return result;
		}
	}
}
