/*
 * Drives an FTDI X-series USB bridge through the FTD2XX_NET wrapper, and a System.IO.Ports serial
 * port, for a board attached to it. Discovery finds the device whose COM name equals vfComPort
 * (sFTDIGetDevices) or, when COM_Fixed is set, opens the location id in FTDI_LocID
 * (FTDI_Open_Com_Direct). Either way it stores FTDI_LocID, vfStrCOMport, the description and
 * FTDIConfigured in fields that later calls read. The public operations (card detection, EEPROM
 * rewrite, CBUS pin control) open the single FTDI_Obj handle through that discovery when it is not
 * already open, do their work and close it before a true return. CBUS outputs are built in the
 * cached CB_state byte by PinsSet and pushed to the chip in CBUS bit-bang mode. Failures leave
 * text in vfCOMErrorHandle, exceptions raise a message box, and timing lines go to the Stampa
 * delegate.
 */
using System;
using FTD2XX_NET;
using System.IO.Ports;


using Microsoft.VisualBasic;
using System.Collections.Generic;
using System.Diagnostics;


namespace M5FlashLib {
	/// <summary>
	/// One instance owns one FTDI handle and one SerialPort and keeps discovery results, pin state
	/// and error text in instance fields. Results therefore depend on call order: discovery must
	/// fill FTDI_LocID and vfStrCOMport before the pin and EEPROM routines rely on them.
	/// </summary>
	public class COMHandle {

		public const string Name = "COMHandle";

		/// <summary>
		/// Messages indexed by the byte codes that sFTDIGetDevices and FTDI_Open_Com_Direct return;
		/// position n pairs with the cf_ code of value n (0 is cf_WAIT_LIST, 1 is cf_OK, 9 is
		/// cf_ERR_COMPORT). Callers test the code against Length before indexing, so a new code
		/// needs an entry added at the same position.
		/// </summary>
		public string[] ca_ErrorConn = {/*0*/ "IDLE"
											,/*1*/ "OK"
											,/*2*/ "Device not selected"
											,/*3*/ "FTDI chip GetNumberOfDevices() error"
											,/*4*/ "No FTDI X Series chip connected"
											,/*5*/ "FTDI chip GetDeviceList() error"
											,/*6*/ "FTDI chip vfLocalIDDevice() error"
											,/*7*/ "FTDI chip no usb device connected error"
											,/*8*/ "FTDI chip local id error"
											,/*9*/ "FTDI chip COM port error" };

		/// <summary>
		/// Size used for the SerialPort read and write buffers and for afByteSerialBuffer;
		/// fSerialRead refuses a pending count of 8192 bytes or more instead of reading it.
		/// </summary>
		const int cfMaxBufferSizeSerialPort = 8192;
		const int cfWAITSTATEWRITECOM = 1;
		/// <summary>
		/// Number of slots allocated for GetDeviceList results; the scans index this array by
		/// device number up to the count GetNumberOfDevices reports.
		/// </summary>
		const ushort cfMAXFTDIDevice = 30;

		// List of waiting state for the function sFTDIGetDevices
		public const ushort cfNOWAITSTATEFORLIST = 0;

		/// <summary>
		/// Baud rate in hundreds. NewBaudRateCom multiplies NewBaudRateValue by 100, so this
		/// default 0xC0 (192) gives 19200 baud.
		/// </summary>
		const ushort cfINQ_BR_19200 = 0xC0;

		//eeprom variable
		const ushort cfEE_CS_Init = 0xAAAA;
		/// <summary>
		/// Word address of the EEPROM checksum (0x7F, word 127). sFTDIEEPROMConn reads words 0 to
		/// 126 below it, fEEPromCheckSumCalc stops before it, and the new checksum is written here
		/// after every data word.
		/// </summary>
		const ushort cfEE_CS_Loc = 0x7F;
		/// <summary>
		/// Together with cfEE_Data_Landed this makes the checksum skip words 0x12 to 0x3F: after
		/// word 0x11 is folded in, the index moves straight to 0x40.
		/// </summary>
		const ushort cfEE_Data_Jump = 0x12;
		const ushort cfEE_Data_Landed = 0x40;
		/// <summary>
		/// Word addresses in the 128-word EEPROM image. 0x04 holds a power byte (high) and a
		/// configuration byte (low). 0x05 holds the per-line bits tested with the cf_DPC_ masks.
		/// 0x07 to 0x09 are descriptor words (high byte a length in bytes, low byte a byte
		/// address). 0x0D and 0x0E hold the CBUS mode bytes, two per word.
		/// </summary>
		const ushort cfEE_MaxPower_ConfDescVal_Add = 0x04;
		const ushort cfEE_PerCtrl_Add = 0x05;
		const ushort cfEE_ManDesc_Add = 0x07;
		const ushort cfEE_ProdDesc_Add = 0x08;
		const ushort cfEE_SerNumbDesc_Add = 0x09;
		const ushort cfEE_CBUS01_Add = 0x0D;
		const ushort cfEE_CBUS23_Add = 0x0E;
		/// <summary>
		/// Word where the rebuilt manufacturer string starts. Descriptors point at strings by byte
		/// address, so this word is referenced as 0x50 &lt;&lt; 1 = 0xA0.
		/// </summary>
		const ushort cfEE_Manufacturer_Add = 0x50;
		const ushort cfEE_Product_Add = 0x55;

		/// <summary>
		/// CBUS mode byte that sFTDIConnection requires in each of the four CBUS bytes.
		/// cf_GPIOModeWord packs it into both bytes of a word (0x0808), so one EEPROM write sets a
		/// CBUS pair.
		/// </summary>
		const byte cf_GPIOMode = 0x08;
		const ushort cf_GPIOModeLo = 0x0008;
		const ushort cf_GPIOModeHi = 0x0800;
		const ushort cf_GPIOModeWord = 0x0808;

		//variable for the return value after verify the connection and can be used 
		//in the print of the form
		const byte cf_WAIT_LIST = 0;
		/// <summary>
		/// Return codes of the discovery methods; each value is also an index into ca_ErrorConn.
		/// cf_WAIT_LIST (0) means a polling call has not yet reached its wait count.
		/// </summary>
		const byte cf_OK = 1;
		const byte cf_ERR_DEV = 2;
		const byte cf_ERR_CON = 3;
		const byte cf_ERR_FTDI = 4;
		const byte cf_ERR_LIST = 5;
		const byte cf_ERR_SER = 6;
		const byte cf_ERR_NOUSB = 7;
		const byte cf_ERR_LOCID = 8;
		const byte cf_ERR_COMPORT = 9;

		//variable for the control pin
		const byte cf_PC7_Pin = 0x01;
		/// <summary>
		/// Bit of each controlled CBUS line in the low nibble of the pin byte: PC7 is bit 0, MD bit
		/// 1, RES_2 bit 2 and RES_1 bit 3. PinsSet, sFTDIPinsSet, sFTDICBusCtrl and the mask
		/// helpers all switch on these values.
		/// </summary>
		const byte cf_MD_Pin = 0x02;
		const byte cf_RES_2_Pin = 0x04;
		const byte cf_RES_1_Pin = 0X08;
		const byte cf_CBUSLo = 0x00;
		const byte cf_CBUSHi = 0x01;
		/// <summary>
		/// Mode argument that selects CBUS bit-bang in SetBitMode. In that mode the value byte
		/// carries directions in its upper nibble and levels in its lower nibble, so
		/// cf_CBUSMaskCBusOut (0xF0) makes all four lines outputs.
		/// </summary>
		const byte cf_CBUSBitBangMode = 0x20;
		const byte cf_CBUSMaskCBusOut = 0xf0;

		/// <summary>
		/// Bits of the modem status byte from GetModemStatus for the four input lines that identify
		/// the card.
		/// </summary>
		const byte cf_RI = 0x40; //pin 14 on db9 port
		const byte cf_DSR = 0x20; //pin 10 on db9 port
		const byte cf_DCD = 0x80; //pin 5 on db9 port
		const byte cf_CTS = 0x10; //pin 12 on db9 port

		//variable for card identification
		const ushort cf_DPC_SN = 0x8;
		/// <summary>
		/// Bits of EEPROM word 0x05 paired with the modem lines above. A set bit flips how the
		/// matching pin level counts in fGetModemStatus and fCardDetectUnpr, and a clear bit adds
		/// the line to the number in fCardDetect. cf_DPC_SN (bit 3) is the serial-number bit that
		/// sFTDIConnection requires clear.
		/// </summary>
		const ushort cf_DPC_RI = 0x8000;
		const ushort cf_DPC_DSR = 0x2000;
		const ushort cf_DPC_DCD = 0x4000;
		const ushort cf_DPC_CTS = 0x0800;

		/// <summary>
		/// Bits of the 4-bit card number (0 to 15) stored in Board.BoardConnected; each input line
		/// contributes one bit.
		/// </summary>
		const ushort cf_BIT_RI = 0x01;
		const ushort cf_BIT_DSR = 0x02;
		const ushort cf_BIT_DCD = 0x04;
		const ushort cf_BIT_CTS = 0x08;

		//mask for string LenStart and Len value
		const ushort cf_StartString = 0x0300;
		/// <summary>
		/// Number of words cleared from 0x50 before the strings are rebuilt: 0x2C words cover 0x50
		/// to 0x7B, stopping short of the checksum at 0x7F.
		/// </summary>
		const ushort cf_StringDescLen = 0x2C;
		/// <summary>
		/// Cap, in words, on the rebuilt manufacturer string; cf_ProductLen below caps the product
		/// string the same way.
		/// </summary>
		const ushort cf_ManufLen = 0x11;
		const string cf_Manufacturer = "MELMEMEX";
		const ushort cf_ProductLen = 0x12;
		/// <summary>
		/// Capacity of the buffer that holds the existing serial-number characters while the string
		/// area is cleared and rebuilt.
		/// </summary>
		const ushort cf_SerNumbLen = 9;

		/// <summary>
		/// Baud rate divided by 100 that NewBaudRateCom applies to the open port.
		/// </summary>
		public ushort NewBaudRateValue = cfINQ_BR_19200;
		int vfIntBufferStart = 0;
		int vfIntBufferEnd = 0;

		/// <summary>
		/// COM name reported by GetCOMPort during the last discovery or scan; the operations copy
		/// it to vfCOMProgressHandle.
		/// </summary>
		public string vfStrCOMport = "";
		/// <summary>
		/// Set true only by fBolOpenPort after Open succeeds; cleared at the start of each FTDI
		/// operation and by sCloseSerialPort.
		/// </summary>
		public bool vfBolConnOpen = false;



		/// <summary>
		/// The one SerialPort used by the serial region. sKillSerialPort sets it to null, after
		/// which the null checks in the serial methods skip their work or return false.
		/// </summary>
		private SerialPort _vfObjSerial = new SerialPort();
		private SerialPort vfObjSerial {
			get { return _vfObjSerial; }
			set { _vfObjSerial = value; }
		}

		/// <summary>
		/// COM name the caller wants to use. sFTDIGetDevices accepts only the X-series device whose
		/// GetCOMPort result equals it exactly. The connection and card-detection routines fail
		/// with "COM not selected" when it is null or empty.
		/// </summary>
		public string vfComPort = null;
		/// <summary>
		/// Receive buffer that fSerialRead clears and refills on each call; only as many leading
		/// bytes as its return value are valid.
		/// </summary>
		public byte[] afByteSerialBuffer = new byte[cfMaxBufferSizeSerialPort];


		//FTDI variable
		public string vfFTDICBusConfig = "";
		public uint SelCOMDeviceID = default;
		/// <summary>
		/// Serial number of the matched device, copied by sFTDIGetDevices from the device list
		/// node.
		/// </summary>
		public string SelCOMSerialNumberStr = default;
		/// <summary>
		/// Leading characters of the device description (Strings.Mid from position 1, up to six
		/// characters), compared with cf_Manufacturer to set FTDIConfigured.
		/// </summary>
		public string SelCOMManufacturerStr = default;

