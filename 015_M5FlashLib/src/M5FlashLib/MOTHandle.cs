/*
 * Validates a Motorola S-record (.mot) file and loads its bytes into memory as a flash image.
 * MotHandleMain checks the path and extension, calls fMotReadHeader to check the S0 record and
 * take the board and micro tags from its text, then picks the RX21A or RX64M data reader by that
 * tag, and can then write the image to a bin file. Each reader reopens the file, skips the header
 * line, checks each record's length, count, address order and checksum through the running sum in
 * vCheckSumU32, and fills vfFirmwareData at offsets from a fixed base address. Results and error
 * messages are left in public fields for the caller to read after a true or false return.
 */
using System;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace M5FlashLib
{
	/// <summary>
	/// Instances keep state between calls: the caller sets vfPathNameFileName, micro and the bin
	/// options, calls MotHandleMain, then reads the public result fields.
	/// </summary>
	public class MOTHandle
	{
		public const string Name = "MOTHandle";
		
		private string tempStr;
		
		/// <summary>
		/// A data record at address A lands at index A minus the base, so 0xFF7FC010 in an RX21A
		/// file goes to vfFirmwareData[16]. Both boot areas end at 0xFF800000 (0xFF7FC000 + 16384
		/// and 0xFF7F8000 + 32768).
		/// </summary>
		private const uint ADDR_USER_BOOT_AREA_RX21A = 0xFF7FC000;
		private const uint ADDR_USER_BOOT_AREA_RX64M = 0xFF7F8000;
		private const int USER_BOOT_AREA_SIZE_RX21A = 16384;
		/// <summary>
		/// S2 records in RX64M files are placed at their address minus this base in
		/// vfOptionSettingData.
		/// </summary>
		private const uint ADDR_OPTION_SETTING_AREA_RX64M = 0x00120040;
		
		/// <summary>
		/// Size of both image buffers; the RX64M user boot checksum sums all of it, and a record
		/// offset at or past it throws inside a reader, which then returns false.
		/// </summary>
		private const int FIRMWARE_DATA_SIZE = 32768;
		
		/// <summary>
		/// Bounds on the whole S0 line; the minimum of 10 is a header with no text, such as
		/// S0030000FC.
		/// </summary>
		private const int HEADER_LINE_MAX_LEN = 70;
		private const int HEADER_LINE_MIN_LEN = 10;
		/// <summary>
		/// A 74-char line allows a count of at most 35, so at most 30 data bytes in an S3 record;
		/// 14 chars is an S3 or S7 record with no data.
		/// </summary>
		private const int DATA_LINE_MAX_SIZE = 74;
		private const int DATA_LINE_MIN_SIZE = 14;
		
		/// <summary>
		/// One-based positions for Strings.Mid: type at 1, count at 3, address at 5, and header
		/// text at 9 after the 2-byte S0 address.
		/// </summary>
		private const byte MOT_TYPE_POS = 1;
		private const byte MOT_COUNT_POS = 3;
		private const byte MOT_ADDRESS_POS = 5;
		private const byte MOT_HEADER_DATA_POS = 9;
		
		private const string REC_TYPE_HEADER_S0 = "S0";
		private const string REC_TYPE_DATA_S2 = "S2";
		private const string REC_TYPE_DATA_S3 = "S3";
		private const string REC_TYPE_COUNT_S5 = "S5";
		private const string REC_TYPE_TERMINATION_S7 = "S7";
		
		private const byte REC_ALL_COUNT_LEN = 1;                               // Record count "Nn" with 1 byte
		private const byte REC_ALL_COUNT_NUM_CHAR = 2 * REC_ALL_COUNT_LEN;      // two charactters to represent count value
		private const byte REC_ALL_CHECKSUM_NUM_CHAR = 2 * REC_ALL_COUNT_LEN;   // Record count "checksum" with 1 byte
		
		private const byte REC_S2_ADDR_LEN = 3;                                 // Address "Zz" with 3 bytes
		private const byte REC_S2_ADDR_NUM_CHAR = 6;
		/// <summary>
		/// S2 data starts after S, the type char, two count chars and six address chars.
		/// </summary>
		private const byte REC_S2_DATA_POS = 11;
		
		private const byte REC_S3_ADDR_LEN = 4;
		private const byte REC_S3_ADDR_NUM_CHAR = 8;
		/// <summary>
		/// S3 data starts after eight address chars; the S7 checksum sits at 13 because S7 carries
		/// no data.
		/// </summary>
		private const byte REC_S3_DATA_POS = 13;
		private const byte REC_S7_ADDR_LEN = 4;
		private const byte REC_S7_ADDR_NUM_CHAR = 8;
		private const byte REC_S7_CHECKSUM_POS = 13;
		
		/// <summary>
		/// Running sum of the current record's bytes, kept to its low 8 bits by fSumCalc and
		/// cleared by fResetSumCalc before each record.
		/// </summary>
		private uint vCheckSumU32;
		/// <summary>
		/// Receives exception details from catch blocks; validation failures go to vfMOTErrorHandle
		/// instead.
		/// </summary>
		private string vfStrErrorString;
		
		public string vfPathNameFileNameBin;
		public string vfPathNameFileName;
		/// <summary>
		/// Image indexed by address minus base, pre-filled with 0xFF by each data reader before
		/// parsing.
		/// </summary>
		public byte[] vfFirmwareData;
		/// <summary>
		/// One past the highest image byte written by S3 records; sets how many bytes the bin file
		/// gets.
		/// </summary>
		public int vfDataLength;
		/// <summary>
		/// 32-bit byte sum of the image, set by whichever reader ran.
		/// </summary>
		public uint vfUserBootChecksum;
		/// <summary>
		/// Message for the last validation failure; it is never cleared and is not set when a
		/// caught exception causes the false result.
		/// </summary>
		public string vfMOTErrorHandle;
		public bool vfFileBinGenEnabled;
		/// <summary>
		/// Value of the character after _B or _C in the header text, or 0xFF when no tag is found.
		/// </summary>
		public byte BoardFromHeaderMot;
		/// <summary>
		/// 0 when the header text holds _B, 1 for _C, 0xFF otherwise; it selects the data reader
		/// and must equal micro.
		/// </summary>
		public byte MicroFromFileName;
		
		/// <summary>
		/// Address of the first S3 record in an RX64M file; left unchanged when the file has none.
		/// </summary>
		public uint RX64M_Boot_Start_Address;
		/// <summary>
		/// Set by the caller to the expected value; it also indexes Board.micro_str for the
		/// mismatch message.
		/// </summary>
		public byte micro;

		/// <summary>
		/// Cursor for S2 data, filled only by the RX64M reader.
		/// </summary>
		public int vfDataLength_REC_S2;
		/// <summary>
		/// Not reset between loads, so bytes no S2 record writes keep earlier contents (zero on a
		/// new instance).
		/// </summary>
		public byte[] vfOptionSettingData = new byte[FIRMWARE_DATA_SIZE];
		
		public MOTHandle()
		{
			vfFirmwareData = new byte[FIRMWARE_DATA_SIZE];
			vfDataLength = 0;
			vfDataLength_REC_S2 = 0;
		}
		
		/// <summary>
		/// Returns true only when the header, the data for the tagged micro and, when enabled, the
		/// bin file all succeed.
		/// </summary>
		public bool MotHandleMain()
		{
			bool functionReturnValue = false;
			
			try
			{
				// Reset here because fMotReadHeader sets these only when it finds a tag, so a
				// header without one leaves 0xFF.
				BoardFromHeaderMot = 0xFF;
				MicroFromFileName = 0xFF;

				// File.Exists also returns false for a null path, so an unset path ends here.
				if (System.IO.File.Exists(vfPathNameFileName) == false) {
					vfMOTErrorHandle = "File does not exist - error";
					functionReturnValue = false;
					goto ExitHandler;
				}
				
				// Takes the last four characters and compares them upper-cased, so .mot and .MOT
				// both pass.
				if (Strings.UCase(Strings.Mid(vfPathNameFileName, Strings.Len(vfPathNameFileName) - 3, 4)) != ".MOT") {
					vfMOTErrorHandle = "The file is not a .mot - extension error";
					functionReturnValue = false;
					goto ExitHandler;
				}
				
				// The header must be read first because it sets MicroFromFileName, which picks the
				// reader below.
				if (fMotReadHeader(vfPathNameFileName) == false) {
					functionReturnValue = false;
					goto ExitHandler;
				}
				else if (MicroFromFileName == 0)
				{
					if (fMotReadDataRX21A(vfPathNameFileName) == false) {
						functionReturnValue = false;
						goto ExitHandler;
					}
				}
				else if (MicroFromFileName == 1)
				{
					if (fMotReadDataRX64M(vfPathNameFileName) == false) {
						functionReturnValue = false;
						goto ExitHandler;
					}
				}
				else {
					// Reached when no tag was found, which passes the header only if its count is
					// 6 or less or micro is 0xFF; vfMOTErrorHandle is not set on this path.
					functionReturnValue = false;
					goto ExitHandler;
				}
				
				if (vfFileBinGenEnabled)
				{
					// Runs after a data reader so vfDataLength and vfFirmwareData hold the newly
					// loaded image.
					if (fBinFileCreate(vfPathNameFileNameBin) == false)
					{
						vfMOTErrorHandle = "Bin file generation error - error";
						functionReturnValue = false;
						goto ExitHandler;
					}
				}
				
				functionReturnValue = true;
			}
			catch (Exception err)
			{
				// Exception details go only to the private vfStrErrorString.
				vfStrErrorString = "Error source: " + err.Source + "\r\n\r\nError StackTrace: " + err.StackTrace + "\r\n\r\nError Message: " + err.Message;
				functionReturnValue = false;
			}
			
			ExitHandler:;
			return functionReturnValue;
		}
		
		/// <summary>
		/// Checks the first line as an S0 record; the count, header text bytes and checksum follow
		/// the S-record rule, and the text is scanned for the board tag.
		/// </summary>
		private bool fMotReadHeader(string vPathNameFileMot)
		{
			System.IO.FileStream fsLocalMotFile = null;
			System.IO.StreamReader srLocalMotFile = null;
			string lineStr;
			bool functionReturnValue;
			
			try
			{
				fResetSumCalc();
				// FileShare.None locks the file while it is open; the finally closes both streams,
				// also when a goto leaves the try.
				fsLocalMotFile = new System.IO.FileStream(vPathNameFileMot, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
				srLocalMotFile = new System.IO.StreamReader(fsLocalMotFile);
				lineStr = srLocalMotFile.ReadLine();
				
				// Either bound failing rejects the line; | evaluates both sides.
				if (lineStr.Length > HEADER_LINE_MAX_LEN | lineStr.Length < HEADER_LINE_MIN_LEN)
				{
					vfMOTErrorHandle = "MOT header line has too chars - MOT file error";
					functionReturnValue = false;
					goto ExitHandler;
				}
				
				string line_temp_str = Strings.Mid(lineStr, MOT_TYPE_POS, 2);
				if (line_temp_str != REC_TYPE_HEADER_S0)
				{
					vfMOTErrorHandle = "MOT header type is unknown - MOT file error";
					functionReturnValue = false;
					goto ExitHandler;
				}

				// The count is the number of bytes after the count field. The line minus S, type
				// and count chars, halved, must equal it: S0030000FC has 10 chars, (10 − 4) / 2 =
				// 3. Dividing by 2.0 keeps an odd length from matching.
				line_temp_str = Strings.Mid(lineStr, MOT_COUNT_POS, REC_ALL_COUNT_NUM_CHAR);
				Byte lineCountU8 = Convert.ToByte(line_temp_str, 16);
				fSumCalc(lineCountU8);
				if (lineCountU8 != (Strings.Len(lineStr) - (REC_ALL_COUNT_NUM_CHAR * REC_ALL_COUNT_LEN) - (MOT_COUNT_POS - 1)) / 2.0)
				{
					vfMOTErrorHandle = "MOT header count is wrong - MOT file error";
					functionReturnValue = false;
					goto ExitHandler;
				}

				// The S0 address must be 0000; its bytes are zero, so leaving them out of the sum
				// changes nothing.
				line_temp_str = Strings.Mid(lineStr, MOT_ADDRESS_POS, 4);
				if (line_temp_str != "0000")
				{
					vfMOTErrorHandle = "MOT header address is wrong - MOT file error";
					functionReturnValue = false;
					goto ExitHandler;
				}

				// Hex chars of header text are count × 2 minus 4 address chars and 2 checksum
				// chars; count 0x0A gives 14 chars, 7 bytes. A count below 3 makes this negative,
				// Convert.ToByte throws and the catch returns false.
				Byte dataCountU8 = Convert.ToByte(lineCountU8 * 2 - (MOT_HEADER_DATA_POS - MOT_ADDRESS_POS) - REC_ALL_CHECKSUM_NUM_CHAR);
				char[] vDataChar;
				// Text is decoded only when the count exceeds 6; the array holds count − 3 chars,
				// the same 7 for count 0x0A.
				if (lineCountU8 > 6) {
					vDataChar = new char[(lineCountU8 - 4) + 1];
					line_temp_str = Strings.Mid(lineStr, MOT_HEADER_DATA_POS, dataCountU8);
					for (uint i = 0; i <= vDataChar.Length - 1; i++)
					{
						// Each decoded byte feeds the checksum and becomes one character of the
						// header text.
						string tempHexa = Strings.Mid(line_temp_str, (int)i * 2 + 1, 2);
						Byte tempDecimal = Convert.ToByte(tempHexa, 16);
						fSumCalc(tempDecimal);
						vDataChar[i] = Convert.ToChar(tempDecimal);
						// When the two previous chars are _B or _C, the digit value of the current
						// char sets the board, and the micro becomes 0 for B or 1 for C; a later
						// tag overwrites an earlier one. Text ending _C2 gives board 2, micro 1.
						if (i > 1) {
							if (Conversions.ToString(vDataChar[i - 2]) == "_" & Conversions.ToString(vDataChar[i - 1]) == "B")
							{
								BoardFromHeaderMot = (byte)Conversion.Val(vDataChar[i]);
								MicroFromFileName = 0;
							}
							else if (Conversions.ToString(vDataChar[i - 2]) == "_" & Conversions.ToString(vDataChar[i - 1]) == "C")
							{
								BoardFromHeaderMot = (byte)Conversion.Val(vDataChar[i]);
								MicroFromFileName = 1;
							}
						}
						
					}
					
					// Checked only when the text was decoded; compares the tag with the caller-set
					// micro.
					if (MicroFromFileName != micro)
					{
						vfMOTErrorHandle = "Bootloader not compatible with " + Board.micro_str[micro];
						functionReturnValue = false;
						goto ExitHandler;
					}
				}
				
				// The checksum follows the text at 9 + dataCountU8 and must equal fCheckSumCalc
				// over the count and text bytes.
				line_temp_str = Strings.Mid(lineStr, MOT_HEADER_DATA_POS + dataCountU8, 2);
				Byte chkSumU8 = Convert.ToByte(line_temp_str, 16);
				if (chkSumU8 != fCheckSumCalc())
				{
					vfMOTErrorHandle = "MOT header checksum is wrong - MOT file error";
					functionReturnValue = false;
					goto ExitHandler;
				}
				
				functionReturnValue = true;
			}
			catch (Exception err)
			{
				vfStrErrorString = "Error source: " + err.Source + "\r\n\r\nError StackTrace: " + err.StackTrace + "\r\n\r\nError Message: " + err.Message;
				functionReturnValue = false;
			}
			finally
			{
				if (Information.IsNothing(srLocalMotFile) == false)
				{
					srLocalMotFile.Close();
				}
				
				if (Information.IsNothing(fsLocalMotFile) == false)
				{
					fsLocalMotFile.Close();
				}
			}
			
			ExitHandler:;
			return functionReturnValue;
		}
		
		/// <summary>
		/// Loads S3 records relative to the RX21A base, requires an S7 record as the last line,
		/// then sums the first 16384 image bytes.
		/// </summary>
		private bool fMotReadDataRX21A(string vPathNameFileMot)
		{
			System.IO.FileStream fsLocalMotFile = null;
			System.IO.StreamReader srLocalMotFile = null;
			// Holds the address bytes in reversed order for BitConverter.
			byte[] vTempAddress = new byte[4];
			bool functionReturnValue;
			bool doneBool;
			bool reSDoneBool;
			
			int line_count_int;
			string lineStr;
			
			try
			{
				doneBool = false;
				reSDoneBool = false;
				vfDataLength = 0;
				
				// The header counts as the first line; the counter numbers lines in error
				// messages.
				line_count_int = 1;
				// Pre-fill with 0xFF so that bytes no record covers read as erased flash, both in
				// the checksum and in the bin file.
				for (uint i = 0; i <= FIRMWARE_DATA_SIZE - 1; i++)
				{
					vfFirmwareData[(int)i] = 0xFF;
				}
				
				fsLocalMotFile = new System.IO.FileStream(vPathNameFileMot, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
				srLocalMotFile = new System.IO.StreamReader(fsLocalMotFile);
				// Peek returns −1 at end of stream. The first pass only reads and discards the
				// header, and doneBool marks it done.
				while (srLocalMotFile.Peek() > -1) {
					if (doneBool) {
						lineStr = srLocalMotFile.ReadLine();
						line_count_int = line_count_int + 1;
						// Any line after S7 is rejected, so S7 must be last.
						if (reSDoneBool)
						{
							vfMOTErrorHandle = "MOT file can not have another line - MOT file error";
							functionReturnValue = false;
							goto ExitHandler;
						}

						fResetSumCalc();
						if (lineStr.Length > DATA_LINE_MAX_SIZE | lineStr.Length < DATA_LINE_MIN_SIZE)
						{
							vfMOTErrorHandle = "MOT data line has too chars - MOT file error! Line: " + line_count_int;
							functionReturnValue = false;
							goto ExitHandler;
						}

						string line_temp_str = Strings.Mid(lineStr, MOT_TYPE_POS, 2);
						// S7 sets reSDoneBool and then passes the same count, address and checksum
						// checks as an S3 with no data; S5 and every other type end with false.
						if (line_temp_str != REC_TYPE_DATA_S3)
						{
							if (line_temp_str == REC_TYPE_TERMINATION_S7)
							{
								reSDoneBool = true;
							}
							else if (line_temp_str == REC_TYPE_COUNT_S5)
							{
								vfMOTErrorHandle = "MOT data type is unexpected - MOT file error! Line: " + line_count_int;
								functionReturnValue = false;
								goto ExitHandler;
							}
							else
							{
								vfMOTErrorHandle = "MOT data type is unknown - MOT file error! Line: " + line_count_int;
								functionReturnValue = false;
								goto ExitHandler;
							}
						}
						
						line_temp_str = Strings.Mid(lineStr, MOT_COUNT_POS, REC_ALL_COUNT_NUM_CHAR);
						Byte lineCountU8 = Convert.ToByte(line_temp_str, 16);
						fSumCalc(lineCountU8);
						// An S3 with 16 data bytes has count 0x15 = 4 address + 16 data + 1
						// checksum and length 46, and (46 − 4) / 2 = 21.
						if (lineCountU8 != (Strings.Len(lineStr) - (REC_ALL_COUNT_NUM_CHAR * REC_ALL_COUNT_LEN) - (MOT_COUNT_POS - 1)) / 2.0)
						{
							vfMOTErrorHandle = "MOT data count is wrong - MOT file error! Line: " + line_count_int;
							functionReturnValue = false;
							goto ExitHandler;
						}
						
						line_temp_str = Strings.Mid(lineStr, MOT_ADDRESS_POS, 8);
						// Address bytes are read most significant first and stored reversed, so on
						// a little-endian machine ToUInt32 gives the value: FF7FC010 becomes
						// 0xFF7FC010.
						for (uint i = 0; i <= 3; i++)
						{
							string tempHexa = Strings.Mid(line_temp_str, (int)i * 2 + 1, 2);
							vTempAddress[(int)(3 - i)] = Convert.ToByte(tempHexa, 16);
							fSumCalc(vTempAddress[(int)(3 - i)]);
						}
						
						uint addressU32 = BitConverter.ToUInt32(vTempAddress, 0);
						// An address below the base would give a negative offset, so it is
						// rejected; this applies to the S7 address too.
						if (addressU32 < ADDR_USER_BOOT_AREA_RX21A)
						{
							vfMOTErrorHandle = "MOT data address is wrong - MOT file error! Line: " + line_count_int;
							functionReturnValue = false;
							goto ExitHandler;
						}

						int indexMot = (int)(addressU32 - ADDR_USER_BOOT_AREA_RX21A);
						// lineDataCountU8 counts hex chars after the count field; minus 8 address
						// and 2 checksum chars leaves the data chars, so count 0x15 gives 42 − 10
						// = 32 chars, 16 bytes.
						Byte lineDataCountU8 = Convert.ToByte(lineCountU8 * 2);
						Byte len_line = Convert.ToByte(lineDataCountU8 - (REC_S3_ADDR_NUM_CHAR + REC_ALL_CHECKSUM_NUM_CHAR));
						if (lineDataCountU8 > (REC_S3_ADDR_NUM_CHAR + REC_ALL_CHECKSUM_NUM_CHAR))
						{
							line_temp_str = Strings.Mid(lineStr, REC_S3_DATA_POS, len_line);
							// A record may not start below the end of data already written, so
							// records must come in rising, non-overlapping order. After data up to
							// index 16, a record at index 8 fails, and one at 32 leaves 16–31 as
							// 0xFF.
							if (vfDataLength > indexMot)
							{
								vfMOTErrorHandle = "MOT data index - MOT file error! Line: " + line_count_int;
								functionReturnValue = false;
								goto ExitHandler;
							}
							// vfDataLength ends as one past the highest byte written, which sets
							// how many bytes are programmed and the bin file covers.
							vfDataLength = indexMot;
							
							// Index of the last data byte: 32 chars give 32 / 2 − 1 = 15, so i
							// runs 0 to 15. An offset past the 32768-byte buffer throws and the
							// catch returns false.
							uint Gbl_j_u32 = (uint)Math.Round(len_line / 2 - 1.0);
							for (uint i = 0; i <= Gbl_j_u32; i++)
							{
								string tempHexa = Strings.Mid(line_temp_str, (int)i * 2 + 1, 2);
								vfFirmwareData[vfDataLength] = Convert.ToByte(tempHexa, 16);
								fSumCalc(vfFirmwareData[vfDataLength]);
								vfDataLength = vfDataLength + 1;
							}
						}
						
						// The checksum sits right after the data; with no data, as in S7, it is at
						// 13.
						line_temp_str = Strings.Mid(lineStr, REC_S3_DATA_POS + len_line, 2);
						Byte chkSumU8 = Convert.ToByte(line_temp_str, 16);
						if (chkSumU8 != fCheckSumCalc())
						{
							vfMOTErrorHandle = "MOT data checksum is wrong - MOT file error! Line: " + line_count_int;
							functionReturnValue = false;
							goto ExitHandler;
						}
					}
					else
					{
						lineStr = srLocalMotFile.ReadLine();
						doneBool = true;
					}
				}

				// Reaching end of file without S7 fails even when every record was valid.
				if (reSDoneBool == false)
				{
					vfMOTErrorHandle = "MOT file does not have a termiantion line - error";
					functionReturnValue = false;
					goto ExitHandler;
				}
				
				// Only the RX21A boot area size is summed, though the buffer holds 32768 bytes.
				vfUserBootChecksum = fUserBootChecksum(USER_BOOT_AREA_SIZE_RX21A);
				functionReturnValue = true;
			}
			catch (Exception err)
			{
				vfStrErrorString = "Error source: " + err.Source + "\r\n\r\nError StackTrace: " + err.StackTrace + "\r\n\r\nError Message: " + err.Message;
				functionReturnValue = false;
			}
			finally
			{
				if (Information.IsNothing(srLocalMotFile) == false)
				{
					srLocalMotFile.Close();
				}
				
				if (Information.IsNothing(fsLocalMotFile) == false)
				{
					fsLocalMotFile.Close();
				}
			}
			
			ExitHandler:;
			return functionReturnValue;
		}
		
		/// <summary>
		/// This works like the RX21A reader but also accepts S2 records. S3 data is placed relative
		/// to ADDR_USER_BOOT_AREA_RX64M. S2 data is placed in vfOptionSettingData relative to
		/// ADDR_OPTION_SETTING_AREA_RX64M, with its own cursor vfDataLength_REC_S2.
		/// </summary>
		private bool fMotReadDataRX64M(string vPathNameFileMot)
		{
			System.IO.FileStream fsLocalMotFile = null;
			System.IO.StreamReader srLocalMotFile = null;
			byte[] vTempAddress = new byte[4];
			bool functionReturnValue;
			bool doneBool;
			bool reSDoneBool;
			
			int line_count_int;
			string lineStr;
			
			try
			{
				doneBool = false;
				reSDoneBool = false;
				vfDataLength = 0;
				vfDataLength_REC_S2 = 0;
				
				line_count_int = 1;
				for (uint i = 0; i <= FIRMWARE_DATA_SIZE - 1; i++)
				{
					vfFirmwareData[(int)i] = 0xFF;
				}
				
				fsLocalMotFile = new System.IO.FileStream(vPathNameFileMot, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
				srLocalMotFile = new System.IO.StreamReader(fsLocalMotFile);
				
				// addrFlag keeps only the first S3 address in RX64M_Boot_Start_Address. len_line
				// lives outside the loop and is set only by the S3 and S2 branches.
				bool addrFlag = false;
				int indexMot = 0;
				int indexMotS2 = 0;
				Byte len_line = 0;
				while (srLocalMotFile.Peek() > -1) {
					if (doneBool) {
						lineStr = srLocalMotFile.ReadLine();
						line_count_int = line_count_int + 1;
						if (reSDoneBool)
						{
							vfMOTErrorHandle = "MOT file can not have another line - MOT file error";
							functionReturnValue = false;
							goto ExitHandler;
						}

						fResetSumCalc();
						if (lineStr.Length > DATA_LINE_MAX_SIZE | lineStr.Length < DATA_LINE_MIN_SIZE)
						{
							vfMOTErrorHandle = "MOT data line has too chars - MOT file error! Line: " + line_count_int;
							functionReturnValue = false;
							goto ExitHandler;
						}

						string line_temp_str = Strings.Mid(lineStr, MOT_TYPE_POS, 2);
						string type_record_str = line_temp_str;
						// & evaluates both comparisons; a type that is neither S3 nor S2 must be
						// S7 or the line is rejected.
						if (line_temp_str != REC_TYPE_DATA_S3 & line_temp_str != REC_TYPE_DATA_S2)
						{
							if (line_temp_str == REC_TYPE_TERMINATION_S7)
							{
								reSDoneBool = true;
							}
							else if (line_temp_str == REC_TYPE_COUNT_S5)
							{
								vfMOTErrorHandle = "MOT data type is unexpected - MOT file error! Line: " + line_count_int;
								functionReturnValue = false;
								goto ExitHandler;
							}
							else
							{
								vfMOTErrorHandle = "MOT data type is unknown - MOT file error! Line: " + line_count_int;
								functionReturnValue = false;
								goto ExitHandler;
							}
						}
						
						line_temp_str = Strings.Mid(lineStr, MOT_COUNT_POS, REC_ALL_COUNT_NUM_CHAR);
						Byte lineCountU8 = Convert.ToByte(line_temp_str, 16);
						fSumCalc(lineCountU8);
						if (lineCountU8 != (Strings.Len(lineStr) - (REC_ALL_COUNT_NUM_CHAR * REC_ALL_COUNT_LEN) - (MOT_COUNT_POS - 1)) / 2.0)
						{
							vfMOTErrorHandle = "MOT data count is wrong - MOT file error! Line: " + line_count_int;
							functionReturnValue = false;
							goto ExitHandler;
						}
						
						// Get Address and Index
						if (type_record_str == REC_TYPE_DATA_S3) // 32bits address
						{
							line_temp_str = Strings.Mid(lineStr, MOT_ADDRESS_POS, 8);
							for (uint i = 0; i <= 3; i++)
							{
								string tempHexa = Strings.Mid(line_temp_str, (int)i * 2 + 1, 2);
								vTempAddress[(int)(3 - i)] = Convert.ToByte(tempHexa, 16);
								fSumCalc(vTempAddress[(int)(3 - i)]);
							}
							
							uint addressU32 = BitConverter.ToUInt32(vTempAddress, 0);
							if (addressU32 < ADDR_USER_BOOT_AREA_RX64M)
							{
								vfMOTErrorHandle = "MOT data address is wrong - MOT file error! Line: " + line_count_int;
								functionReturnValue = false;
								goto ExitHandler;
							}
							
							if (addrFlag == false) {
								RX64M_Boot_Start_Address = addressU32;
								addrFlag = true;
							}
							
							indexMot = (int)(addressU32 - ADDR_USER_BOOT_AREA_RX64M);
						}
						else if (type_record_str == REC_TYPE_DATA_S2) // 24bits address
						{
							line_temp_str = Strings.Mid(lineStr, MOT_ADDRESS_POS, 6);
							// Clears the top byte an earlier S3 or S7 address left, so the 24-bit
							// address is zero-extended: 120040 gives 0x00120040, index 0.
							vTempAddress[3] = 0;
							for (uint i = 0; i <= 2; i++)
							{
								string tempHexa = Strings.Mid(line_temp_str, (int)i * 2 + 1, 2);
								vTempAddress[(int)(2 - i)] = Convert.ToByte(tempHexa, 16);
								fSumCalc(vTempAddress[(int)(2 - i)]);
							}
							
							uint addressU32 = BitConverter.ToUInt32(vTempAddress, 0);
							// S2 addresses below the option setting base are rejected.
							if (addressU32 < ADDR_OPTION_SETTING_AREA_RX64M)
							{
								vfMOTErrorHandle = "MOT data address is wrong - MOT file error! Line: " + line_count_int;
								functionReturnValue = false;
								goto ExitHandler;
							}
							
							indexMotS2 = (int)(addressU32 - ADDR_OPTION_SETTING_AREA_RX64M);
						}
						else if (type_record_str == REC_TYPE_TERMINATION_S7) // 32 bits address
						{
							// The S7 address is checked against the boot area base, as S3
							// addresses are.
							line_temp_str = Strings.Mid(lineStr, MOT_ADDRESS_POS, 8);
							for (uint i = 0; i <= 3; i++)
							{
								string tempHexa = Strings.Mid(line_temp_str, (int)i * 2 + 1, 2);
								vTempAddress[(int)(3 - i)] = Convert.ToByte(tempHexa, 16);
								fSumCalc(vTempAddress[(int)(3 - i)]);
							}
							
							uint addressU32 = BitConverter.ToUInt32(vTempAddress, 0);
							if (addressU32 < ADDR_USER_BOOT_AREA_RX64M)
							{
								vfMOTErrorHandle = "MOT data address is wrong - MOT file error! Line: " + line_count_int;
								functionReturnValue = false;
								goto ExitHandler;
							}
							
							indexMot = (int)(addressU32 - ADDR_USER_BOOT_AREA_RX64M);
						}

						// S3 data goes to vfFirmwareData through vfDataLength under the same rules
						// as the RX21A reader.
						if (type_record_str == REC_TYPE_DATA_S3)
						{
							// 32 bits address
							Byte lineDataCountU8 = Convert.ToByte(lineCountU8 * 2);
							len_line = Convert.ToByte(lineDataCountU8 - (REC_S3_ADDR_NUM_CHAR + REC_ALL_CHECKSUM_NUM_CHAR));
							if (lineDataCountU8 > (REC_S3_ADDR_NUM_CHAR + REC_ALL_CHECKSUM_NUM_CHAR))
							{
								line_temp_str = Strings.Mid(lineStr, REC_S3_DATA_POS, len_line);
								if (vfDataLength > indexMot)
								{
									vfMOTErrorHandle = "MOT data index - MOT file error! Line: " + line_count_int;
									functionReturnValue = false;
									goto ExitHandler;
								}
								vfDataLength = indexMot;
								
								uint Gbl_j_u32 = (uint)Math.Round(len_line / 2 - 1.0);
								for (uint i = 0; i <= Gbl_j_u32; i++)
								{
									string tempHexa = Strings.Mid(line_temp_str, (int)i * 2 + 1, 2);
									vfFirmwareData[vfDataLength] = Convert.ToByte(tempHexa, 16);
									fSumCalc(vfFirmwareData[vfDataLength]);
									vfDataLength = vfDataLength + 1;
								}
							}
						}
						else if (type_record_str == REC_TYPE_DATA_S2)
						{
							// 24 bits address
							Byte lineDataCountU8 = Convert.ToByte(lineCountU8 * 2);
							// S2 has 6 address chars, so data chars are count × 2 − 8; count 0x08
							// gives 8 chars, 4 bytes.
							len_line = Convert.ToByte(lineDataCountU8 - (REC_S2_ADDR_NUM_CHAR + REC_ALL_CHECKSUM_NUM_CHAR));
							if (lineDataCountU8 > (REC_S2_ADDR_NUM_CHAR + REC_ALL_CHECKSUM_NUM_CHAR))
							{
								line_temp_str = Strings.Mid(lineStr, REC_S2_DATA_POS, len_line);
								// S2 records keep their own rising-order rule, separate from the
								// S3 cursor.
								if (vfDataLength_REC_S2 > indexMotS2)
								{
									vfMOTErrorHandle = "MOT data index - MOT file error! Line: " + line_count_int;
									functionReturnValue = false;
									goto ExitHandler;
								}
								vfDataLength_REC_S2 = indexMotS2;
								
								uint Gbl_j_u32 = (uint)Math.Round(len_line / 2 - 1.0);
								for (uint i = 0; i <= Gbl_j_u32; i++)
								{
									string tempHexa = Strings.Mid(line_temp_str, (int)i * 2 + 1, 2);
									vfOptionSettingData[vfDataLength_REC_S2] = Convert.ToByte(tempHexa, 16);
									fSumCalc(vfOptionSettingData[vfDataLength_REC_S2]);
									vfDataLength_REC_S2 = vfDataLength_REC_S2 + 1;
								}
							}
						}
						
						if (type_record_str == REC_TYPE_DATA_S3)
						{
							line_temp_str = Strings.Mid(lineStr, REC_S3_DATA_POS + len_line, 2);
						}
						else if (type_record_str == REC_TYPE_DATA_S2)
						{
							line_temp_str = Strings.Mid(lineStr, REC_S2_DATA_POS + len_line, 2);
						}
						else if (type_record_str == REC_TYPE_TERMINATION_S7)
						{
							// The S7 checksum is at a fixed position because S7 carries no data.
							line_temp_str = Strings.Mid(lineStr, REC_S7_CHECKSUM_POS, 2);
						}
						
						Byte chkSumU8 = Convert.ToByte(line_temp_str, 16);
						if (chkSumU8 != fCheckSumCalc())
						{
							vfMOTErrorHandle = "MOT data checksum is wrong - MOT file error! Line: " + line_count_int;
							functionReturnValue = false;
							goto ExitHandler;
						}
					}
					else
					{
						lineStr = srLocalMotFile.ReadLine();
						doneBool = true;
					}
				}

				if (reSDoneBool == false)
				{
					vfMOTErrorHandle = "MOT file does not have a termiantion line - error";
					functionReturnValue = false;
					goto ExitHandler;
				}
				
				// Sums the whole 32768-byte image for RX64M; S2 option data is not included.
				vfUserBootChecksum = fUserBootChecksum(FIRMWARE_DATA_SIZE);
				functionReturnValue = true;
			}
			catch (Exception err)
			{
				vfStrErrorString = "Error source: " + err.Source + "\r\n\r\nError StackTrace: " + err.StackTrace + "\r\n\r\nError Message: " + err.Message;
				functionReturnValue = false;
			}
			finally
			{
				if (Information.IsNothing(srLocalMotFile) == false)
				{
					srLocalMotFile.Close();
				}
				
				if (Information.IsNothing(fsLocalMotFile) == false)
				{
					fsLocalMotFile.Close();
				}
			}
			
			ExitHandler:;
			return functionReturnValue;
		}
		
		/// <summary>
		/// Adds a byte and keeps only the low 8 bits: 0xF0 + 0x20 = 0x110 becomes 0x10.
		/// </summary>
		private void fSumCalc(byte aNewByte)
		{
			try
			{
				vCheckSumU32 = vCheckSumU32 + aNewByte;
				vCheckSumU32 = vCheckSumU32 & 0xFF;
			}
			catch (Exception err)
			{
				vfStrErrorString = "Class name: FSMBoot" + "\r\n\r\nError source: " + err.Source + "\r\n\r\nError StackTrace: " + err.StackTrace + "\r\n\r\nError Message: " + err.Message;
				Interaction.MsgBox(vfStrErrorString);
			}
		}
		
		private void fResetSumCalc()
		{
			try
			{
				vCheckSumU32 = 0;
			}
			catch (Exception err)
			{
				vfStrErrorString = "Class name: FSMBoot" + "\r\n\r\nError source: " + err.Source + "\r\n\r\nError StackTrace: " + err.StackTrace + "\r\n\r\nError Message: " + err.Message;
				Interaction.MsgBox(vfStrErrorString);
			}
		}
		
		/// <summary>
		/// Ones' complement of the low byte of the sum: count 0x03 with a zero address gives 0x03 ^
		/// 0xFF = 0xFC.
		/// </summary>
		private byte fCheckSumCalc()
		{
			try
			{
				byte[] temp = new byte[4];
				temp = BitConverter.GetBytes(vCheckSumU32);
				return Convert.ToByte(temp[0] ^ 0xFF);
			}
			catch (Exception err)
			{
				vfStrErrorString = "Class name: FSMBoot" + "\r\n\r\nError source: " + err.Source + "\r\n\r\nError StackTrace: " + err.StackTrace + "\r\n\r\nError Message: " + err.Message;
				Interaction.MsgBox(vfStrErrorString);
				return 0;
			}
		}
		
		/// <summary>
		/// Writes the first vfDataLength image bytes; S2 option data is not written.
		/// </summary>
		private bool fBinFileCreate(string vPathNameFileBin)
		{
			System.IO.FileStream fsLocalBinFile = null;
			bool functionReturnValue;
			
			try
			{
				// FileMode.Create overwrites an existing file.
				fsLocalBinFile = new System.IO.FileStream(vPathNameFileBin, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
				
				// checked makes a vfDataLength of 0 throw OverflowException, so an image with no
				// data returns false.
				for (uint i = 0; i <= checked((uint)(vfDataLength - 1)); i++)
				{
					fsLocalBinFile.WriteByte(vfFirmwareData[(int)i]);
				}
				
				functionReturnValue = true;
			}
			catch (Exception err)
			{
				vfStrErrorString = "Error source: " + err.Source + "\r\n\r\nError StackTrace: " + err.StackTrace + "\r\n\r\nError Message: " + err.Message;
				functionReturnValue = false;
			}
			finally
			{
				if (Information.IsNothing(fsLocalBinFile) == false)
				{
					fsLocalBinFile.Close();
				}
			}
			
			return functionReturnValue;
		}
		
		/// <summary>
		/// This is a plain 32-bit sum of the user boot area, areaSize bytes from its start: the image
		/// with 0xFF for the erased flash that no record covers, as the device sums the area.
		/// </summary>
		private uint fUserBootChecksum(int areaSize)
		{
			// The largest sum, 32768 × 255 = 0x7F8000, fits in a uint; an all-erased RX21A area
			// sums to 16384 × 255 = 0x3FC000.
			uint chkSumU32;
			try
			{
				chkSumU32 = 0;
				for (uint i = 0; i <= areaSize - 1; i++)
				{
					chkSumU32 = chkSumU32 + vfFirmwareData[(int)i];
				}
				
				return chkSumU32;
			}
			catch (Exception err)
			{
				vfStrErrorString = "Error source: " + err.Source + "\r\n\r\nError StackTrace: " + err.StackTrace + "\r\n\r\nError Message: " + err.Message;
				return 0;
			}
		}
	}
}