		/// <summary>
		/// Result of that comparison, refreshed by each successful discovery and returned unchanged
		/// by IsFTDIconfigured.
		/// </summary>
		public bool FTDIConfigured = default;
		/// <summary>
		/// Set by sFTDIConnection: it becomes true after the CBUS words are read and is cleared by
		/// any failed EEPROM configuration check.
		/// </summary>
		public bool vfFTDICEEPROM_OK = false;
		public string vfFTDIProductName = "";
		/// <summary>
		/// Poll counter shared by sFTDIGetDevices and the list mode of FTDI_Open_Com_Direct. Each
		/// call that lists devices adds 1 and returns cf_WAIT_LIST until the count reaches the
		/// caller's maximum, then resets to 0 and does the real work.
		/// </summary>
		private uint vfWaitStateList = 0;
		/// <summary>
		/// When true, the operations open the device straight from FTDI_LocID through
		/// FTDI_Open_Com_Direct instead of scanning for vfComPort.
		/// </summary>
		public bool COM_Fixed = default;
		/// <summary>
		/// Location id of the target device. sFTDIGetDevices sets it while scanning, the COM_Fixed
		/// path reads it, and many failure paths reset it to 0.
		/// </summary>
		public uint FTDI_LocID = default;

		/// <summary>
		/// Single D2XX handle shared by every method. The scans close it after each device so the
		/// next OpenByLocation starts from a closed handle.
		/// </summary>
		private FTDI FTDI_Obj = new FTDI();             //Global object FTDI
		/// <summary>
		/// Device info nodes filled by the last GetDeviceList call.
		/// </summary>
		private FTDI.FT_DEVICE_INFO_NODE[] FTDI_Dev_List;

		/// <summary>
		/// Cached CBUS pin byte: seeded from GetPinStates, changed bit by bit by PinsSet, and
		/// written to the chip by FTDIWritePinSet.
		/// </summary>
		private byte CB_state = default;

		public string ComPort;
		private string vfStrErrorString;
		/// <summary>
		/// Text describing the last failure, for the caller to read after a false or non-OK return.
		/// </summary>
		public string vfCOMErrorHandle;
		public string vfCOMProgressHandle;
		/// <summary>
		/// COM names found by fFTDISearchCom; vfCOMReportNum counts the valid entries at the start
		/// of the array.
		/// </summary>
		public string[] vfCOMReport;
		public int vfCOMReportNum;
		/// <summary>
		/// Working copy of EEPROM words 0 to 127 used by sFTDIEEPROMConn; the array index equals
		/// the EEPROM word address.
		/// </summary>
		private ushort[] vfEEPromDataBuffer = new ushort[128];
		/// <summary>
		/// Checksum of the rebuilt image, written to word 0x7F. vfEEPromCheckSumPre holds the value
		/// computed from the image as read.
		/// </summary>
		private ushort vfEEPromCheckSum;
		private ushort vfEEPromCheckSumPre;

		/// <summary>
		/// Stores the log sink; a null delegate is accepted because Log checks it before calling.
		/// </summary>
		public COMHandle(StampaDel Stampa) {
			this.Stampa = Stampa;
		}

		//-------------------- LocID utility ------------

		public struct CBUSPINCONFIG {
			/// <summary>
			/// CBUS mode bytes read from EEPROM words 0x0D and 0x0E. The low byte of each word
			/// gives the even-numbered line (vCBus0, vCBus2) and the high byte the odd-numbered
			/// one.
			/// </summary>
			public byte vCBus0;
			public byte vCBus1;
			public byte vCBus2;
			public byte vCBus3;
		}

		/// <summary>
		/// Static helper around a text file of "COM;locid" lines at the fixed LocIDfile path. Every
		/// method swallows file-system exceptions, so callers see only false from Exist, or no
		/// effect at all.
		/// </summary>
		public class classFile {
			public const string LocIDfile = @"c:\temp\LocIDTable.txt";
			static bool firstTime = true;
			/// <summary>
			/// Returns false both when the file is absent and when the existence check throws.
			/// </summary>
			public static bool Exist() {
				bool IsExist = false;	
				try {
					IsExist = My.MyProject.Computer.FileSystem.FileExists(LocIDfile);					
				} catch (Exception ex) {
				}
				return IsExist;
			}

			/// <summary>
			/// Deletes the table file if present, so later saveLocID calls start a fresh file.
			/// </summary>
			public static void Init(string s) {
				try {
					if (My.MyProject.Computer.FileSystem.FileExists(LocIDfile) ) {
						My.MyProject.Computer.FileSystem.DeleteFile(LocIDfile);
					}			
				} catch (Exception ex) {
				}
			}
			
			/// <summary>
			/// Appends one line ending in CR LF (the true argument selects append mode), creating
			/// the file when it does not exist.
			/// </summary>
			public static void saveLocID( string s ) {
				try {
					
					My.MyProject.Computer.FileSystem.WriteAllText(LocIDfile, s + "\r\n", true);
				} catch (Exception ex) {
				}
			}

		}


		/// <summary>
		/// Writes a "COM;locid" line to the LocID table for each X-series device that opens and
		/// reports a COM port. Lines are appended, so the table gains duplicates unless
		/// classFile.Init removes it first. Returns true once the device list is read, even if no
		/// line was written. Returns false when no device is present or enumeration fails.
		/// </summary>
		public bool FTDI_Save_LocID() {
			uint vNumOfDev = default;
			FTDI.FT_STATUS vFTDIStatus = default;

			try {
				//Query the number of devices
				vFTDIStatus = FTDI_Obj.GetNumberOfDevices(ref vNumOfDev);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					return false;
				} else {
					//Number Of Devices Available
					if ( vNumOfDev == 0 ) {
						return false;
					}

					//Allocate Storage Array For Device Info List
					FTDI_Dev_List = new FTDI.FT_DEVICE_INFO_NODE[cfMAXFTDIDevice];

					//Copy Each Element Of List To Allocated Array
					vFTDIStatus = FTDI_Obj.GetDeviceList(FTDI_Dev_List);
					if ( vFTDIStatus == FTDI.FT_STATUS.FT_OK ) {
						// vNumOfDev is at least 1 here, so vNumOfDev - 1 cannot wrap; with 3
						// devices the loop visits indexes 0, 1 and 2.
						for ( uint vDeviceCount = 0 ; vDeviceCount <= (vNumOfDev - 1) ; vDeviceCount++ ) {
							//Devo leggere e salvare in file i device X-Series
							if ( FTDI_Dev_List[vDeviceCount].Type == FTDI.FT_DEVICE.FT_DEVICE_X_SERIES ) {
								string sFtdiLocalID = "";
								vFTDIStatus = FTDI_Obj.OpenByLocation(FTDI_Dev_List[vDeviceCount].LocId);
								if ( vFTDIStatus == FTDI.FT_STATUS.FT_OK ) {
									//The FTDI_LocID is expressed in decimal format, in this case and in the hardware ID.
									sFtdiLocalID = FTDI_Dev_List[vDeviceCount].LocId.ToString();
									string sFtdiCOMPort = "";
									vFTDIStatus = FTDI_Obj.GetCOMPort(out sFtdiCOMPort);
									if ( vFTDIStatus == FTDI.FT_STATUS.FT_OK ) {
										// Example: a device on COM7 at location 4353 adds the line
										// "COM7;4353".
										classFile.saveLocID( sFtdiCOMPort + ";" + sFtdiLocalID );
									}

								}
								// Closed whether or not the open succeeded, so the next device's
								// OpenByLocation starts from a closed handle.
								FTDI_ObjClose();
							}

						}
						return true;
					}
					return false;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				// Builds the report shown in the message box; the same block recurs in most
				// methods of this class.
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}

		}


		/// <summary>
		/// Cerca il LocID e lo ritorna nel param LocId
		/// </summary>
		/// <param name="COM">Porta USB di cui cercare il LocID</param>
		/// <param name="LocId">valore del LocID</param>
		public bool FTDI_Load_LocID(string COM, ref uint LocId) {
			// Scans the LocID table for the first line whose first field equals COM exactly
			// (case-sensitive) and parses its second field into LocId. Blank lines and lines
			// starting with ";" are skipped. For "COM7;4353" and COM = "COM7" it returns true with
			// LocId 4353. A missing file throws inside the reader, which ends in the message box
			// and false.
			try {
				using ( System.IO.StreamReader sr = new System.IO.StreamReader("c:\\temp\\LocIDTable.txt") ) {
					while ( !sr.EndOfStream ) {
						string ss = sr.ReadLine();
						if ( ss == null || ss.Trim() == "" || ss.IndexOf(';') == 0 )
							continue;
						string[] ssP = ss.Split(';');
						if ( ssP != null && ssP.Length >= 2 ) {
							if ( ssP[0] == COM ) {
								// TryParse writes LocId even when parsing fails, leaving 0 in it;
								// the scan then continues with the next line.
								if ( UInt32.TryParse(ssP[1], out LocId) ) {
									return true;
								}
							}
						}
					}
				}
				return false;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}



		/// <summary>
		/// Apre la comunicazione con un certo LocID senza list get, quindi se getList == false,
		/// vMaxWaitForList viene ignorato; FTDI_LocID sara usato senza modifiche
		/// </summary>
		public byte FTDI_Open_Com_Direct(bool getList, uint vMaxWaitForList, int FTDI_LocID) {
			// Opens FTDI_Obj at the given location id and fills vfStrCOMport, vfFTDIProductName
			// and FTDIConfigured. It returns cf_OK with the handle still open for the caller to
			// use and close. With getList true it first enumerates devices and joins the
			// vfWaitStateList polling: vMaxWaitForList 3 returns cf_WAIT_LIST on two calls and
			// opens on the third, while 0 or 1 opens at once.
			uint vNumOfDev = default;
			FTDI.FT_STATUS vFTDIStatus = default;
			Stopwatch watch = new Stopwatch();
			watch.Reset();
			watch.Start();
			try {
				vfBolConnOpen = false;
				if ( getList ) {
					// Query the number of devices
					vFTDIStatus = FTDI_Obj.GetNumberOfDevices(ref vNumOfDev);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						// Resets the shared poll counter, so a later poll starts counting from
						// zero after a failure.
						vfWaitStateList = cfNOWAITSTATEFORLIST;
						return cf_ERR_CON;
					}

					//Number Of Devices Available
					if ( vNumOfDev == 0 ) {
						vfWaitStateList = cfNOWAITSTATEFORLIST;
						return cf_ERR_NOUSB;
					}
					//Allocate Storage Array For Device Info List
					FTDI_Dev_List = new FTDI.FT_DEVICE_INFO_NODE[cfMAXFTDIDevice];

					//Copy Each Element Of List To Allocated Array
					vFTDIStatus = FTDI_Obj.GetDeviceList(FTDI_Dev_List);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						vfWaitStateList = 0;
						return cf_ERR_LIST;
					}

					// Update the wait state
					vfWaitStateList = vfWaitStateList + 1;
					// The counter reaches 1 on the first call, so only a maximum above 1 makes the
					// caller wait.
					if ( vfWaitStateList < vMaxWaitForList ) return cf_WAIT_LIST;
					vfWaitStateList = 0;
				}

				// The int id is cast to uint unchanged; with getList false the open goes straight
				// here without enumeration.
				vFTDIStatus = FTDI_Obj.OpenByLocation((uint)FTDI_LocID);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					//Id device not found
					FTDI_ObjClose();
					return cf_ERR_LOCID;
				}

				//Read COM port
				vFTDIStatus = FTDI_Obj.GetCOMPort(out vfStrCOMport);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					return cf_ERR_COMPORT;
				}

				//Isolate Device Manufacturer
				FTDI_Obj.GetDescription(out vfFTDIProductName);
				// Strings.Mid counts from 1 and returns at most six characters, or fewer for a
				// shorter description.
				SelCOMManufacturerStr = Strings.Mid(vfFTDIProductName, 1, 6);
				// Check manufacturer databus
				if ( string.Compare(SelCOMManufacturerStr, cf_Manufacturer) == 0 ) {
					FTDIConfigured = true;
				} else {
					FTDIConfigured = false;
				}
				// Success leaves FTDI_Obj open; callers use the handle and then close it
				// themselves.
				return cf_OK;//v14a
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				// An exception reports cf_WAIT_LIST. Every caller in this class compares the
				// result with cf_OK, so this counts as not connected.
				return cf_WAIT_LIST;
			} finally {
				// Logs the elapsed time on every exit, including early returns and exceptions.
				Log("FTDI_Open_Com_Direct in " + Strings.Format(watch.Elapsed.TotalMilliseconds, "0") + " ms ++++++++++++++");
			}
		}
	
		/// <summary>
		/// Lists the COM names of all X-series devices into vfCOMReport, counting them in
		/// vfCOMReportNum, and returns true once the list is read. With no device, or a failed
		/// list, the array becomes a single null entry and the method returns false.
		/// </summary>
		public bool fFTDISearchCom() {
			uint vNumOfDev = default;
			FTDI.FT_STATUS vFTDIStatus = default;
			try {
				vfBolConnOpen = false;
				vfCOMReportNum = 0;
				//Query the number of devices
				vFTDIStatus = FTDI_Obj.GetNumberOfDevices(ref vNumOfDev);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					return false;
				}

				// One slot more than the device count: with 2 devices there are 3 slots, so at
				// least one null follows the names found.
				vfCOMReport = new string[(int)(vNumOfDev + 1)];

				//Number Of Devices Available
				if ( vNumOfDev == 0 ) {
					vfCOMReportNum = 0;
					vfCOMReport = new string[vfCOMReportNum + 1];
					vfCOMReport[0] = null;
					return false;
				} else {
					//Allocate Storage Array For Device Info List
					FTDI_Dev_List = new FTDI.FT_DEVICE_INFO_NODE[cfMAXFTDIDevice];

					//Copy Each Element Of List To Allocated Array
					vFTDIStatus = FTDI_Obj.GetDeviceList(FTDI_Dev_List);
					if ( vFTDIStatus == FTDI.FT_STATUS.FT_OK ) {
						for ( uint vDeviceCount = 0 ; vDeviceCount <= (vNumOfDev - 1) ; vDeviceCount++ ) {
							//Devo leggere solo i device X-Series
							if ( FTDI_Dev_List[vDeviceCount].Type == FTDI.FT_DEVICE.FT_DEVICE_X_SERIES ) {
								vFTDIStatus = FTDI_Obj.OpenByLocation(FTDI_Dev_List[vDeviceCount].LocId);
								if ( vFTDIStatus == FTDI.FT_STATUS.FT_OK ) {
									vfStrCOMport = "";
									// vfStrCOMport ends up holding the name of the last device
									// scanned, and later operations also read that field.
									vFTDIStatus = FTDI_Obj.GetCOMPort(out vfStrCOMport);
									if ( vFTDIStatus == FTDI.FT_STATUS.FT_OK ) {
										vfCOMReport[vfCOMReportNum] = vfStrCOMport;
										vfCOMReportNum = vfCOMReportNum + 1;
									}

								}
								FTDI_ObjClose();
							}

						}
						return true;
					}
					vfCOMReportNum = 0;
					vfCOMReport = new string[vfCOMReportNum + 1];
					vfCOMReport[0] = null;
					return false;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}


		/// <summary>
		/// Finds the X-series device whose COM name equals vfComPort and fills FTDI_LocID,
		/// vfStrCOMport, vfFTDIProductName, SelCOMSerialNumberStr and FTDIConfigured from it. A
		/// failed open or COM read on any X-series device aborts the scan with cf_ERR_LOCID or
		/// cf_ERR_COMPORT. No match gives cf_ERR_FTDI and an exception gives cf_ERR_SER.
		/// vMaxWaitForList works as in FTDI_Open_Com_Direct, and CallerDesc only labels the log
		/// line.
		/// </summary>
		public byte sFTDIGetDevices(uint vMaxWaitForList, string CallerDesc) {
			uint vNumOfDev = default;
			Stopwatch watch = new Stopwatch();
			string debug = "";
			try {
				// Discovery reuses FTDI_Obj, so a handle left open by an earlier call is closed
				// first.
				if ( IsFTDIObjectOpen() )
					FTDI_ObjClose();
				vfFTDIProductName = "";
				// Query the number of devices
				FTDI.FT_STATUS vFTDIStatus = FTDI_Obj.GetNumberOfDevices(ref vNumOfDev);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					vfWaitStateList = 0;
					return cf_ERR_CON;
				}
				//Number Of Devices Available
				if ( vNumOfDev == 0 ) {
					vfWaitStateList = 0;
					return cf_ERR_NOUSB;
				}
				//Allocate Storage Array For Device Info List
				FTDI_Dev_List = new FTDI.FT_DEVICE_INFO_NODE[cfMAXFTDIDevice];
				// The stopwatch times GetDeviceList alone into debug, then restarts so the log in
				// finally reports the rest of the scan separately.
				watch.Reset();
				watch.Start();
				//Copy Each Element Of List To Allocated Array
				vFTDIStatus = FTDI_Obj.GetDeviceList(FTDI_Dev_List);
				watch.Stop();
				debug = "GetDeviceList in " + Strings.Format(watch.Elapsed.TotalMilliseconds, "0") + " ms";
				watch.Reset();
				watch.Start();
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					vfWaitStateList = 0;
					return cf_ERR_LIST;
				}

				// Update the wait state
				vfWaitStateList = vfWaitStateList + 1;
				if ( vfWaitStateList < vMaxWaitForList ) return cf_WAIT_LIST;
				vfWaitStateList = 0;

				for ( uint vDeviceCount = 0 ; vDeviceCount <= (vNumOfDev - 1) ; vDeviceCount++ ) {
					//Devo leggere solo i device X-Series
					if ( FTDI_Dev_List[vDeviceCount].Type == FTDI.FT_DEVICE.FT_DEVICE_X_SERIES ) { 
						// FTDI_LocID is set before the COM name is checked, so after cf_ERR_FTDI
						// it holds the last device tried; only a cf_OK result ties it to
						// vfComPort.
						FTDI_LocID = FTDI_Dev_List[vDeviceCount].LocId;
						vFTDIStatus = FTDI_Obj.OpenByLocation(FTDI_LocID);
						if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
							FTDI_LocID = 0;
							FTDI_ObjClose();
							return cf_ERR_LOCID;
						}
						vFTDIStatus = FTDI_Obj.GetCOMPort(out vfStrCOMport);
						if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
							FTDI_LocID = 0;
							FTDI_ObjClose();
							return cf_ERR_COMPORT;
						}
						// string.Compare is case-sensitive here, so "com3" does not match "COM3".
						// On a match, the description and serial number are taken from the list
						// node rather than from the open handle.
						if ( string.Compare(vfStrCOMport, vfComPort) != 0 ) {
							FTDI_ObjClose();
							continue;
						}
						//Isolate Device Name: legge la stringa inserita in Product -> M5SB MV255-HW05 Rev. 001  A 101 E252MV0107 No
						vfFTDIProductName = FTDI_Dev_List[vDeviceCount].Description;
						//Isolate Device Serial Number
						SelCOMSerialNumberStr = FTDI_Dev_List[vDeviceCount].SerialNumber;
						//Isolate Device Manufacturer
						SelCOMManufacturerStr = Strings.Mid(vfFTDIProductName, 1, 6);
						//Check manufacturer databus
						if ( string.Compare(SelCOMManufacturerStr, cf_Manufacturer) == 0 ) {
							FTDIConfigured = true;
						} else {
							FTDIConfigured = false;
						}
						// Closed before returning; callers reopen it with
						// OpenByLocation(FTDI_LocID).
						FTDI_ObjClose();
						return cf_OK;
					}
				}
				return cf_ERR_FTDI;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return cf_ERR_SER;
			} finally {
				watch.Stop();
				Log("sFTDIGetDevices <- " + CallerDesc + " in " + Strings.Format(watch.Elapsed.TotalMilliseconds, "0") + " ms. " + debug);
			}
		}


		/// <summary>
		/// Checks that the target device can be found and opened. With vCheckCBus true it also
		/// checks the device is set up for this tool: no modem input active, a product name prefix,
		/// the serial-number bit clear and all four CBUS lines in GPIO mode. It then stores the
		/// card number in Board.BoardConnected, switches the chip to CBUS bit-bang and drives the
		/// initial pin levels. The handle is closed before a true return.
		/// </summary>
		public bool sFTDIConnection(bool vCheckCBus) {
			byte vBDM = default;
			ushort vPerCtrl = default;
			ushort Dummy = default;
			ushort vAddress = default;
			ushort NewData = default;
			FTDI.FT_STATUS vFTDIStatus = default;
			try {
				vfBolConnOpen = false;
				vfFTDICBusConfig = "";
				if ( string.IsNullOrEmpty(vfComPort) ) {
					FTDI_LocID = 0;
					vfCOMErrorHandle = "COM not selected";
					return false;
				}
				if ( !IsFTDIObjectOpen() ) {
					if ( COM_Fixed ) {
						// getList true with a maximum of 0 enumerates once and opens immediately,
						// because the counter reaches 1 and 1 < 0 is false.
						byte retU = FTDI_Open_Com_Direct(true, 0, (int)FTDI_LocID);
						if ( retU != cf_OK ) {
							// No card found or other error
							return false;
						}
					} else {
						byte retU = sFTDIGetDevices(0, "sFTDIConnection[COMHAndle]");
						if ( retU == cf_OK ) {
							// sFTDIGetDevices closes the handle before returning, so it is opened
							// again here for the EEPROM and pin work.
							vFTDIStatus = FTDI_Obj.OpenByLocation(FTDI_LocID);					//The device is opened, open for next speed change
							if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
								FTDI_ObjClose();
								vfCOMErrorHandle = "FTDI chip vfLocalIDDevice() response: " + vFTDIStatus.ToString();
								return false;
							}
						} else {
							//Here must talk about the connection
							if ( retU >= ca_ErrorConn.Length ) {
								// Codes outside ca_ErrorConn's range get fixed text instead of an
								// index; cf_ERR_FTDI gets extra text asking the user to retry.
								vfCOMErrorHandle = "Software problem! Developer, what did you do? - see the ca_ErrorConn array...";
							} else if ( retU == cf_ERR_FTDI ) {//It is the ID the first time
								vfCOMErrorHandle = ca_ErrorConn[retU] + "\r\n\r\nProbably is the first connection...\r\n-----------------> Please, retry the operation <-----------------\r\n";
							} else {
								vfCOMErrorHandle = ca_ErrorConn[retU];
							}
							return false;
						}
					}
				}
				vfCOMProgressHandle = vfStrCOMport;
				//Non effettua il controllo del card reader Addon

				if ( vCheckCBus ) {
					// Controlla i pin, se non inverso termina la connessione
					vFTDIStatus = FTDI_Obj.GetModemStatus(ref vBDM);
					// The four input lines arrive in one byte (see cf_RI to cf_CTS); any non-zero
					// value ends the connection below.
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						vfCOMErrorHandle = "FTDI chip GetModemStatus() (card detection) response: " + vFTDIStatus.ToString();
						return false; //Esce errore
					}
					//If not 0 then the pin are inverted
					if ( vBDM != 0 ) {
						vfCOMErrorHandle = "Configuration inversion pins error. Card pin: " + vBDM.ToString();
						return false;
					}

					//Legge EEPROM RI, DSR, DCD E CTS
					vFTDIStatus = FTDI_Obj.ReadEEPROMLocation(cfEE_PerCtrl_Add, ref vPerCtrl);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						FTDI_ObjClose();
						vfCOMErrorHandle = "FTDI chip ReadEEPROMLocation() (memory read) response: " + vFTDIStatus.ToString();
						return false;
					}

					// fCardDetect uses only the EEPROM bits, so this number reflects word 0x05 as
					// stored; the 0x0F mask keeps it within 0 to 15.
					Board.BoardConnected = (byte)(fCardDetect(ref vPerCtrl) & 0x0F);
					if ( Board.BoardConnected > 15 ) Board.BoardConnected = 15;

					//Legge EEPROM MaxPower e ConfigDescVal
					vFTDIStatus = FTDI_Obj.ReadEEPROMLocation(cfEE_MaxPower_ConfDescVal_Add, ref Dummy);

					//Legge EEPROM per il bit del numero di serie
					vFTDIStatus = FTDI_Obj.ReadEEPROMLocation(cfEE_PerCtrl_Add, ref vAddress);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "FTDI chip ReadEEPROMLocation() (CBUS0 & CBUS1) response: " + vFTDIStatus.ToString();
						return false;
					}
					// Keeps only bit 3 (cf_DPC_SN), so vAddress is either 0 or 8.
					vAddress = (ushort)(vAddress & cf_DPC_SN);

					//Legge CBUS01 per S1 e S2
					vFTDIStatus = FTDI_Obj.ReadEEPROMLocation(cfEE_CBUS01_Add, ref NewData);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "FTDI chip ReadEEPROMLocation() (CBUS0 & CBUS1) response: " + vFTDIStatus.ToString();
						return false;
					}
					CBUSPINCONFIG CBusConfig;
					// Example: a word of 0x0808 gives 0x08 for both lines, which equals
					// cf_GPIOMode.
					CBusConfig.vCBus0 = Convert.ToByte( NewData & 0xFF);
					CBusConfig.vCBus1 = Convert.ToByte((NewData & 0xFF00) >> 8);
					//Legge CBUS23 per S3 e S4
					vFTDIStatus = FTDI_Obj.ReadEEPROMLocation(cfEE_CBUS23_Add, ref NewData);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "FTDI chip ReadEEPROMLocation() (CBUS2 & CBUS3) response: " + vFTDIStatus.ToString();
						return false;
					}
					CBusConfig.vCBus2 = Convert.ToByte(NewData & 0xFF);
					CBusConfig.vCBus3 = Convert.ToByte((NewData & 0xFF00) >> 8);
					// Starts true; each check below clears it on a mismatch. All checks run, so
					// vfFTDICBusConfig gets a line for each.
					vfFTDICEEPROM_OK = true;

					// The description must be longer than cf_Manufacturer and start with it.
					if ( vfFTDIProductName.Length > cf_Manufacturer.Length ) {
						string SFtdiProductName = Strings.Mid(vfFTDIProductName, 1, cf_Manufacturer.Length);
						if ( string.Compare(SFtdiProductName, cf_Manufacturer) == 0 ) {
							vfFTDICBusConfig = "USB Product Name Prefix -> MELMEMEX" + Constants.vbCrLf;
						} else {
							vfFTDICBusConfig = "USB Product Name Prefix -> NOT CONFIGURED" + Constants.vbCrLf;
							vfFTDICEEPROM_OK = false;
						}
					} else {
						vfFTDICBusConfig = "USB Product Name Prefix -> NOT CONFIGURED" + Constants.vbCrLf;
						vfFTDICEEPROM_OK = false;
					}

					// Bit 3 set means the USB serial number is enabled, which counts as not
					// configured; sFTDIEEPROMConn clears this bit when it rewrites word 0x05.
					if ( vAddress != (cf_DPC_SN) ) {
						vfFTDICBusConfig = "USB SN -> DISABLED" + Constants.vbCrLf;
					} else {
						vfFTDICBusConfig = "USB SN ENABLED -> NOT CONFIGURED" + Constants.vbCrLf;
						vfFTDICEEPROM_OK = false;
					}

					// The CBUS0 line replaces the report text built so far; the CBUS1 to CBUS3
					// lines are appended after it.
					if ( CBusConfig.vCBus0 == cf_GPIOMode ) {
						vfFTDICBusConfig = "CONFIG CBUS0 -> GPIO" + Constants.vbCrLf;
					} else {
						vfFTDICBusConfig = "CBUS0 -> NOT CONFIGURED" + Constants.vbCrLf;
						vfFTDICEEPROM_OK = false;
					}

					if ( CBusConfig.vCBus1 == cf_GPIOMode ) {
						vfFTDICBusConfig = vfFTDICBusConfig + "CONFIG CBUS1 -> GPIO" + Constants.vbCrLf;
					} else {
						vfFTDICBusConfig = vfFTDICBusConfig + "CBUS1 -> NOT CONFIGURED" + Constants.vbCrLf;
						vfFTDICEEPROM_OK = false;
					}

					if ( CBusConfig.vCBus2 == cf_GPIOMode ) {
						vfFTDICBusConfig = vfFTDICBusConfig + "CONFIG CBUS2 -> GPIO" + Constants.vbCrLf;
					} else {
						vfFTDICBusConfig = vfFTDICBusConfig + "CBUS2 -> NOT CONFIGURED" + Constants.vbCrLf;
						vfFTDICEEPROM_OK = false;
					}

					if ( CBusConfig.vCBus3 == cf_GPIOMode ) {
						vfFTDICBusConfig = vfFTDICBusConfig + "CONFIG CBUS3 -> GPIO" + Constants.vbCrLf;
					} else {
						vfFTDICBusConfig = vfFTDICBusConfig + "CBUS3 -> NOT CONFIGURED" + Constants.vbCrLf;
						vfFTDICEEPROM_OK = false;
					}

					// Any failed check closes the handle and clears FTDI_LocID before the bit mode
					// is touched.
					if ( !vfFTDICEEPROM_OK ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "FTDI EEPROM NOT configured error";
						return false;
					}

					//Inizializza a 0 il BITMODE
					vFTDIStatus = FTDI_Obj.SetBitMode(0x00, 0x00);
					// SetBitMode with mode 0 resets the chip's bit mode, so the CBUS bit-bang
					// selection that follows starts from a known mode.
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "FTDI chip SetBitMode() response: " + vFTDIStatus.ToString();
						return false;
					}

					//Setta i pin CBus come out BITMODE, i CBus IN sono forzati a 1, mettono pul-up sui pin
					vFTDIStatus = FTDI_Obj.SetBitMode(cf_CBUSMaskCBusOut, cf_CBUSBitBangMode);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "FTDI chip SetBitMode() response: " + vFTDIStatus.ToString();
						return false;
					}
					//Legge lo stato dei pin CBus e salva i dati in una variabile.
					vFTDIStatus = FTDI_Obj.GetPinStates(ref CB_state);// stato dei 4 led
					// CB_state is seeded from the chip, so PinsSet changes only the bits it
					// targets.
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						return false;
					}

					//Setta a 1 i CBUS come OUT filtrati dai 4 bit superiori
					if ( ! PinsSet(cf_RES_1_Pin, cf_CBUSHi) ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "PinsSet RESPin error";
						return false;
					}
					// After RES_1 is set high above, RES_2, MD and PC7 go low. The low nibble of
					// CB_state becomes 0x8, and with the 0xF0 direction bits the byte written is
					// 0xF8.
					if ( ! PinsSet(cf_RES_2_Pin, cf_CBUSLo) ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "PinsSet SelPin error";
						return false;
					}
					if ( ! PinsSet(cf_MD_Pin, cf_CBUSLo) ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "PinsSet MDPin error";
						return false;
					}
					if ( ! PinsSet(cf_PC7_Pin, cf_CBUSLo) ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "PinsSet PC7Pin error";//mod v02
						return false;
					}
					//Scrive i pin su CBUS
					FTDIWritePinSet(CB_state);
				}
				FTDI_ObjClose();
				return true;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}


		/// <summary>
		/// Closes the shared handle, swallowing any exception, and logs the elapsed time; callers
		/// invoke it whether or not the handle is open.
		/// </summary>
		public void FTDI_ObjClose() {
			Stopwatch watch = new Stopwatch();
			try {
				watch.Reset();
				watch.Start();
				FTDI_Obj.Close();
			} catch ( Exception EX ) {
				Exception e = EX;
			} finally {
				Log("FTDI_ObjClose in " + Strings.Format(watch.Elapsed.TotalMilliseconds, "0") + " ms");
			}
		}

		/// <summary>
		/// Does the same close, exception handling and log line as FTDI_ObjClose.
		/// </summary>
		public void FTDI_ObjClose_last() {
			//v18a controlled in the landed device version this function must be replaced to FTDI_ObjClose
			//and not FTDI_ObjClose_last
			Stopwatch watch = new Stopwatch();
			try {
				watch.Reset();
				watch.Start();
				FTDI_Obj.Close();
			} catch ( Exception EX ) {
				Exception e = EX;
			} finally {
				Log("FTDI_ObjClose in " + Strings.Format(watch.Elapsed.TotalMilliseconds, "0") + " ms");
			}
		}


		/// <summary>
		/// Reads the card number into Board.BoardConnected from the modem input lines and EEPROM
		/// word 0x05 without changing the chip. With COM_Fixed it opens FTDI_LocID directly without
		/// enumeration; otherwise it scans for vfComPort and reopens. The handle is closed before a
		/// true return.
		/// </summary>
		public bool sFTDICardDetect() {
			byte vCardPinRead = default;
			ushort vFTDIAddr = default;
			FTDI.FT_STATUS vFTDIStatus = default;

			//Set card_connected GLOBAL VAR to call gfM5_StatusF5M in the lower level interface
			try {
				vfBolConnOpen = false;
				vfFTDICBusConfig = "";

				if ( string.IsNullOrEmpty(vfComPort) ) {
					FTDI_LocID = 0;
					vfCOMErrorHandle = "COM not selected";
					return false; //nessuna com trovata
				}
				if ( !IsFTDIObjectOpen() ) {
					if ( COM_Fixed ) {
						// Open the COM port directly using the LocID
						byte retU = FTDI_Open_Com_Direct(false, 0, (int)FTDI_LocID);
						if ( retU != cf_OK ) {
							// No card found or other error
							return false;
						}
					} else {
						byte retU = sFTDIGetDevices(0, "sFTDICardDetect[ComHAdle]");
						if ( retU == cf_OK ) {
							vFTDIStatus = FTDI_Obj.OpenByLocation(FTDI_LocID);					//Il device e aperto, apre il device per la velocita proseguente
							if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
								FTDI_ObjClose();
								vfCOMErrorHandle = "FTDI chip vfLocalIDDevice() response: " + vFTDIStatus.ToString();
								return false;
							}
						} else {
							//Qui devo parlare della connessione
							if ( retU >= ca_ErrorConn.Length ) {
								vfCOMErrorHandle = "Software problem! Developer, what did you do? - see the ca_ErrorConn array...";
							} else {
								vfCOMErrorHandle = ca_ErrorConn[retU];
							}
							return false;
						}
					}
				}
				vfCOMProgressHandle = vfStrCOMport;

				//----------- v15a

				//Legge lo status del CTS, RI, CD, DSR inseriu nel vCardPin
				vFTDIStatus = FTDI_Obj.GetModemStatus(ref vCardPinRead);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					vfCOMErrorHandle = "FTDI chip GetModemStatus() (card detection) response: " + vFTDIStatus.ToString();
					return false; //Esce errore
				}
				//Legge la EEpromRead di FDTI per i pin definiti
				vFTDIStatus = FTDI_Obj.ReadEEPROMLocation(cfEE_PerCtrl_Add, ref vFTDIAddr);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					vfCOMErrorHandle = "FTDI chip ReadEEPROMLocation() (memory read) response: " + vFTDIStatus.ToString();
					return false;   //Esce errore
				}
				//Set card_connected var form 0 to 15
				//Se la modalita di funzionamento e Normal(vPI=0) chiama la funzione normale
				//pper la ricezione della scheda altrimenti chiama la routine di riserca schede unpr
				if ( vCardPinRead == 0 ) {
					Board.BoardConnected = (byte)(fCardDetect(ref vFTDIAddr) & 0x0F);
				} else {
					Board.BoardConnected = (byte)(fCardDetectUnpr(ref vFTDIAddr, ref vCardPinRead) & 0x0F);
				}
				if ( Board.BoardConnected > 15 ) Board.BoardConnected = 15;
				FTDI_ObjClose();
				return true;
				//---------- v15a
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}


		/// <summary>
		/// Rewrites the FTDI EEPROM to match the attached card. It reads words 0 to 126 and derives
		/// new line bits and the card number from the modem pins. It then sets the power byte,
		/// rebuilds the manufacturer, product and serial strings from 0x50, sets all CBUS lines to
		/// GPIO, recomputes the checksum, writes the changed words and cycles the port.
		/// force_config lets a product starting with "UNKWN" be written anyway; the method does not
		/// change it.
		/// </summary>
		public bool sFTDIEEPROMConn(ref bool force_config) {
			byte vCard_Pin = default;
			ushort vPerCtrlNew = default;
			FTDI.FT_STATUS vFTDIStatus = default;
			byte[] vStrManufacturer = new byte[cf_ManufLen];
			byte[] vStrProduct = new byte[cf_ProductLen];
			ushort[] vStrSerNumb = new ushort[cf_SerNumbLen];
			byte retU;

			try {
				vfBolConnOpen = false;
				if ( ! IsFTDIObjectOpen() ) {
					if ( COM_Fixed ) {
						// Open the port directly using the LocID
						retU = FTDI_Open_Com_Direct(false, 0, (int)FTDI_LocID);
						if ( retU == cf_OK ) {
							// Ok, card found
						} else {
							return false;//Card not found or other error
						}
					} else {
						retU = sFTDIGetDevices(0, "sFTDIEEPROMConn[COMHandle]");
						if ( retU == cf_OK ) {
							vFTDIStatus = FTDI_Obj.OpenByLocation(FTDI_LocID);					//Il device e aperto, apre il device per la velocita proseguente
							if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
								FTDI_ObjClose();
								vfCOMErrorHandle = "FTDI chip vfLocalIDDevice() response: " + vFTDIStatus.ToString();
								return false;
							}
						} else {
							//Qui devo parlare della connessione
							if ( retU >= ca_ErrorConn.Length ) {
								vfCOMErrorHandle = "Software problem! Developer, what did you do? - see the ca_ErrorConn array...";
							} else {
								vfCOMErrorHandle = ca_ErrorConn[retU];
							}
							return false;
						}
					}
				}
				vfCOMProgressHandle = vfStrCOMport;

				// -------- v15a

				//Legge tutta la Eeprom fino al checksum e la mette in vfEEPromDataBuffer
				ushort Ix = 0;
				// The do-while reads addresses 0 through 126; the checksum word 0x7F is not read
				// because it is recomputed.
				do {
					vFTDIStatus = FTDI_Obj.ReadEEPROMLocation(Ix, ref vfEEPromDataBuffer[Ix]);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						FTDI_ObjClose();
						vfCOMErrorHandle = "FTDI chip ReadEEPROMLocation() (memory read) response: " + vFTDIStatus.ToString();
						return false;   //Esce errore
					}
					Ix = (ushort)(Ix + 1);
				} while ( Ix < cfEE_CS_Loc );

				// Checksum of the image as read, kept in vfEEPromCheckSumPre.
				vfEEPromCheckSumPre = fEEPromCheckSumCalc(ref vfEEPromDataBuffer);

				// Current word 0x05, the starting point for the new line bits.
				ushort vPerCtrlOld = vfEEPromDataBuffer[cfEE_PerCtrl_Add];
				//Legge lo stato dei pin RI, DSR, DCD e CTS e salva in vCard_Pin e vPerCtrlNew il valore delle condizioni dei pin
				if ( ! fGetModemStatus(ref vCard_Pin, ref vPerCtrlNew, vPerCtrlOld, ref FTDI_Obj) ) {
					FTDI_ObjClose();
					FTDI_LocID = 0;
					vfCOMErrorHandle = "Card pins error";//mod v02
					return false;
				}
				Board.BoardConnected = (byte)(vCard_Pin & (byte)15);
				if ( Board.BoardConnected > 15 ) Board.BoardConnected = 15;

				//MaxPower e ConfigDescVal
				ushort vMaxPowerConf = vfEEPromDataBuffer[cfEE_MaxPower_ConfDescVal_Add];
				byte vConfigDescVal = Convert.ToByte(vMaxPowerConf & 0xFF);
				if ( Board.board_connect[Board.BoardConnected].Product == "MV255-HW05" ) {
					vMaxPowerConf = (ushort)(0xFA00 | vConfigDescVal);
				} else {
					vMaxPowerConf = (ushort)(0x2D00 | vConfigDescVal);
				}

				//Serial number descriptor
				ushort vSerNumbDesc = vfEEPromDataBuffer[cfEE_SerNumbDesc_Add];
				// Example 0x12A8: 0x12 = 18 bytes is 9 words, and minus the header that leaves 8
				// characters; 0xA8 / 2 = word 0x54, so the characters sit at 0x55 to 0x5C.
				ushort SerNumbLen = Convert.ToUInt16((((vSerNumbDesc & 0xFF00) >> 8) >> 1) - 1);   //divide by 2 - SerNumbDescLen
				ushort vSerNumbPtr = (ushort)((vSerNumbDesc & 0xFF) >> 1);                           //divide by 2 - SerNumbDescStart
				// The old serial characters are copied out now because the clearing loop below
				// zeroes 0x50 to 0x7B, an area the old serial string can occupy.
				for ( Ix = 0 ; Ix < SerNumbLen ; Ix++ ) {
					vStrSerNumb[Ix] = vfEEPromDataBuffer[vSerNumbPtr + Ix + 1];
				}
				// Clears bit 3 (cf_DPC_SN), so the rewritten device passes the serial-number check
				// in sFTDIConnection.
				vPerCtrlNew = (ushort)(vPerCtrlNew & 0xFFF7);

				if ( ! force_config ) {
					// UCase makes the "UNKWN" test case-insensitive; only the first five
					// characters are compared.
					if ( Strings.Mid(Strings.UCase(Board.board_connect[Board.BoardConnected].Product), 1, 5) == "UNKWN" ) {
						FTDI_ObjClose();
						FTDI_LocID = 0;
						vfCOMErrorHandle = "Unknown card error";//mod v02
						return false;
					}
				}

				//New desc strings produced for eeprom
				ushort vN_Man_Len;
				// The manufacturer string plus its header word must fit in cf_ManufLen (0x11)
				// words. "MELMEMEX" is 8 characters, so 9 <= 17 and vN_Man_Len is 8.
				if ( ((byte)(cf_Manufacturer.Length + 1)) > cf_ManufLen ) {
					vN_Man_Len = cf_ManufLen;
				} else {
					vN_Man_Len = (ushort)cf_Manufacturer.Length;
				}
				ushort vN_Prod_Len;
				// The product string length is capped at cf_ProductLen (0x12) words. The test
				// counts the product name plus vN_Man_Len plus 1, which matches the "MELMEMEX-"
				// prefix added later. Example: "MV255-HW05" gives 10 + 8 + 1 = 19 > 18, so 18
				// characters are written and the rest of the name is dropped.
				if ( (Strings.Len(Board.board_connect[Board.BoardConnected].Product) + vN_Man_Len + 1) > cf_ProductLen ) {
					vN_Prod_Len = cf_ProductLen;
				} else {
					// Shorter names fit whole: a 4-character product gives 4 + 8 + 1 = 13 words.
					vN_Prod_Len = (ushort)(Strings.Len(Board.board_connect[Board.BoardConnected].Product) + vN_Man_Len + 1);
				}
				//Aggiornamento dei campi word della Eeprom
				ushort mft_desc_val = (ushort)((((((vN_Man_Len + 1) << 1) & 0xFF) << 8)) + (cfEE_Manufacturer_Add << 1));
				// The product string starts right after the manufacturer header and characters:
				// 0x50 + 8 + 1 = 0x59.
				ushort prod_desc_ptr = (ushort)(cfEE_Manufacturer_Add + vN_Man_Len + 1);
				// With 13 product words: (13 + 1) << 1 = 0x1C and 0x59 << 1 = 0xB2, giving 0x1CB2;
				// each & 0xFF keeps one byte per part.
				ushort prod_desc_val = (ushort)(((((vN_Prod_Len + 1) << 1) & 0xFF) << 8) + ((prod_desc_ptr << 1) & 0xFF));
				// The serial string follows the product: 0x59 + 13 + 1 = 0x67, or 0x59 + 18 + 1 =
				// 0x6C at the 18-word cap.
				ushort sn_desc_ptr = (ushort)(prod_desc_ptr + vN_Prod_Len + 1);
				ushort sn_desc_val = (ushort)(((((SerNumbLen + 1) << 1) & 0xFF) << 8) + ((sn_desc_ptr << 1) & 0xFF));

				//Clear old values for remove garbage
				Ix = 0;
				// Zeroes 44 words from 0x50, so no characters of longer old strings remain after
				// the new ones.
				do {
					vfEEPromDataBuffer[cfEE_Manufacturer_Add + Ix] = 0;
					Ix = (ushort)(Ix + 1);
				} while ( Ix < cf_StringDescLen );

				// ASCII bytes of cf_Manufacturer; only the first vN_Man_Len of them are copied
				// below.
				vStrManufacturer = System.Text.Encoding.ASCII.GetBytes(cf_Manufacturer);
				// The product text carries a nine-character prefix (cf_Manufacturer plus "-"), and
				// only its first vN_Prod_Len bytes are copied.
				vStrProduct = System.Text.Encoding.ASCII.GetBytes("MELMEMEX-" + Board.board_connect[Board.BoardConnected].Product);

				// The new control words go into the image first, so the checksum computed below
				// covers them.
				vfEEPromDataBuffer[cfEE_PerCtrl_Add] = vPerCtrlNew;
				vfEEPromDataBuffer[cfEE_ManDesc_Add] = mft_desc_val;
				vfEEPromDataBuffer[cfEE_ProdDesc_Add] = prod_desc_val;
				vfEEPromDataBuffer[cfEE_SerNumbDesc_Add] = sn_desc_val;

				// Both CBUS words get 0x0808, the values sFTDIConnection checks for.
				vfEEPromDataBuffer[cfEE_CBUS01_Add] = cf_GPIOModeWord;
				vfEEPromDataBuffer[cfEE_CBUS23_Add] = cf_GPIOModeWord;

				// Header word: descriptor type 3 in the high byte and the byte length in the low
				// byte, for example 0x0312 for 8 characters.
				vfEEPromDataBuffer[cfEE_Manufacturer_Add] = (ushort)(cf_StartString + ((vN_Man_Len + 1) << 1));
				for ( Ix = 0 ; Ix < vN_Man_Len ; Ix++ ) {
					// Each ASCII byte becomes a word with a zero high byte, the 16-bit character
					// form that USB string descriptors use.
					vfEEPromDataBuffer[cfEE_Manufacturer_Add + Ix + 1] = vStrManufacturer[Ix];
				}

				vfEEPromDataBuffer[prod_desc_ptr] = (ushort)(cf_StartString + ((vN_Prod_Len + 1) << 1));
				for ( Ix = 0 ; Ix < vN_Prod_Len ; Ix++ ) {
					vfEEPromDataBuffer[prod_desc_ptr + Ix + 1] = vStrProduct[Ix];
				}

				vfEEPromDataBuffer[sn_desc_ptr] = (ushort)(cf_StartString + ((SerNumbLen + 1) << 1));
				for ( Ix = 0 ; Ix < SerNumbLen ; Ix++ ) {
					// Only the low byte of each saved serial word is kept.
					vfEEPromDataBuffer[sn_desc_ptr + Ix + 1] = (ushort)(vStrSerNumb[Ix] & 0xFF);
				}

				// Written into the image before the checksum, so the checksum covers the new
				// value.
				vfEEPromDataBuffer[cfEE_MaxPower_ConfDescVal_Add] = vMaxPowerConf;
				vfEEPromCheckSum = fEEPromCheckSumCalc(ref vfEEPromDataBuffer);

				// Only the words that changed are written; the rest of the chip keeps what was
				// read. The data words go first and the checksum word goes last, after everything
				// it covers.
				vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(cfEE_MaxPower_ConfDescVal_Add, vfEEPromDataBuffer[cfEE_MaxPower_ConfDescVal_Add]);              //  04 
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (DPC) response: " + vFTDIStatus.ToString();
					return false;   //Esce errore
				}
				vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(cfEE_PerCtrl_Add, vfEEPromDataBuffer[cfEE_PerCtrl_Add]);                                    //  05
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (DPC) response: " + vFTDIStatus.ToString();
					return false;   //Esce errore
				}
				vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(cfEE_ManDesc_Add, vfEEPromDataBuffer[cfEE_ManDesc_Add]);                                    //  07
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (Manufacturer) response: " + vFTDIStatus.ToString();
					return false;   //Esce errore
				}
				vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(cfEE_ProdDesc_Add, vfEEPromDataBuffer[cfEE_ProdDesc_Add]);                                  //  08
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (Manufacturer) response: " + vFTDIStatus.ToString();
					return false;   //Esce errore
				}
				vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(cfEE_SerNumbDesc_Add, vfEEPromDataBuffer[cfEE_SerNumbDesc_Add]);                            //  09
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (Manufacturer) response: " + vFTDIStatus.ToString();
					return false;   //Esce errore
				}
				vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(cfEE_CBUS01_Add, vfEEPromDataBuffer[cfEE_CBUS01_Add]);                                          //  0D
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (CBUS0 & CBUS1) response: " + vFTDIStatus.ToString();
					return false;   //Esce errore
				}
				vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(cfEE_CBUS23_Add, vfEEPromDataBuffer[cfEE_CBUS23_Add]);                                          //  0E
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (CBUS2 & CBUS3) response: " + vFTDIStatus.ToString();
					return false;   //Esce errore
				}

				//Write Manufacturer descriptor, start from 0x50
				ushort Ix64;
				// The <= bound writes len + 1 words: the header plus each character.
				for ( Ix = 0 ; Ix <= vN_Man_Len ; Ix++ ) {
					Ix64 = (ushort)(cfEE_Manufacturer_Add + Ix);
					vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(Ix64, vfEEPromDataBuffer[Ix64]);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						FTDI_ObjClose();
						vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (Manufacturer) response: " + vFTDIStatus.ToString();
						return false;   //Esce errore
					}
				}

				//Write Product Descriptor
				for ( Ix = 0 ; Ix <= vN_Prod_Len ; Ix++ ) {
					Ix64 = (ushort)(prod_desc_ptr + Ix);
					vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(Ix64, vfEEPromDataBuffer[Ix64]);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						FTDI_ObjClose();
						vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (Product) response: " + vFTDIStatus.ToString();
						return false;   //Esce errore
					}
				}

				//Write serial number descriptor
				for ( Ix = 0 ; Ix <= SerNumbLen ; Ix++ ) {
					Ix64 = (ushort)(sn_desc_ptr + Ix);
					vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(Ix64, vfEEPromDataBuffer[Ix64]);
					if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
						FTDI_ObjClose();
						vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (Serial Number) response: " + vFTDIStatus.ToString();
						return false;   //Esce errore
					}
				}
				//then write control eeprom
				vFTDIStatus = FTDI_Obj.WriteEEPROMLocation(cfEE_CS_Loc, vfEEPromCheckSum);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					vfCOMErrorHandle = "FTDI chip WriteEEPROMLocation() (CheckSum) response: " + vFTDIStatus.ToString();
					return false;   //Esce errore
				}
				// CyclePort makes the device leave the bus and enumerate again, so the host sees
				// the new descriptors.
				vFTDIStatus = FTDI_Obj.CyclePort();
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					FTDI_ObjClose();
					vfCOMErrorHandle = "FTDI chip ResetDevice() response: " + vFTDIStatus.ToString();
					return false;   //Esce errore
				}
				FTDI_ObjClose();
				return true;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}


		/// <summary>
		/// Returns the pin bit when aState is true and 0 otherwise. OR-ing the mask helpers builds
		/// the aCBusState byte for sFTDICBusCtrl, for example fReset_1_Mask(true) | fMDMask(true) =
		/// 0x0A.
		/// </summary>
		public byte fReset_1_Mask(bool aState) {
			try {
				if ( aState ) {
					return cf_RES_1_Pin;
				} else {
					return 0x00;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return 0x00;
			}
		}


		/// <summary>
		/// Returns cf_RES_2_Pin (0x04) when aState is true, else 0.
		/// </summary>
		public byte fReset_2_Mask(bool aState) {
			try {
				if ( aState ) {
					return cf_RES_2_Pin;
				} else {
					return 0x00;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return 0x00;
			}
		}


		/// <summary>
		/// Returns cf_MD_Pin (0x02) when aState is true, else 0.
		/// </summary>
		public byte fMDMask(bool aState) {
			try {
				if ( aState ) {
					return cf_MD_Pin;
				} else {
					return 0x00;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return 0x00;
			}
		}

		/// <summary>
		/// Returns cf_PC7_Pin (0x01) when aState is true, else 0.
		/// </summary>
		public byte fPC7Mask(bool aState) {
			try {
				if ( aState ) {
					return cf_PC7_Pin;
				} else {
					return 0x00;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return 0x00;
			}
		}

		/// <summary>
		/// Sets the four CBUS outputs to the levels in the low nibble of aCBusState. It opens the
		/// device like the other operations, seeds CB_state from the chip, updates each bit through
		/// PinsSet, writes the byte and closes the handle. The log in finally times the whole call.
		/// </summary>
		public bool sFTDICBusCtrl(byte aCBusState, string callerDesc) {
			var vFTDIStatus = new FTDI.FT_STATUS();
			bool vPinsSetOk;
			Stopwatch watch = new Stopwatch();
			watch.Reset();
			watch.Start();
			try {
				vfBolConnOpen = false;
				if ( ! IsFTDIObjectOpen() ) {
					if ( COM_Fixed ) {
						// Open the COM port directly using the LocID
						byte retU = FTDI_Open_Com_Direct(false, 0, (int)FTDI_LocID);
						if ( retU != cf_OK ) {
							// No card found or other error
							return false;
						}
					} else {
						byte retU = sFTDIGetDevices(0, "sFTDICBusCtrl[COMHandle]");
						if ( retU == cf_OK ) {
							vFTDIStatus = FTDI_Obj.OpenByLocation(FTDI_LocID);
							if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
								FTDI_ObjClose();
								vfCOMErrorHandle = "FTDI chip vfLocalIDDevice() response: " + vFTDIStatus.ToString();
								return false;
							}
						} else {
							//Qui devo parlare della connessione
							if ( retU >= ca_ErrorConn.Length ) {
								vfCOMErrorHandle = "Software problem! Developer, what did you do? - see the ca_ErrorConn array...";
							} else {
								vfCOMErrorHandle = ca_ErrorConn[retU];
							}
							return false;
						}
					}
				}

				//Non effettua il controllo del card reader Addon
				//Legge lo stato dei pin CBus e salva i dati in una variabile.
				vFTDIStatus = FTDI_Obj.GetPinStates( ref CB_state);// stato dei 4 led
				// A failed pin read returns before CB_state is modified.
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					return false;
				}

				//If current bit state 1 then insert value 1 or reset mask for a specific bit
				if ( (aCBusState & cf_RES_1_Pin) == 0 ) {
					// Each bit is tested on its own. aCBusState 0x0A gives RES_1 high, RES_2 low,
					// MD high and PC7 low, and the byte written is 0xFA.
					vPinsSetOk = PinsSet(cf_RES_1_Pin, 0);
				} else {
					vPinsSetOk = PinsSet(cf_RES_1_Pin, 1);
				}
				if ( ! vPinsSetOk ) {
					FTDI_ObjClose();
					FTDI_LocID = 0;
					vfCOMErrorHandle = "PinsSet RES Pin error";
					return false;
				}
				if ( (aCBusState & cf_RES_2_Pin) == 0 ) {
					vPinsSetOk = PinsSet(cf_RES_2_Pin, 0);
				} else {
					vPinsSetOk = PinsSet(cf_RES_2_Pin, 1);
				}
				if ( ! vPinsSetOk ) {
					FTDI_ObjClose();
					FTDI_LocID = 0;
					vfCOMErrorHandle = "PinsSet Reset_2 Pin error";
					return false;
				}
				if ( (aCBusState & cf_MD_Pin) == 0 ) {
					vPinsSetOk = PinsSet(cf_MD_Pin, 0);
				} else {
					vPinsSetOk = PinsSet(cf_MD_Pin, 1);
				}
				if ( ! vPinsSetOk ) {
					FTDI_ObjClose();
					FTDI_LocID = 0;
					vfCOMErrorHandle = "PinsSet MD Pin error";
					return false;
				}
				if ( (aCBusState & cf_PC7_Pin) == 0 ) {
					vPinsSetOk = PinsSet(cf_PC7_Pin, 0);
				} else {
					vPinsSetOk = PinsSet(cf_PC7_Pin, 1);
				}
				if ( ! vPinsSetOk ) {
					FTDI_ObjClose();
					FTDI_LocID = 0;
					vfCOMErrorHandle = "PinsSet PC7 Pin error";
					return false;
				}
				//Scrive i pin su CBUS
				FTDIWritePinSet(CB_state);
				FTDI_ObjClose();
				return true;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			} finally {
				Log("sFTDICBusCtrl  in " + Strings.Format(watch.Elapsed.TotalMilliseconds, "0") + " ms ---------");
			}
		}

		/// <summary>
		/// Derives the card number and the new EEPROM word 0x05 from the modem status byte and the
		/// old word. For each line the card bit is set when the pin level matches the old word's
		/// bit (both low or both set), and the new word's bit is the inverse of the card bit.
		/// Example: old word 0x0000 with only RI high (0x40) gives aCard_Pin 0x0E and new word
		/// 0x8000.
		/// </summary>
		public bool fGetModemStatus(ref byte aCard_Pin, ref ushort aPerCtrlNew, ushort aPerCtrlOld, ref FTDI aObjFTDI) {
			byte vBDM = default;
			try {
				FTDI.FT_STATUS vFTDIStatus = aObjFTDI.GetModemStatus(ref vBDM);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					return false;   //Esce errore
				}
				// The new word starts as the old one, so bits other than the four line bits pass
				// through unchanged.
				aPerCtrlNew = aPerCtrlOld;
				// Starts at 0, so the clearing branches below leave it as it is and only the
				// setting branches add bits.
				aCard_Pin = 0;
				if ( (aPerCtrlOld & cf_DPC_RI) == 0 ) {// Bit RI
					if ( (vBDM & cf_RI) == 0 ) {// Pin RI
						aCard_Pin = Convert.ToByte(aCard_Pin | cf_BIT_RI);
						// 0x7FFF clears the RI bit (0x8000); 0xDFFF, 0xBFFF and 0xF7FF do the same
						// for DSR, DCD and CTS.
						aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew & 0x7FFF);
					} else {
						aCard_Pin = Convert.ToByte(aCard_Pin & ~cf_BIT_RI);
						aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew | cf_DPC_RI);
					}
				} else if ( (vBDM & cf_RI) == 0 ) {//Bit RI
					aCard_Pin = Convert.ToByte(aCard_Pin & ~cf_BIT_RI);
					aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew | cf_DPC_RI);
				} else { //Pin RI
					aCard_Pin = Convert.ToByte(aCard_Pin | cf_BIT_RI);
					aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew & 0x7FFF);
				}
				if ( (aPerCtrlOld & cf_DPC_DSR) == 0 ) { //Bit DSR
					if ( (vBDM & cf_DSR) == 0 ) {//Pin DSR
						aCard_Pin = Convert.ToByte(aCard_Pin | cf_BIT_DSR);
						aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew & 0xDFFF);
					} else {
						aCard_Pin = Convert.ToByte(aCard_Pin & ~cf_BIT_DSR);
						aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew | cf_DPC_DSR);
					}
				} else if ( (vBDM & cf_DSR) == 0 ) {//Bit DSR
					aCard_Pin = Convert.ToByte(aCard_Pin & ~cf_BIT_DSR);
					aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew | cf_DPC_DSR);
				} else { //Pin DSR
					aCard_Pin = Convert.ToByte(aCard_Pin | cf_BIT_DSR);
					aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew & 0xDFFF);
				}
				if ( (aPerCtrlOld & cf_DPC_DCD) == 0 ) {//Bit DCD
					if ( (vBDM & cf_DCD) == 0 ) {//Pin DCD
						aCard_Pin = Convert.ToByte(aCard_Pin | cf_BIT_DCD);
						aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew & 0xBFFF);
					} else {
						aCard_Pin = Convert.ToByte(aCard_Pin & ~cf_BIT_DCD);
						aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew | cf_DPC_DCD);
					}
				} else if ( (vBDM & cf_DCD) == 0 ) {//Bit DCD
					aCard_Pin = Convert.ToByte(aCard_Pin & ~cf_BIT_DCD);
					aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew | cf_DPC_DCD);
				} else { //Pin DCD
					aCard_Pin = Convert.ToByte(aCard_Pin | cf_BIT_DCD);
					aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew & 0xBFFF);
				}
				if ( (aPerCtrlOld & cf_DPC_CTS) == 0 ) {//Bit CTS
					if ( (vBDM & cf_CTS) == 0 ) {//Pin CTS
						aCard_Pin = Convert.ToByte(aCard_Pin | cf_BIT_CTS);
						aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew & 0xF7FF);
					} else {
						aCard_Pin = Convert.ToByte(aCard_Pin & ~cf_BIT_CTS);
						aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew | cf_DPC_CTS);
					}
				} else if ( (vBDM & cf_CTS) == 0 ) {//Bit CTS
					aCard_Pin = Convert.ToByte(aCard_Pin & ~cf_BIT_CTS);
					aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew | cf_DPC_CTS);
				} else { //Pin CTS
					aCard_Pin = Convert.ToByte(aCard_Pin | cf_BIT_CTS);
					aPerCtrlNew = Convert.ToUInt16(aPerCtrlNew & 0xF7FF);
				}
				return true;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}


		/// <summary>
		/// Builds the card number from EEPROM word 0x05 alone: each clear line bit sets the
		/// matching card bit. Example: 0x8000 gives 0x0E and 0x0000 gives 15. aPerCtrl is passed by
		/// ref but only read.
		/// </summary>
		public byte fCardDetect(ref ushort aPerCtrl) {
			byte returnValue = default;
			try {
				returnValue = 0;
				if ( (aPerCtrl & cf_DPC_RI) == 0 ) {
					returnValue = Convert.ToByte(returnValue | cf_BIT_RI);
				}
				if ( (aPerCtrl & cf_DPC_DSR) == 0 ) {
					returnValue = Convert.ToByte(returnValue | cf_BIT_DSR);
				}
				if ( (aPerCtrl & cf_DPC_DCD) == 0 ) {
					returnValue = Convert.ToByte(returnValue | cf_BIT_DCD);
				}
				if ( (aPerCtrl & cf_DPC_CTS) == 0 ) {
					returnValue = Convert.ToByte(returnValue | cf_BIT_CTS);
				}
				return returnValue;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return 0;
			}
		}


		/// <summary>
		/// Combines EEPROM word 0x05 with the modem status byte. A card bit is set when the line
		/// bit is clear and the pin is low, or the line bit is set and the pin is high, the same
		/// rule fGetModemStatus uses. Example: word 0x8000 with only RI high gives 0x0F.
		/// </summary>
		public byte fCardDetectUnpr(ref ushort aPerCtrl, ref byte vCard_Pin_Read) {
			byte returnValue = default;
			try {
				returnValue = 0;
				if ( (aPerCtrl & cf_DPC_RI) == 0 ) {//bit
					if ( (vCard_Pin_Read & cf_RI) == 0 ) {
						returnValue = Convert.ToByte(returnValue | cf_BIT_RI);//pin
					}
				} else if ( (vCard_Pin_Read & cf_RI) == cf_RI ) {
					returnValue = Convert.ToByte(returnValue | cf_BIT_RI);
				}
				if ( (aPerCtrl & cf_DPC_DSR) == 0 ) {//bit
					if ( (vCard_Pin_Read & cf_DSR) == 0 ) {
						returnValue = Convert.ToByte(returnValue | cf_BIT_DSR);//pin
					}
				} else if ( (vCard_Pin_Read & cf_DSR) == cf_DSR ) {
					returnValue = Convert.ToByte(returnValue | cf_BIT_DSR);
				}
				if ( (aPerCtrl & cf_DPC_DCD) == 0 ) {//bit
					if ( (vCard_Pin_Read & cf_DCD) == 0 ) {
						returnValue = Convert.ToByte(returnValue | cf_BIT_DCD);//pin
					}
				} else if ( (vCard_Pin_Read & cf_DCD) == cf_DCD ) {
					returnValue = Convert.ToByte(returnValue | cf_BIT_DCD);
				}
				if ( (aPerCtrl & cf_DPC_CTS) == 0 ) {//bit
					if ( (vCard_Pin_Read & cf_CTS) == 0 ) {
						returnValue = Convert.ToByte(returnValue | cf_BIT_CTS);//pin
					}
				} else if ( (vCard_Pin_Read & cf_CTS) == cf_CTS ) {
					returnValue = Convert.ToByte(returnValue | cf_BIT_CTS);
				}
				return returnValue;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return 0;
			}
		}

		/// <summary>
		/// Changes one bit of the cached CB_state without touching the chip; FTDIWritePinSet sends
		/// it. aState 1 sets the bit and any other value clears it. An unknown pin mask returns
		/// false and leaves CB_state unchanged. The upper nibble is then forced to 0xF0, so the
		/// byte written keeps all four lines as outputs.
		/// </summary>
		public bool PinsSet(int aCB_Pin, int aState) {
			try {
				switch ( aCB_Pin ) {
					case cf_PC7_Pin: {// set pin 0 
						if ( aState == 1 ) {
							CB_state = Convert.ToByte(CB_state | 0x01);
						} else {
							CB_state = Convert.ToByte(CB_state & 0xFE);
						}
						break;
						}
					case cf_MD_Pin: {// set pin 1 
						if ( aState == 1 ) {
							CB_state = Convert.ToByte(CB_state | 0x02);
						} else {
							CB_state = Convert.ToByte(CB_state & 0xFD);
						}
						break;
						}
					case cf_RES_2_Pin: {// set pin 2 
						if ( aState == 1 ) {
							CB_state = Convert.ToByte(CB_state | 0x04);
						} else {
							CB_state = Convert.ToByte(CB_state & 0xFB);
						}
						break;
						}
					case cf_RES_1_Pin: {// set pin 3 
						if ( aState == 1 ) {
							CB_state = Convert.ToByte(CB_state | 0x08);
						} else {
							CB_state = Convert.ToByte(CB_state & 0xF7);
						}
						break;
						}
					default: {
							return false;
						}
				}
				// set from 4th to 7th bit to out
				CB_state = Convert.ToByte(CB_state | cf_CBUSMaskCBusOut);//0xF0
				return true;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}

		/// <summary>
		/// Sends a whole CBUS byte (directions in the high nibble, levels in the low nibble) with
		/// mode 0x20; returns false when SetBitMode fails.
		/// </summary>
		public bool FTDIWritePinSet(byte CB_State) {
			FTDI.FT_STATUS vFTDIStatus = default;
			try {
				vFTDIStatus = FTDI_Obj.SetBitMode(CB_State, cf_CBUSBitBangMode);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					return false;   //Esce errore
				}
				return true;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}


		/// <summary>
		/// Read-modify-write of one CBUS line on the chip itself: it reads the live levels, changes
		/// the chosen bit as PinsSet does, forces the four direction bits and writes. It works on a
		/// local copy, so CB_state is not updated. It does not open FTDI_Obj itself.
		/// </summary>
		public bool sFTDIPinsSet(int aCB_Pin, byte vCB_State1, int aState) {
			byte vCBStatus = default;
			Stopwatch watch = new Stopwatch();
			watch.Reset();
			watch.Start();
			FTDI.FT_STATUS vFTDIStatus;
			try {
				//Legge lo stato attuale dei pin di CB
				vFTDIStatus = FTDI_Obj.GetPinStates(ref vCBStatus);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					return false;   //Esce errore
				}
				//Modifica il pin seconda la richiesta
				switch ( aCB_Pin ) {
					case cf_PC7_Pin: {// set pin 0 
							if ( aState == 1 ) {
								vCBStatus = Convert.ToByte(vCBStatus | 0x01);
							} else {
								vCBStatus = Convert.ToByte(vCBStatus & 0xFE);
							}
							break;
						}
					case cf_MD_Pin: {// set pin 1 
							if ( aState == 1 ) {
								vCBStatus = Convert.ToByte(vCBStatus | 0x02);
							} else {
								vCBStatus = Convert.ToByte(vCBStatus & 0xFD);
							}
							break;
						}
					case cf_RES_2_Pin: {// set pin 2 
							if ( aState == 1 ) {
								vCBStatus = Convert.ToByte(vCBStatus | 0x04);
							} else {
								vCBStatus = Convert.ToByte(vCBStatus & 0xFB);
							}
							break;
						}
					case cf_RES_1_Pin: {// set pin 3 
							if ( aState == 1 ) {
								vCBStatus = Convert.ToByte(vCBStatus | 0x08);
							} else {
								vCBStatus = Convert.ToByte(vCBStatus & 0xF7);
							}
							break;
						}
					default: {
							return false;
						}
				}
				//Set from 4th to 7th bit to out
				vCBStatus = Convert.ToByte(vCBStatus | 0xF0);
				//Scrive il nuovo valore sul bus
				vFTDIStatus = FTDI_Obj.SetBitMode(vCBStatus, cf_CBUSBitBangMode);
				if ( vFTDIStatus != FTDI.FT_STATUS.FT_OK ) {
					return false;   //Esce errore
				}
				return true;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;

				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			} finally {
				Log(">>> sFTDIPinsSet " + aCB_Pin + " in " + Strings.Format(watch.Elapsed.TotalMilliseconds, "0") + " ms");
			}
		}

		#region serialport
		/// <summary>
		/// Opens vStrCOMport at vCOMBaudRate with 8 data bits, no parity, one stop bit, no
		/// handshake, 5-second read and write timeouts and 8192-byte buffers, then sets
		/// vfBolConnOpen. An already open port is closed first so the new settings take effect.
		/// Denied access returns false without a message box; other failures show one.
		/// </summary>
		public bool fBolOpenPort(string vStrCOMport, int vCOMBaudRate) {
			try {
				if ( vfObjSerial == null ) {
					return false;
				} else {
					//v18b - improve landed-flash speed
					//first of the all verify that the comport is already open, if yes close it to reopen with a new setting speed
					if ( vfObjSerial.IsOpen ) {
						vfObjSerial.Close();
					}
					//v18b - improve landed-flash speed
					vfObjSerial.ReadBufferSize = cfMaxBufferSizeSerialPort;
					vfObjSerial.WriteBufferSize = cfMaxBufferSizeSerialPort;
					vfObjSerial.PortName = vStrCOMport;
					vfObjSerial.BaudRate = vCOMBaudRate;
					vfObjSerial.Parity = Parity.None;
					vfObjSerial.DataBits = 8;
					vfObjSerial.StopBits = StopBits.One;
					vfObjSerial.Handshake = Handshake.None;
					vfObjSerial.ReadTimeout = 5000;
					vfObjSerial.WriteTimeout = 5000;
					// vfBolConnOpen is set only after Open returns without throwing.
					vfObjSerial.Open();
					vfBolConnOpen = true;
					return true;
				}
			} catch ( UnauthorizedAccessException EX_ACC ) {
				Exception e = EX_ACC;
				return false;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}

		public bool fIsOpenPort() {
			try {
				if ( vfObjSerial == null ) {
					return false;
				} else {
					if ( vfObjSerial.IsOpen ) {
						return true;
					} else {
						return false;
					}
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}

		/// <summary>
		/// Changes the speed of the port in place: NewBaudRateValue 0xC0 (192) gives 192 * 100 =
		/// 19200.
		/// </summary>
		public bool NewBaudRateCom() {
			try {
				if ( vfObjSerial == null ) {
					return false;
				} else {
					vfObjSerial.BaudRate = NewBaudRateValue * 100;
					return true;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}

		/// <summary>
		/// Closes the port and drops the SerialPort object; fBolOpenPort then returns false because
		/// the object is null.
		/// </summary>
		public void sKillSerialPort() {
			try {
				sCloseSerialPort();
				vfObjSerial = null;
				return;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
			}
		}

		/// <summary>
		/// Clears vfBolConnOpen even when there is no port object or it is already closed.
		/// </summary>
		public void sCloseSerialPort() {
			try {
				vfBolConnOpen = false;
				if ( vfObjSerial != null ) {
					if ( vfObjSerial.IsOpen ) {
						vfObjSerial.Close();
					}
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
			}
		}

		/// <summary>
		/// Discards unread input first, so the next fSerialRead sees only bytes that arrive after
		/// this write. Write can time out after the write timeout set in fBolOpenPort.
		/// </summary>
		public void sSerialWrite(ref byte[] aByteBuffer) {
			try {
				ResetInbuff();
				if ( ! Information.IsNothing(vfObjSerial) ) {
					// Mono's SerialPort does not implement ReceivedBytesThreshold (1 is the default anyway).
					try { vfObjSerial.ReceivedBytesThreshold = 1; } catch ( NotImplementedException ) { }
					vfObjSerial.Write(aByteBuffer, 0, aByteBuffer.Length);
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
			}
		}

		/// <summary>
		/// Sends a single byte without discarding pending input, unlike sSerialWrite.
		/// </summary>
		public void sSerialWriteOneByte(ref byte aOneByte) {
			try {
				byte[] vByteArray = new byte[1];
				vByteArray[0] = aOneByte;
				if ( ! Information.IsNothing(vfObjSerial) ) {
					try { vfObjSerial.ReceivedBytesThreshold = 1; } catch ( NotImplementedException ) { }
					vfObjSerial.Write(vByteArray, 0, 1);
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
			}
		}

		/// <summary>
		/// Copies whatever is waiting now into the cleared afByteSerialBuffer and returns the
		/// count, without waiting for data. 0 means nothing was waiting (or an exception occurred);
		/// -1 means 8192 or more bytes were waiting and none were read.
		/// </summary>
		public int fSerialRead() {
			try {
				int vPacketLength = 0;

				Array.Clear(afByteSerialBuffer, 0, afByteSerialBuffer.Length);
				vPacketLength = vfObjSerial.BytesToRead;
				if ( vPacketLength >= cfMaxBufferSizeSerialPort ) {
					vfCOMErrorHandle = "Read error: Packet too big";
					return -1;
				}
				if ( vPacketLength > 0 ) {
					vfObjSerial.Read(afByteSerialBuffer, 0, vPacketLength);
				}
				return vPacketLength;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return 0;
			}
		}

		/// <summary>
		/// Returns true only when exactly one byte is waiting and it equals aOneByte. With zero or
		/// several bytes waiting nothing is consumed and it returns false. A single wrong byte is
		/// consumed and error text is set.
		/// </summary>
		public bool fSerialFindOneByte(ref byte aOneByte) {
			try {
				int vPacketLength = vfObjSerial.BytesToRead;
				if ( vPacketLength == 1 ) {
					// The expression works out to a length of 1.
					byte[] vPacket = new byte[vPacketLength - 1 + 1];
					vfObjSerial.Read(vPacket, 0, vPacketLength);
					if ( vPacket[0] == aOneByte ) {
						return true;
					} else {
						vfCOMErrorHandle = "What happened? Which char did you receive?";
						return false;
					}
				} else {
					return false;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}

		/// <summary>
		/// Drops unread input when any is waiting; sSerialWrite calls it before sending.
		/// </summary>
		public void ResetInbuff() {
			try {
				if ( !Information.IsNothing(vfObjSerial) && vfObjSerial.BytesToRead != 0 ) {
					vfObjSerial.DiscardInBuffer();
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
			}
		}


		/// <summary>
		/// Sets the RTS output level on the port; nothing happens when the port object is null.
		/// </summary>
		public void sRtsIOEnable(ref bool aState) {
			try {
				if ( ! Information.IsNothing(vfObjSerial) ) {
					vfObjSerial.RtsEnable = aState;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
			}
		}


		/// <summary>
		/// Sets the DTR output level on the port; nothing happens when the port object is null.
		/// </summary>
		public void sDtrIOEnable(ref bool aState) {
			try {
				if ( (!Information.IsNothing(vfObjSerial)) ) {
					vfObjSerial.DtrEnable = aState;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
			}
		}

		/// <summary>
		/// Returns the DCD input level, or false when the port object is null or the read throws.
		/// </summary>
		public bool fDcdIORead() {
			try {
				if ( !Information.IsNothing(vfObjSerial) ) {
					return vfObjSerial.CDHolding;
				} else {
					return false;
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}
		#endregion
		/// <summary>
		/// Computes the checksum in the form this code writes to word 0x7F. Starting from 0xAAAA,
		/// it XORs each word in and rotates the 16-bit result left by one, over words 0x00 to 0x11
		/// and 0x40 to 0x7E. Example first step: 0xAAAA ^ 0x0000 = 0xAAAA, which rotates to 0x5555.
		/// </summary>
		public ushort fEEPromCheckSumCalc(ref ushort[] aDataBuffer) {
			ushort vRegOut = cfEE_CS_Init;
			ushort Ix = 0;
			int vRegXor = 0;
			ushort vFTDIEEPROMWordLoc = cfEE_CS_Loc;
			try {
				while ( Ix < vFTDIEEPROMWordLoc ) {
					// Cast to ushort first, so the later >> 15 brings the top bit of a 16-bit
					// value down to bit 0.
					vRegXor = (ushort)(aDataBuffer[Ix] ^ vRegOut);
					// The ushort cast drops bit 16 of the left shift, completing a 16-bit rotate.
					vRegOut = (ushort)((ushort)(vRegXor << 1) | (ushort)(vRegXor >> 15));  //--> rotate 1 dig left
					Ix = (ushort)(Ix + 1);
					// The loop bound 0x7F is tested after this jump, so the last word folded in is
					// 0x7E.
					if ( Ix == cfEE_Data_Jump )
						Ix = cfEE_Data_Landed;
				}
				return vRegOut;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return vRegOut;
			}
		}


		//Returns: Boolean
		//IsFTDIconfigured
		public bool IsFTDIconfigured() {
			//v18f Due to the problem with Timer!!
			return FTDIConfigured;
		}



		/// <summary>
		/// Returns true when the target device cannot be found or opened, false when it can. With
		/// COM_Fixed the list step is skipped and delay has no effect. Otherwise delay is the wait
		/// count for sFTDIGetDevices, so delay 3 reports disconnected on the first two polls while
		/// cf_WAIT_LIST comes back. An exception counts as connected.
		/// </summary>
		public bool IsFTDIdisconnect(uint delay) {

			try {
				if ( COM_Fixed ) {
					//v17a------------
					//first -> find the targeted FTDI Com port
					//If targeted FTDI Com is not present, fine

					if ( FTDI_Open_Com_Direct(false, delay, (int)FTDI_LocID) == cf_OK ) {
						return false;
					} else {
						return true;
					}
				} else {
					if ( sFTDIGetDevices(delay, "sUnmountUSB[F5Mboot]") == cf_OK )
						return false;
					else {
						return true;
					}
				}
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}


		//Check status of FTDI_Obj member object,not
		//underlying hardware, which determines whether
		//Object can be used without recreating or redefining
		//Arguments: None
		//Returns: Boolean
		//Gets Status of FTDI object
		public bool IsFTDIObjectOpen() {
			if ( FTDI_Obj.IsOpen ) {
				return true;
			} else {
				return false;
			}
		}


		/// <summary>
		/// Sets the read timeout in milliseconds; returns false when the port object is null or the
		/// value is rejected.
		/// </summary>
		public bool fSetSerialReadTimeout(int value) {
			try {
				vfObjSerial.ReadTimeout = value;
				return true;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return false;
			}
		}

		/// <summary>
		/// Returns 0 when the timeout cannot be read.
		/// </summary>
		public int fGetSerialReadTimeout() {
			try {
				return vfObjSerial.ReadTimeout;
			} catch ( Exception EX ) {
				Exception e = EX;
				vfStrErrorString = "Class name: " + Name + Constants.vbCrLf + Constants.vbCrLf
									+ "Error source: " + e.Source + Constants.vbCrLf + Constants.vbCrLf
									+ "Error StackTrace: " + e.StackTrace + Constants.vbCrLf + Constants.vbCrLf
									+ "Error Message: " + e.Message;
				Interaction.MsgBox(vfStrErrorString, Constants.vbOKOnly);
				return 0;
			}
		}


		//Interface members
		//-------------------- LOG and ERR STRING utility ----------------------------
		public delegate void StampaDel(string s);
		/// <summary>
		/// Log sink given to the constructor; Log passes each timing line to it.
		/// </summary>
		StampaDel Stampa;

		/// <summary>
		/// Maintained for further upgrades
		/// </summary>
		/// <param name="s"></param>
		public void Log(string s) {
			// Exceptions from the sink are swallowed, so a failing logger cannot abort the FTDI
			// operation being timed.
			try {
				if ( Stampa != null ) {
					Stampa(s);
				}
			} catch ( Exception ex ) {
				//non fare niente, tanto e un log di debug quindi lo so io il perche
			}
		}


	} //-- End of COMHandle
} //--End of namespace
