/*
 * Drives a Windows COM port through a raw Win32 handle: it opens and configures the port, sends
 * and reads bytes, and echoes traffic to the console and a diagnostics form. Connect opens the
 * device, applies the settings through SetUpConnection, then sizes and purges the queues and
 * applies CommTimeOuts; Disconnect undoes these steps and zeroes the handle. Read takes a snapshot
 * of the queue, then either reads byte by byte until a terminator or reads what is already queued.
 * It translates bytes through CharSetLookupTable, drops control bytes in text mode and raises
 * CommsEvent, whose handler formats the bytes for display. The handle, the current settings object
 * and the per-direction line buffers are state shared by these methods; a zero handle means
 * disconnected. Settings also convert to and from connection strings such as "COM1:9600,n,8,1,rx".
 */
using System;
using System.Drawing;
using System.Resources;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Valmebex.Win32;
using Valmebex.Diagnostics;
using Valmebex.Utilities;
using DalleRex.CommonLib;
using Microsoft.Win32;

namespace Valmebex.SerialComms{


	/// <summary>
	/// Summary description for SerialPort.
	/// </summary>
	public partial class SerialPort:IDisposable
		{
		#region Constructor Destructor Dispose

		/// <summary>
		/// Chains to the Form overload with null, so no parent Closing hook is attached and cleanup
		/// depends on Dispose or the finaliser.
		/// </summary>
		public SerialPort():this(null){}
		#endregion

		/// <summary>
		/// Carriage return followed by line feed, held as chars.
		/// </summary>
		readonly char[] ASCII_CRLF = new char[2] {(char)0x0d,(char)0x0a};

		/// <summary>
		/// Created with every port instance; OutputDiagnostics writes into it only when the
		/// matching checkbox is ticked, and CleanUp closes it.
		/// </summary>
		private DiagnosticsForm m_objDiagnostics = new DiagnosticsForm();


		/// <summary>
		/// Return the diagnostics form
		/// </summary>
		public DiagnosticsForm DiagnosticsForm{get{return m_objDiagnostics;}}


		/// <summary>
		/// Return whether the diagnostics form is currently visible or not
		/// </summary>
		/// 
		public bool DiagnosticsVisible{get{return m_objDiagnostics.Visible;}}
		

		/// <summary>
		/// When false, Description events are kept off the form, but they are still written to the
		/// console.
		/// </summary>
		public  bool ShowDescriptionsInDiagnostics = true;

		/// <summary>
		/// Output string to the compiler/console and the diagnostics form if visble
		/// </summary>
		/// <param name="strValue"></param>
		/// <param name="eCommsEventType"></param>
		public virtual void OutputDiagnostics(string strValue,CommsEventType eCommsEventType)
			{
			// The finaliser sets this flag before its CleanUp, so disconnect messages raised
			// during finalisation write nothing at all.
			if(!m_bFinallising)
				{
				#region Visual Studio Debug Output Window
				// Console failures are swallowed so that writing diagnostics does not interrupt
				// the comms call that produced them.
				try
					{
					Console.Write(strValue);
					}
				catch
					{
					}
				#endregion

				#region SerialPort Diagnostics Form

				// Transmit, receive and duplex lines always pass this gate; descriptions pass only
				// when ShowDescriptionsInDiagnostics is set.
				if(ShowDescriptionsInDiagnostics || (eCommsEventType != CommsEventType.Description))
					{
					// Defaults: an event type outside the four cases below leaves blnDisplayChoice
					// false, so the form gets nothing.
					Color objColor=DescColor;
					bool blnDisplayChoice=false;
				
					// Each event type is tied to one checkbox and one colour, so the user can
					// filter TX, RX, duplex and description lines separately.
					switch(eCommsEventType)
						{
						case CommsEventType.Transmit:
							{
							blnDisplayChoice=DiagnosticsForm.cbTX.Checked;
							objColor=TXColor;
							break;
							}
						case CommsEventType.Receive:
							{
							blnDisplayChoice=DiagnosticsForm.cbRX.Checked;
							objColor=RXColor;
							break;
							}
						case CommsEventType.DuplexResponse:
							{
							blnDisplayChoice=DiagnosticsForm.cbDuplex.Checked;
							objColor=DuplexColor;
							break;
							}
						
						case CommsEventType.Description:
							{
							blnDisplayChoice=DiagnosticsForm.cbDescription.Checked;
							objColor=DescColor;
							break;
							}
						}

					if(blnDisplayChoice)
						{
						m_objDiagnostics.AddString(strValue,objColor);	
						}
					}
				#endregion
				}			
			}

		/// <summary>
		/// Runs on the form's Load event, which the constructor subscribes. It colours each filter
		/// checkbox like the text it controls, so the checkboxes also act as a colour key.
		/// </summary>
		void DiagnosticsForm_Load(object sender, System.EventArgs e)
			{
			DiagnosticsForm.cbTX.ForeColor=TXColor;
			DiagnosticsForm.cbRX.ForeColor=RXColor;
			DiagnosticsForm.cbDescription.ForeColor=DescColor;
			DiagnosticsForm.cbDuplex.ForeColor=DuplexColor;
			}

		#region Private Variables
		/// <summary>
		/// The reference to the serial port
		/// </summary>
        private IntPtr m_hCommDev=IntPtr.Zero;
        /// <summary>
        /// In seconds. Read multiplies it by 1000 for its TimeoutFlag, and SetUpDefaultTimeouts
        /// uses it for the write timeout constant.
        /// </summary>
        private int m_iTimeoutPeriod = 5;
		/// <summary>
		/// Replaced as a whole by SetUpConnection(settings) and by SetConnectionString; Connect
		/// stores a clone of any settings passed to it.
		/// </summary>
		protected SerialPortSettings m_objSerialPortSettings = new SerialPortSettings();

        /// <summary>
        /// Set by Abort. Read loops test it between bytes, and Read then throws
        /// SCUserCancelException.
        /// </summary>
        private bool m_bCancelFlag = false;
		/// <summary>
		/// Set by the finaliser so that OutputDiagnostics stays silent while the object is
		/// finalised.
		/// </summary>
		private bool m_bFinallising = false;
        /// <summary>
        /// Decides whether Read tags its bytes as a DuplexResponse event or as a Receive event.
        /// </summary>
        private bool m_bReadingBackDuplexResponse = false;

        /// <summary>
        /// The three buffers collect displayed text per direction so that a terminator split across
        /// two events still breaks the diagnostics line; each is emptied once it ends with its
        /// terminator.
        /// </summary>
        private string m_strReceivedBuffer = ""; 
        private string m_strSendBuffer = "";
		private string m_strDuplexBuffer = ""; 
        /// <summary>
        /// Used as the terminator set when ReadUntilTermination is on and the caller of Read
        /// supplies no terminators.
        /// </summary>
        private string m_TerminationChars = "\r"; 

        /// <summary>
        /// When true, every Read waits for a terminator, even a plain length-limited read such as
        /// ReadByte.
        /// </summary>
        private bool m_ReadUntilTermination = false;
		/// <summary>
		/// Saved by Connect, so that SetConnectionString can reopen the port with the same owner
		/// and Owner_KeyDown can be attached to its controls.
		/// </summary>
		protected IWin32Window m_owner=null;


		/// <summary>
		/// Supplies localised message text, such as the connection-failure message thrown by
		/// Connect.
		/// </summary>
		readonly ResourceManager resourceManager = new ResourceManager("SerialComms.Language", typeof(SerialPort).Assembly);
		#endregion

		#region Public Properties

		/// <summary>
		/// Used for opening device in different modes
		/// </summary>
		public bool BinaryData = false;

		/// <summary>
		/// Whether the device has a duplex response to incoming/outgoing data
		/// If it does, then we read this back, and discard it
		/// Even if this is set to true, the amend is only applied when reading data ABOVE a set
		/// number of bytes, to avoid subsequent discarding of replies
		/// </summary>
		public  bool DeviceHasDuplexResponse=false;

		/// <summary>
		/// The period of time (ms) to wait between sending bytes
		/// </summary>
		public  int SendDelay=0;

		/// <summary>
		/// The period of time (ms) to wait before reading bytes
		/// </summary>
		public  int ReceiveDelay=0;

		/// <summary>
		/// The path to the subkey within HKEY_CURRENT_USER in the registry, used for retrieving/storing
		/// serial port settings
		/// </summary>
		public  string RegistryPath="";

		/// <summary>
		/// The registry key to write the serial port information to
		/// </summary>
		public  int RegistryKey=0;

		/// <summary>
		/// The timeouts applied to the serial port
		/// </summary>
		public COMMTIMEOUTS CommTimeOuts;

		/// <summary>
		/// Whether reads are performed using overlapped I/O
		/// </summary>
		public bool UseOverlappedIO=false;


        /// <summary>
        /// Read raises CommsEvent with the raw received bytes; the constructor subscribes
        /// OnSerialPortCommsEvent so the data reaches diagnostics.
        /// </summary>
        public event CommsEventHandler CommsEvent;
        /// <summary>
        /// Raised by Connect only after every setup step succeeded.
        /// </summary>
        public event CommsEventHandler ConnectEvent;
        /// <summary>
        /// Raised by Disconnect while the handle is still open.
        /// </summary>
        public event CommsEventHandler DisconnectEvent;

        #region Events
        /// <summary>
        /// FireCommEvent raises this after every event, once that event's own handler has run.
        /// </summary>
        private event CommsEventHandler EventCompleted;
        #endregion 


        /// <summary>
        /// Look up table for converting from Telemetry character set to SET PROPER ACSII charset
        /// </summary>
		public  CharMap[] CharSetLookupTable;

		/// <summary>
		/// Default maximum byte count for Read, ReadString and GetDefaultMax.
		/// </summary>
		public const int SERIAL_PORT_BUFFER_SIZE = 512;
		/// <summary>
		/// Driver input and output queue sizes that Connect requests through SetupComm.
		/// </summary>
		public const int IN_QUEUE_SIZE = 4096;
		public const int OUT_QUEUE_SIZE = 4096;

		/// <summary>
		/// GSM device character look up table
		/// </summary>
		public static CharMap[] GSMCharSetLookupTable = new CharMap[]
			{
			new CharMap(0x00,0x40),new CharMap(0x01,0xa3),new CharMap(0x02,0x24),new CharMap(0x03,0xa5),
			new CharMap(0x04,0xe8),new CharMap(0x05,0xe9),new CharMap(0x06,0xf9),new CharMap(0x07,0xec),
			new CharMap(0x08,0xf2),new CharMap(0x09,0xc7),new CharMap(0x0b,0xd8),new CharMap(0x0c,0xf8),
			new CharMap(0x0e,0xc5),new CharMap(0x0f,0xe5),new CharMap(0x11,0x5f),new CharMap(0x1c,0xc6),
			new CharMap(0x1d,0xe6),new CharMap(0x1e,0xdf),new CharMap(0x1f,0xc9),new CharMap(0x40,0xb3),
			new CharMap(0x5b,0xc4),new CharMap(0x5c,0xd6),new CharMap(0x5d,0xd1),new CharMap(0x5e,0xdc),
			new CharMap(0x5f,0xa7),new CharMap(0x60,0xbf),new CharMap(0x7b,0xe4),new CharMap(0x7c,0xf6),
			new CharMap(0x7d,0xf1),new CharMap(0x7e,0xfc),new CharMap(0x7f,0xe0)
			};

		/// <summary>
		/// The current serial port settings
		/// </summary>
		public SerialPortSettings Settings
		{
			get{return m_objSerialPortSettings;}
			// Assigning stores the given object itself, not a copy, and if the port is open it
			// applies the settings to the port at once.
			set{SetUpConnection(value);}
		}

		public bool ReadUntilTermination
		{
			get{return m_ReadUntilTermination;}
			set{m_ReadUntilTermination=value;}
		}

		public string TerminationChars
		{
			get{return m_TerminationChars;}
			set{m_TerminationChars=value;}
		}

		public bool IsConnected
		{
			// The connection state comes only from the handle: zero means not connected. GetHandle
			// is virtual, so a derived class decides which handle counts.
			get{return GetHandle()!=IntPtr.Zero;}
		}

		public bool Cancelled
		{
			get{return m_bCancelFlag;}
		}

		/// <summary>
		/// The timeout period in seconds
		/// </summary>
		public int TimeoutPeriod
		{
			get{return m_iTimeoutPeriod;}
			set{m_iTimeoutPeriod=value;}
		}

		#endregion
		#region Serial Port Code

        #region Constructor,Destructor
        public SerialPort(Form objForm)
        {
			// Builds CommTimeOuts before Connect can use it. The write constant takes the
			// TimeoutPeriod current at this point, 5 s by default, and later changes to
			// TimeoutPeriod do not recompute it.
			SetUpDefaultTimeouts();
			// Closing the parent form runs CleanUp, which disconnects the port and closes the
			// diagnostics form.
			if(objForm!=null)objForm.Closing+=new System.ComponentModel.CancelEventHandler(OnParentFormClosed);

			// The internal handlers are subscribed here, so they run before any handlers a caller
			// adds later.
			ConnectEvent+=new CommsEventHandler(OnSerialPortConnect);
			DisconnectEvent+=new CommsEventHandler(OnSerialPortDisconnect);
			CommsEvent+=new CommsEventHandler(OnSerialPortCommsEvent);
			EventCompleted+=new CommsEventHandler(OnEventCompleted);

			// Colours the checkboxes when the diagnostics form first loads.
			m_objDiagnostics.Load+=new EventHandler(DiagnosticsForm_Load);
        }

		~SerialPort()
		{
			// The flag is set before CleanUp so that the Disconnect it calls raises its event
			// without writing diagnostics.
			m_bFinallising=true;
			CleanUp();
		}
		public void Dispose()
		{
			// Shares CleanUp with the finaliser. When already disconnected, Disconnect only zeroes
			// the handle.
			CleanUp();
		}
        #endregion

        private void OnParentFormClosed(object sender, System.ComponentModel.CancelEventArgs e)
        {
			// Runs on the owning form's Closing event, wired in the constructor.
			CleanUp();
		}

		private void OnSerialPortConnect(object sender, SerialCommsEventArgs e)
		{
			// Writes the connect marker as a Description line, which ShowDescriptionsInDiagnostics
			// can hide.
			OutputDiagnostics("*** Connected ***\r",CommsEventType.Description);
		}

		private void OnSerialPortDisconnect(object sender, SerialCommsEventArgs e)
		{
			OutputDiagnostics("*** Disconnected ***\r",CommsEventType.Description);
		}



        /// <summary>
        /// Framing control characters. In binary diagnostics output, a byte equal to EndOfText or
        /// EndOfTransmission ends the displayed line.
        /// </summary>
        public char StartOfHeading = (char)0x01;
        public char EndOfTransmission = (char)0x04;
        public char StartOfText = (char)0x02;
        public char EndOfText = (char)0x03;

        /// <summary>
        /// When empty, transmitted text in diagnostics is not broken on a terminator. SendChar
        /// blanks it for the length of its call.
        /// </summary>
        public string OutgoingStringTerminator = "";
        /// <summary>
        /// A single carriage return. ReadString uses each of its chars as a read terminator, and
        /// diagnostics break received text after it.
        /// </summary>
        public string IncomingStringTerminator = string.Format("{0}", (char)0x0d);

		private static Color TXColor=Color.Black;
		private static Color RXColor=Color.Red;
		private static Color DescColor=Color.Green;
		private static Color DuplexColor=Color.Blue;
		/// <summary>
		/// Off by default, so OnSerialPortCommsEvent displays nothing until it is turned on; direct
		/// calls to OutputDiagnostics do not depend on it.
		/// </summary>
		public  bool OutputConsoleText = false; 
		

		/// <summary>
		/// Comms (Tx/Rx) event handler - main control loop
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSerialPortCommsEvent(object sender, SerialCommsEventArgs e)
		{
			#region Display the data on the output console and/or the diagnostic window
			// Formatting happens only when console text output is switched on.
			if(OutputConsoleText)
				{
				string strDisplayString="";
				string strIncomingString="";
				#region Go through the buffer byte by byte and work out what to display
				for(int i=0;i<e.Buffer.Length;i++)
					{
					byte cChar=e.Buffer[i];
					// Two upper-case hex digits; for example, byte 10 gives "0x0A".
					string strHexValue="0x"+string.Format("{0:X2}",cChar);

					#region Output data in binary lines of text
					// In binary mode, bytes 0x41 then 0x42 display as "0x41 ('A'), 0x42 ('B'), ".
					// A zero byte and bytes of 128 and above show only their hex value.
					if(BinaryData)
						{
						strDisplayString+=strHexValue;
                        if (cChar > 0)
                            {
                            if (cChar < 32) strDisplayString += string.Format(" ({0})", (ASCIIControlChar)cChar);
                            else if (cChar < 128) strDisplayString += string.Format(" (\'{0}\')", Convert.ToChar(cChar));
                            }

						// Compares the byte with the char codes of EndOfText and
						// EndOfTransmission, which are 3 and 4 by default.
						if((cChar == EndOfText)||(cChar == EndOfTransmission))strDisplayString+="\r\n";
						else strDisplayString+=", ";
						}
					#endregion

					#region OUtput data as an ASCII string
					else
						{
						// In text mode a control byte shows as its ASCIIControlChar name in
						// braces; any other byte shows as the char with the same code.
						if(cChar < 32)strDisplayString+="{"+(ASCIIControlChar)cChar+"}";
						else strDisplayString+=Convert.ToChar(cChar);


						#region Spot the string terminators and do newlines at the end of the sequence
					
						// The send buffer is a field, so a terminator split across two transmit
						// events still causes the line break.
						if(e.CommsEventType==CommsEventType.Transmit)
							{
							m_strSendBuffer+=((char)e.Buffer[i]).ToString();

							if((OutgoingStringTerminator != "")&&(m_strSendBuffer.EndsWith(OutgoingStringTerminator)))
								{
								strDisplayString+="\r\n";
								m_strSendBuffer="";
								}
							}
						else if(e.CommsEventType==CommsEventType.Receive)
							{
							m_strReceivedBuffer+=((char)e.Buffer[i]).ToString();

							if((IncomingStringTerminator != "")&&(m_strReceivedBuffer.EndsWith(IncomingStringTerminator)))
								{
								strDisplayString+="\r\n";
								m_strReceivedBuffer="";
								}
							}
						else if(e.CommsEventType==CommsEventType.DuplexResponse)
							{
							m_strDuplexBuffer+=((char)e.Buffer[i]).ToString();

							// Duplex echoes are split on the outgoing terminator, in the same way
							// as transmitted data.
							if((OutgoingStringTerminator != "")&&(m_strDuplexBuffer.EndsWith(OutgoingStringTerminator)))
								{
								strDisplayString+="\r\n";
								m_strDuplexBuffer="";
								}
							}
						else
							{
							// Any other event type collects into a local string, so its terminator
							// matching does not carry over from one event to the next.
							strIncomingString+=((char)e.Buffer[i]).ToString();

							if(strIncomingString.EndsWith(IncomingStringTerminator))
								{
								strDisplayString+="\r\n";
								}				
							}
						#endregion
						}
					#endregion
					}
				#endregion

				#region Display the results from above, in the correct colours etc...
				// Sends the whole formatted event to the console and form as a single string,
				// coloured and filtered by its event type.
				OutputDiagnostics(strDisplayString,e.CommsEventType);
				#endregion
				}
		#endregion
		}

		/// <summary>
		/// Empty, but subscribed in the constructor, so EventCompleted always has at least this
		/// handler.
		/// </summary>
		private void OnEventCompleted(object sender, SerialCommsEventArgs e)
		{
		}
		#region Methods

		/// <summary>
		/// Handle ctrl-alt-f8 or ctrl-alt-f12
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Owner_KeyDown(object sender, KeyEventArgs e)
		{
			// Connect attaches this handler to the owner's controls recursively, so Ctrl+Alt+F8 or
			// Ctrl+Alt+F12 in any of them brings up the diagnostics form.
			if((e.Control) && (e.Alt))
				{
				if((e.KeyCode == Keys.F8)||(e.KeyCode == Keys.F12))
					{
					DiagnosticsForm.Show();
					DiagnosticsForm.BringToFront();
					e.Handled=true;
					}
				}
			}

		/// <summary>
        /// Handle any errors thrown up by the serial port I/O routines
		/// </summary>
		/// <param name="iError"></param>
        public bool HandleCommError(int iError)
        {
			// Raw flags from ClearCommError are cast to ErrorFlags and checked by the overload
			// below.
			return HandleCommError((ErrorFlags)iError);
        }

		/// <summary>
		/// Handle any errors thrown up by the serial port I/O routines
		/// </summary>
		/// <param name="eError"></param>
        public bool HandleCommError(ErrorFlags eError)
        {
			// Every branch below either sets a message or throws, so any non-zero input ends in an
			// exception and only zero returns, with false.
			bool blnError=false;
			if(eError > 0)
				{	
				string strError="";
        
				// Flags are tested in a fixed order and only the first match counts. For example,
				// Break together with RXParity throws SCHardwareBreakException, not the parity
				// message.
				if((eError & ErrorFlags.Break) == ErrorFlags.Break) {
					throw new SCHardwareBreakException();
				}
				else if((eError & ErrorFlags.LPTDeviceNotSelected) == ErrorFlags.LPTDeviceNotSelected) {
					strError="A parallel device is not selected.";
				}
				else if((eError & ErrorFlags.RXFraming) == ErrorFlags.RXFraming) {
					strError="The hardware detected a framing error.";
				}
				else if((eError & ErrorFlags.LPTIOError) == ErrorFlags.LPTIOError) {
					strError="An I/O error occurred during communications with the device.";
				}
				else if((eError & ErrorFlags.ModeUnsupported) == ErrorFlags.ModeUnsupported) {
					strError="The requested mode is not supported, or the hFile parameter is invalid. If this value is specified, it is the only valid error.";
				}
				else if((eError & ErrorFlags.LPTOutOfPaper) == ErrorFlags.LPTOutOfPaper) {
					strError="A parallel device signaled that it is out of paper.";
				}
				else if((eError & ErrorFlags.RXOverrun) == ErrorFlags.RXOverrun) {
					// A character buffer overrun has its own exception type, so callers can catch
					// it apart from the general message exceptions.
					throw new SCCharacterBufferOverrunBreakException();
				}
				else if((eError & ErrorFlags.LPTTimeout) == ErrorFlags.LPTTimeout) {
					strError="A time-out occurred on a parallel device.";
				}
				else if((eError & ErrorFlags.RXOver) == ErrorFlags.RXOver) {
					strError="An input buffer overflow has occurred. There is either no room in the input buffer, or a character was received after the end-of-file (EOF) character.";
				}
				else if((eError & ErrorFlags.RXParity) == ErrorFlags.RXParity) {
					strError="The hardware detected a parity error.";
				}
				else if((eError & ErrorFlags.TXQueueFull) == ErrorFlags.TXQueueFull) {
					strError="The application tried to transmit a character, but the output buffer was full.";
				}
				else
					{
					// Bits not matched above are reported through the enum's ToString text.
					strError=string.Format("Serial Communication Error {0}",eError.ToString());
					}

				if(strError!="")
					{
					blnError=true;
					throw new SerialCommsException(strError);
					}
				}

			return blnError;
        }


        #endregion
		private void CleanUp()
		{
			// Disconnect runs before the form closes, so its disconnect message can still be
			// written to the form.
			Disconnect();
			m_objDiagnostics.Close();
		}

		/// <summary>
		/// Translates the array in place, one byte at a time, using the single-byte overload.
		/// </summary>
		public static void ConvertToASCIICharSet(byte[] arValue,CharMap[] arCharSetLookupTable)
		{
			for(int i=0;i<arValue.Length;i++)
				{
				arValue[i]=ConvertToASCIICharSet(arValue[i],arCharSetLookupTable);
				}
			}

		/// <summary>
		/// Searches the table in order: the first entry whose MappedValue equals the byte gives its
		/// ASCIIValue. A byte not in the table, or a null table, is returned unchanged.
		/// </summary>
		public static byte ConvertToASCIICharSet(byte bValue,CharMap[] arCharSetLookupTable)
			{
			byte bftp=bValue;
			if(arCharSetLookupTable!=null)
				{
				foreach(CharMap objChar in arCharSetLookupTable)
					{
					if(objChar.MappedValue==bValue)
						{
						bftp=objChar.ASCIIValue;
						break;
						}
					}
				}

			return bftp;
			}

		public static void ConvertFromASCIICharSet(byte[] arValue,CharMap[] arCharSetLookupTable)
		{
			for(int i=0;i<arValue.Length;i++)
				{
				arValue[i]=ConvertFromASCIICharSet(arValue[i],arCharSetLookupTable);
				}
			}

		/// <summary>
		/// The reverse lookup: the first entry whose ASCIIValue matches gives its MappedValue, and
		/// anything else is returned unchanged.
		/// </summary>
		public static byte ConvertFromASCIICharSet(byte bValue,CharMap[] arCharSetLookupTable)
			{
			byte bftp=bValue;
			if(arCharSetLookupTable!=null)
				{
				foreach(CharMap objChar in arCharSetLookupTable)
					{
					if(objChar.ASCIIValue==bValue)
						{
						bftp=objChar.MappedValue;
						break;
						}
					}
				}

			return bftp;
			}


		#region Array Comparisons
		/// <summary>
		/// Compare two arrays of bytes, returning true if iLength characters of the two match, returning false otherwise
		/// </summary>
		/// <param name="arBuffer1">The first array to compare</param>
		/// <param name="arBuffer2">The second array to compare</param>
		/// <param name="iLength">The number of bytes to compare</param>
		/// <returns>Whether the function was successful</returns>
		private static bool ArrayCompare(byte[] arBuffer1,byte[] arBuffer2,int iLength)
		{
			// Both arrays must hold at least iLength bytes, otherwise the result is false with no
			// comparison; an iLength of 0 gives true.
			bool blnResult=(arBuffer1.Length >= iLength)&&(arBuffer2.Length >= iLength);

			if(blnResult)
				{
				for(int i=0;(i < iLength)&&(i<arBuffer1.Length)&&(i<arBuffer2.Length);i++)
					{
					if(arBuffer1[i]!=arBuffer2[i])
						{
						blnResult=false;
						break;
						}
					}
				}

			return blnResult;
		}

		/// <summary>
		/// Look for a given byte in an array
		/// </summary>
		/// <param name="arBuffer1">The array to search</param>
		/// <param name="bValue">The value to look for in the array</param>
		/// <returns>Whether the function was successful</returns>
		private static int ArrayIndexOf(byte[] arBuffer1,byte bValue)
		{
			// Returns -1 when the byte is not found or the array is null.
			int iResult=-1;
			if(arBuffer1!=null)
				{
				for(int i=0;i < arBuffer1.Length;i++)
					{
					if(arBuffer1[i]==bValue)
						{
						iResult=i;
						break;
						}
					}
				}

			return iResult;
		}

		/// <summary>
		/// Look for any of the array of given bytes in an array
		/// </summary>
		/// <param name="arBuffer1">The array to search</param>
		/// <param name="bValue">Look for any of the bytes in this array in the array</param>
		/// <returns>Whether the function was successful</returns>
		private static int ArrayIndexOfAny(byte[] arBuffer1,char[] bValues)
		{
			// Terminators are tried in order, so the result is the first position of the first
			// terminator that occurs anywhere. For bytes "A\nB\r" searched with {'\r','\n'}, it
			// gives 3, not 1.
			int iResult=-1;
			if(bValues!=null)
				{
				foreach(char c in bValues)
					{
					iResult=ArrayIndexOf(arBuffer1,(byte)c);
					if(iResult >= 0)break;
					}
				}

			return iResult;
			}
		#endregion

		#region Event Firing
		/// <summary>
		/// The given handler runs first, then EventCompleted; when a_delegate is null, only
		/// EventCompleted runs.
		/// </summary>
		private void FireCommEvent(CommsEventHandler a_delegate,SerialCommsEventArgs objSerialCommsEventArgs)
		{
			if(a_delegate!=null)
				{
				a_delegate(this,objSerialCommsEventArgs);
				}
			if(EventCompleted!=null)
				{
				EventCompleted(this,objSerialCommsEventArgs);
				}
		}
		#endregion
		#region Public Methods and Properties
		public override string ToString()
		{
			return string.Format("(Port: {0}, Rate: {1}, Bits: {2}, Parity : {3}, Stop: {4}, Flow: {5})",
				m_objSerialPortSettings.Port.ToString(),
				m_objSerialPortSettings.BaudRate.ToString(),
				m_objSerialPortSettings.DataBits.ToString(),
				m_objSerialPortSettings.Parity.ToString(),
				m_objSerialPortSettings.StopBits.ToString(),
				m_objSerialPortSettings.FlowControl.ToString());
		}


		/// <summary>
		/// Return the serial ports function handle
		/// </summary>
		/// <returns></returns>
		protected virtual IntPtr GetHandle()
		{
			// IsConnected and every read and status call use this handle.
			return m_hCommDev;
		}


		/// <summary>
		/// Display diagnostics...
		/// </summary>
		/// <param name="Buffer"></param>
		/// <param name="eCommsEventType"></param>
		public void OutputDiagnostics(byte[] Buffer,CommsEventType eCommsEventType)
			{
			// Each byte becomes the char with the same code, so 0xE9 becomes U+00E9; no text
			// encoding is applied.
			string strDisplayString="";
			for(int i=0;i<Buffer.Length;i++)
				{
				byte cChar=Buffer[i];
				strDisplayString+=Convert.ToChar(cChar);
				}

			OutputDiagnostics(strDisplayString,eCommsEventType);
			}

        #region Connect

        public virtual bool Connect()
			{
			// The shorter overloads fill in a null owner and null settings; with null settings the
			// current port number is kept.
			return Connect(null);
			}

		public virtual bool Connect(IWin32Window owner)
			{
			return Connect(owner,null);
			}

		public virtual bool Connect(IWin32Window owner,int iPortNo)
			{
			return Connect(owner,iPortNo,null);
			}

		public virtual bool Connect(IWin32Window owner,SerialPortSettings objSerialPortSettings)
			{
			// With no settings given, the current port number is used, so the existing settings
			// are applied unchanged.
			return Connect(owner,objSerialPortSettings==null?m_objSerialPortSettings.Port:objSerialPortSettings.Port,objSerialPortSettings);
			}

		public virtual bool Connect(IWin32Window owner,int iPortNo,SerialPortSettings objSerialPortSettings)
		{
			// When already connected, it returns true at once, without reopening the port or
			// applying the new settings.
			bool blnSuccess = IsConnected;

			if(blnSuccess==false)
			{
				Cursor OldCursor= Cursor.Current;
				Cursor.Current=Cursors.WaitCursor;

				// Settings are cloned, so later changes to the caller's object do not reach the
				// open port.
				if (objSerialPortSettings != null)
				{
					m_objSerialPortSettings=objSerialPortSettings.Clone();
				}
				// The port argument overrides the port in the settings. Convert.ToByte throws for
				// numbers outside 0–255, which the catch below rethrows.
				m_objSerialPortSettings.Port = Convert.ToByte(iPortNo);

				try
				{
					m_owner=owner;

					// Uses the Win32 device path form, which also serves ports above 9; for
					// example, port 12 opens \\.\COM12. The port is opened for reading and writing
					// with exclusive sharing.
					m_hCommDev = Win32API.CreateFile(
						@"\\.\COM" + m_objSerialPortSettings.Port.ToString(), 
						(GenericRights)(GenericRights.GENERIC_READ | GenericRights.GENERIC_WRITE),
						ShareMode.Exclusive,
						CreationDisposition.OpenExisting,
						FileAttributes.Normal,
						(IntPtr)0
						);

					if(Win32API.IsValidHandle(m_hCommDev))
					{
						// The DCB is applied before queue sizes, purging and timeouts. If
						// SetCommState fails, the handle is closed here and Connect returns false.
						if (SetUpConnection())
						{
							// Asks the driver to signal received characters and an empty transmit
							// queue.
							SerialAPI.SetCommMask(
								m_hCommDev,
								Events.CharReceived | Events.TXQueueEmpty
							);

							//	Set the I/O buffer sizes...
							SerialAPI.SetupComm(m_hCommDev, IN_QUEUE_SIZE, OUT_QUEUE_SIZE);

							//	Clear the send/receive buffers of any pending data...
							SerialAPI.PurgeComm(m_hCommDev, 
								PurgeFunctionFlags.TXAbort|
								PurgeFunctionFlags.RXAbort|
								PurgeFunctionFlags.TXClear|
								PurgeFunctionFlags.RXClear
								);

							// If the timeouts cannot be set, blnSuccess stays false and the
							// finally block disconnects, which closes the handle.
							if(SerialAPI.SetCommTimeouts(m_hCommDev, ref CommTimeOuts))
							{
								// Raises DTR once the port is configured; Disconnect clears it
								// again.
								SerialAPI.EscapeCommFunction(m_hCommDev, EscapeFunctions.SetDTR);

								if(m_owner !=null)
									{
									FormUtilities.RecursiveEventAssign(m_owner as Control,"KeyDown",new KeyEventHandler(Owner_KeyDown));
									}

								blnSuccess =  true;
							}
						}
						else
						{
							Win32API.CloseHandle(m_hCommDev);
							m_hCommDev = IntPtr.Zero;
						}
						if(blnSuccess)
						{
							// ConnectEvent fires only after every setup step has succeeded.
							FireCommEvent(ConnectEvent,new SerialCommsEventArgs(this));
						}
					}
					else
					{
						m_hCommDev = IntPtr.Zero;
						// An invalid handle is reported with the localised connection-failure
						// message.
						throw new SerialCommsException(resourceManager.GetString("srConnectionfailed."));
					}
				}
				catch (Exception e)
				{
                    // The handle is zeroed before the exception is rethrown, so the Disconnect in
                    // finally sees a closed port and does not use the handle.
                    m_hCommDev = IntPtr.Zero;
					throw e;
				}
				finally
				{
					// Restores the cursor on every path, and tears down a partly opened connection
					// whenever Connect did not succeed.
					Cursor.Current=OldCursor;

					if(!blnSuccess)Disconnect();
				}
			}

			return blnSuccess;
		}
        #endregion

        #region Disconnect
        public virtual void Disconnect()
        {
            if (IsConnected)
            {
				Cursor OldCursor= Cursor.Current;
				Cursor.Current=Cursors.WaitCursor;

				try
				{
					// Clears the event mask first. DisconnectEvent fires while the handle is still
					// open, then DTR is dropped, both queues are purged and the handle is closed.
					SerialAPI.SetCommMask(m_hCommDev, 0);
					FireCommEvent(DisconnectEvent,new SerialCommsEventArgs(this));
					SerialAPI.EscapeCommFunction(m_hCommDev, EscapeFunctions.ClearDTR );
					SerialAPI.PurgeComm(m_hCommDev, 
						PurgeFunctionFlags.TXAbort |
						PurgeFunctionFlags.RXAbort |
						PurgeFunctionFlags.TXClear |
						PurgeFunctionFlags.RXClear);

					Win32API.CloseHandle(m_hCommDev);
				}
				finally
				{
					Cursor.Current=OldCursor;
				}
		    }
			// Zeroed in every case, so IsConnected is false afterwards.
			m_hCommDev = IntPtr.Zero;
        }
        #endregion

        public bool FlushPort()
        {
			bool blnResult=false;

            if (IsConnected)
            {
                // Aborts and discards pending I/O in both directions, then clears any error state.
                // The return value reflects only PurgeComm, and it is false when not connected.
                blnResult =SerialAPI.PurgeComm(GetHandle(),
                             PurgeFunctionFlags.TXAbort |
                             PurgeFunctionFlags.RXAbort|
                             PurgeFunctionFlags.TXClear |
                             PurgeFunctionFlags.RXClear);
				int i=0;
                SerialAPI.ClearCommError(GetHandle(), ref i);
            }

			return blnResult;
        }

		public void Abort()
		{
			// Only sets the flag; a running read stops at its next loop check.
			m_bCancelFlag = true;
		}

        public ModemStatusFlags GetCommModemStatus()
        {
            ModemStatusFlags eResult = 0;
            uint iResult;
            // Throws if the status call fails, which includes the case where the port is not open.
            if (SerialAPI.GetCommModemStatus(GetHandle(), out iResult))
            {
                eResult = (ModemStatusFlags)iResult;
            }
            else
            {
                throw new SerialCommsException("GetCommModemStatus failed");
            }
            return eResult;
        }

        public bool EscapeCommFunction(EscapeFunctions a_enuEscapeFunctions)
        {
            return SerialAPI.EscapeCommFunction(GetHandle(), a_enuEscapeFunctions);
        }

        public bool SetCommTimeouts()
        {
            // Reapplies the public CommTimeOuts to the open port, so edits to it take effect
            // without reconnecting.
            return SerialAPI.SetCommTimeouts(GetHandle(), ref CommTimeOuts);
        }

        public static int GetDefaultMax()
        {
            return SERIAL_PORT_BUFFER_SIZE;
        }

        #region Set communications
        private void SetUpDefaultTimeouts()
        {
            CommTimeOuts.ReadIntervalTimeout = 0xFFFFFFFF;
            CommTimeOuts.ReadTotalTimeoutMultiplier = 3;
            CommTimeOuts.ReadTotalTimeoutConstant = 0;
            CommTimeOuts.WriteTotalTimeoutMultiplier = 0;
            // Write timeout in milliseconds, independent of the data length; for example, the
            // default 5 s gives 5000.
            CommTimeOuts.WriteTotalTimeoutConstant = Convert.ToUInt32(TimeoutPeriod) * 1000;
        }

		public bool SetUpConnection()
		{
			// Passing null keeps the stored settings and applies them again.
			return SetUpConnection(null);
		}

		public bool SetUpConnection(BaudRate eBaudRate,Parity eParity, byte bDataBits, StopBits eStopBits, FlowControl eFlowControl)
		{
			// Builds a new settings object on the current port number from the given line
			// parameters.
			return this.SetUpConnection(new SerialPortSettings(m_objSerialPortSettings.Port,eBaudRate,eParity,bDataBits,eStopBits,eFlowControl));
		}

		public bool SetUpConnection(SerialPortSettings a_objSerialPortSettings)
		{
			bool blnSuccess = false;
			# region Setup the serial port rules
			if (a_objSerialPortSettings != null)
			{
				// Stores the object by reference, unlike Connect, which clones it.
				m_objSerialPortSettings = a_objSerialPortSettings;
			}
			#endregion


			// When not connected, the settings are only stored and the method reports success.
			if (IsConnected)
			{
				DCB dcb = new DCB();
				dcb.DCBlength = Marshal.SizeOf(dcb);
				// The current state is read first, so DCB fields not set below keep the driver's
				// values.
				SerialAPI.GetCommState(m_hCommDev,ref dcb);

				#region Setup the serial port params
				// The enum value is used directly as the rate; the same number appears in
				// connection strings, such as 9600.
				dcb.BaudRate = (int)m_objSerialPortSettings.BaudRate;
				dcb.Parity = (byte)m_objSerialPortSettings.Parity;
				dcb.ByteSize = m_objSerialPortSettings.DataBits;
				dcb.StopBits = (byte)m_objSerialPortSettings.StopBits;
				#endregion

				#region Set the rest of the structure up...
				dcb.BinaryMode = true;
				dcb.ParityCheckingEnabled = true;
				dcb.UseErrorChar = false;
				dcb.DiscardNullBytes = false;
				dcb.AbortOnError = false;
				// Each flow-control flag turns on one handshake. With RTSCTS, CTS gates output and
				// RTS becomes a handshake line; without it, RTS is simply held on. DTR/DSR follows
				// the same pattern.
				dcb.OutCTSFlowCheckingEnabled = ((m_objSerialPortSettings.FlowControl & FlowControl.RTSCTS) != 0);
				dcb.RTSControl = (dcb.OutCTSFlowCheckingEnabled) ? RTSFlowControl.Handshake : RTSFlowControl.Enable;
				dcb.OutDSRFlowCheckingEnabled = ((m_objSerialPortSettings.FlowControl & FlowControl.DTRDSR) != 0);
				dcb.DTRControl = (dcb.OutDSRFlowCheckingEnabled) ? DTRFlowControl.Handshake : DTRFlowControl.Enable;
				dcb.DSRSensitivity = false;
				dcb.InXonXoffCheckingEnabled = ((m_objSerialPortSettings.FlowControl & FlowControl.XONXOFF) != 0);
				dcb.OutXonXoffCheckingEnabled = dcb.InXonXoffCheckingEnabled;
				dcb.TXContinueOnXoff = false;
				// Standard XON and XOFF characters (DC1 and DC3), used when XONXOFF is set.
				dcb.XonChar = (byte)0x11;
				dcb.XoffChar = (byte)0x13;
				// XON/XOFF thresholds of 100 bytes in the driver's queues.
				dcb.XonLim = 100;
				dcb.XoffLim = 100;
				#endregion
           				
				blnSuccess=SerialAPI.SetCommState(m_hCommDev,ref dcb);
			}
			else{blnSuccess = true;}
			return blnSuccess;
		}


		/// <summary>
		/// Return the connection string in the format expected by various pieces of control that develops
		/// to date (such as the 1760-ADM 1755-ADM and ModBus)
		/// Format 9600,n,8,1,rx...
		/// </summary>
		/// <returns></returns>
		public string GetConnectionString()
		{
			return GetConnectionString(m_objSerialPortSettings);
		}

		/// <summary>
		/// Return the connection string in the format expected by various pieces of control that develops
		/// to date (such as the 1760-ADM 1755-ADM and ModBus)
		/// Format 9600,n,8,1,rx...
		/// </summary>
		/// <returns></returns>
		public static string GetConnectionString(SerialPortSettings objSerialPortSettings)
		{
			// For example, port 1, 9600, Parity.None, 8 data bits, OneStopBit and RTSCTS give
			// "COM1:9600,n,8,1,r". An unrecognised parity or stop-bit value leaves its field
			// empty.
			string strReturn="";
            if (objSerialPortSettings != null)
            {
                string strParity = "";
                string strStopBits = "";

                switch (objSerialPortSettings.Parity)
                {
                    case Parity.None:
                        strParity = "n";break;
                    case Parity.Even:
                        strParity = "e";break;
                    case Parity.Odd:
                        strParity = "o";break;
                    case Parity.Mark:
                        strParity = "m";break;
                    case Parity.Space:
                        strParity = "s";break;
                }

                switch (objSerialPortSettings.StopBits)
                {
                    case StopBits.OneStopBit:
                        strStopBits = "1";break;
                    case StopBits.OnePt5StopBits:
                        strStopBits = "1.5";break;
                    case StopBits.TwoStopBits:
                        strStopBits = "2";break;
                }

                string strComplementaryFlowControl="";
                // The trailing comma is added only when some flow control is set; the flag letters
                // follow in the order d, r, x.
                if(objSerialPortSettings.FlowControl!=FlowControl.NONE){strComplementaryFlowControl+=",";}

                if((objSerialPortSettings.FlowControl & FlowControl.DTRDSR) == FlowControl.DTRDSR)
                {
                    strComplementaryFlowControl+="d";
                }

                if((objSerialPortSettings.FlowControl & FlowControl.RTSCTS) == FlowControl.RTSCTS)
                {
                    strComplementaryFlowControl+="r";
                }

                if((objSerialPortSettings.FlowControl & FlowControl.XONXOFF) == FlowControl.XONXOFF)
                {
                    strComplementaryFlowControl+="x";
                }

                strReturn =string.Format("COM{0}:{1},{2},{3},{4}",
                    objSerialPortSettings.Port.ToString(),
                    ((int)objSerialPortSettings.BaudRate).ToString(),
                    strParity,
                    objSerialPortSettings.DataBits.ToString(),
                    strStopBits)+strComplementaryFlowControl; 
            }
            else{throw new SerialCommsException("Null object supplied to GetConnectionString");}

			return strReturn;
		}

		public void SetConnectionString(string strConnectionDescription)
		{
			// Parsed into a new settings object, so a failed parse leaves the current settings
			// untouched.
			SerialPortSettings objSerialPortSettings=new SerialPortSettings();
			SetConnectionString(strConnectionDescription,ref objSerialPortSettings);

			if(IsConnected) 
				{
				// A different port needs the port closed and reopened; on the same port the
				// settings are applied in place.
				if(objSerialPortSettings.Port!=m_objSerialPortSettings.Port)
					{
					Disconnect();
					Connect(m_owner,objSerialPortSettings);
					}
				else{SetUpConnection(objSerialPortSettings);}
				}
			else
				{
				// When not connected, a clone is stored for the next Connect.
				m_objSerialPortSettings=objSerialPortSettings.Clone();
				}
		}


		/// <summary>
		/// Accepts the connection string with the format
		/// COM1:9600,n,8,1,rx
		/// </summary>
		/// <param name="objSerialPortSettings"></param>
		public static void SetConnectionString(string strConnectionDescription,ref SerialPortSettings objSerialPortSettings)
		{
			try
			{
				// "COM1:9600,n,8,1,rx" splits into "COM1" and "9600,n,8,1,rx"; the port comes from
				// the first piece and the parameters from the last.
				string[] strRemainder=strConnectionDescription.Split(':');
				// Everything after "COM" is the port: "COM1:" gives 1 and "COM12:" gives 12. A name
				// shorter than 4 characters throws and is reported as an invalid connection string.
				objSerialPortSettings.Port=Convert.ToByte(strRemainder[0].Substring(3));

				strRemainder = strRemainder[strRemainder.Length-1].Split(',');
				// The baud field is parsed as a number and cast, so any integer is accepted as a
				// rate.
				objSerialPortSettings.BaudRate = (BaudRate)Convert.ToInt32(strRemainder[0]);

				// An unknown parity letter leaves Parity unchanged. Fewer than four parameter
				// fields throw, and the catch below wraps that exception.
				switch(strRemainder[1].ToLower())
					{
					case "n":
						objSerialPortSettings.Parity=Parity.None;break;
					case "e":
						objSerialPortSettings.Parity=Parity.Even;break;
					case "o":
						objSerialPortSettings.Parity=Parity.Odd;break;
					case "m":
						objSerialPortSettings.Parity=Parity.Mark;break;
					case "s":
						objSerialPortSettings.Parity=Parity.Space;break;
					}

				objSerialPortSettings.DataBits = Convert.ToByte(strRemainder[2]);

				switch(strRemainder[3])
					{
					case "1":
						objSerialPortSettings.StopBits=StopBits.OneStopBit;break;
					case "1.5":
						objSerialPortSettings.StopBits=StopBits.OnePt5StopBits;break;
					case "2":
						objSerialPortSettings.StopBits=StopBits.TwoStopBits;break;
					}

				// The fifth field is optional, with its letters in any order and any case; for
				// example, "rx" adds RTSCTS and XONXOFF. The flags are ORed onto the object's
				// existing FlowControl.
				if(strRemainder.Length > 4)
					{
					if(strRemainder[4].ToLower().IndexOf("d")>=0)
						{
						objSerialPortSettings.FlowControl |= FlowControl.DTRDSR;
						}

					if(strRemainder[4].ToLower().IndexOf("r")>=0)
						{
						objSerialPortSettings.FlowControl |= FlowControl.RTSCTS;
						}

					if(strRemainder[4].ToLower().IndexOf("x")>=0)
						{
						objSerialPortSettings.FlowControl |= FlowControl.XONXOFF;
						}
					}

			}
			catch(Exception e)
			{
				// Any parse failure, including null input, becomes a SerialCommsException with the
				// original exception as its inner exception.
				throw(new SerialCommsException("Invalid connection string",e));
			}
		}
        #endregion



		#endregion


		#region Sending data

		public bool SendChar(char ch)
		{
			// Convert.ToByte throws for chars above 255.
			return SendChar(Convert.ToByte(ch));
		}

		public bool SendChar(byte b)
		{
			byte[] x=new byte[]{b};

			// The outgoing terminator is blanked for this single send and restored in finally,
			// even when Send throws.
			string strStore=OutgoingStringTerminator;
			bool blnResult=false;

			try
			{
				OutgoingStringTerminator="";
				blnResult=Send(x);
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				OutgoingStringTerminator=strStore;
			}

			return blnResult;
		}

		/// <summary>
		/// Send the string (needs to be converted to bytes :-( ) to the device connected at the given SerialPort settings
		/// </summary>
		/// <param name="strBuffer">Command/Message to send...</param>
		/// <returns>Whether the function succeeded or not...</returns>
		public bool SendString(string strBuffer)
			{
			// One byte per char with no encoding; a char above 255 makes Convert.ToByte throw.
			byte[] arBuffer=new byte[strBuffer.Length];
			for(int i=0;i<arBuffer.Length;i++)
				{
				arBuffer[i]=Convert.ToByte(strBuffer[i]);
				}

			return Send(arBuffer);				
			}
		#endregion


		#region Reading Data

		private bool IsLegalChar(byte bValue)
		{
			// In text mode every byte below 32, CR and LF included, is illegal and is dropped from
			// what Read returns; binary mode keeps every byte.
			return BinaryData||(bValue>=32);
		}

		private byte[] ReadBytesUntilTermination(char[] TerminationChars,
			int iMaxLength,
			ref COMSTAT ComStat,
			ref int iErrorFlags,
			TimeoutFlag tfTimeout,
			out int iTotalBytesRead,
			out int iTotalLegalCharsRead)
			{
			// ReadFile is called with a one-byte buffer, while arRawBytes is sized to the full
			// maximum length.
			byte[] arByteRead=new byte[1];
			byte[] arRawBytes=new byte[iMaxLength];
			string strBuffer="";


			iTotalBytesRead = 0;
			iTotalLegalCharsRead=0;
			int dwBytesRead = 0;
			// Waits ReceiveDelay ms before the first read.
			System.Threading.Thread.Sleep(ReceiveDelay);
			bool blnAllDataRead=false;
			// Stops on timeout, on a full buffer, on cancellation or when a terminator arrives.
			while ((!tfTimeout.TimeoutReached)&&(iTotalBytesRead < iMaxLength)&&(!Cancelled)&&(!blnAllDataRead))
				{
				bool blnRead=false;
				if(UseOverlappedIO)
					{
					blnRead=ReadFileOverlapped(arByteRead.Length,ref arByteRead,ref dwBytesRead)&&(dwBytesRead==1);
					}
				else
					{
					blnRead=Win32API.ReadFile(GetHandle(), arByteRead, 1, ref dwBytesRead);
					blnRead=blnRead&&(dwBytesRead==1);
					}

				if(blnRead)
					{
					// Translation happens before storing, so terminator matching sees translated
					// bytes.
					arByteRead[0]=ConvertToASCIICharSet(arByteRead[0],CharSetLookupTable);

					arRawBytes[iTotalBytesRead++] = arByteRead[0];
					if(IsLegalChar(arByteRead[0])) iTotalLegalCharsRead++;
					// strBuffer grows by one char per byte and is searched in full after each
					// byte.
					strBuffer+=Convert.ToChar(arByteRead[0]);

					//	Look for the termination character...
					if(strBuffer.IndexOfAny(TerminationChars)>=0)	// Got a termination character...
						{
						blnAllDataRead=true;
						}
					}
				else
					{
					// A failed or empty one-byte read checks the error flags, and HandleCommError
					// throws on any error. Until the first byte arrives it waits ReceiveDelay
					// between tries; after that it retries at once.
					SerialAPI.ClearCommError(GetHandle(), ref iErrorFlags);
					HandleCommError(iErrorFlags);

					if(iTotalBytesRead==0)
						{
						System.Threading.Thread.Sleep(ReceiveDelay);
						}
					}  
				}

			// Clear the error buffer that has been allocated in with the call to readfile...
			SerialAPI.ClearCommError(GetHandle(), ref iErrorFlags, ref ComStat);


			// Returns the full-size buffer; Read trims it to iTotalBytesRead.
			return arRawBytes;
			}

		private byte[] ReadAllAvailableBytes(int iMaxLength,
			ref COMSTAT ComStat,
			out int iTotalBytesRead,
			out int iTotalLegalCharsRead)
			{
			// A single ReadFile of at most the smaller of the queued count from Read's snapshot
			// and iMaxLength; for example, 20 queued with a maximum of 512 reads 20. Bytes
			// arriving during the delay are not counted.
			System.Threading.Thread.Sleep(ReceiveDelay);
			byte[] arRawBytes=new byte[iMaxLength];
			int dwBytesRead=0;
				
			iTotalBytesRead=0;
			iTotalLegalCharsRead=0;
			bool blnRead=false;
			if(UseOverlappedIO)
				{
				blnRead=ReadFileOverlapped(Convert.ToInt32(Math.Min(ComStat.InQue,arRawBytes.Length)),ref arRawBytes,ref dwBytesRead);
				}
			else
				{
				blnRead=Win32API.ReadFile(GetHandle(), arRawBytes, Convert.ToInt32(Math.Min(ComStat.InQue,iMaxLength)), ref dwBytesRead);
				}

			if(blnRead)
				{
				iTotalBytesRead=dwBytesRead;

				#region Strip out any data that falls into this category, Binary data usually is sent with the correct
				for(int i=0;i<iTotalBytesRead;i++)
					{
					// Bytes are translated in place and legal chars counted, so Read can size its
					// result.
					arRawBytes[i]=ConvertToASCIICharSet(arRawBytes[i],CharSetLookupTable);

					if(IsLegalChar(arRawBytes[i])) iTotalLegalCharsRead++;
					}
				#endregion
				}
			else
				{
				int iErrorFlags=0;
				SerialAPI.ClearCommError(GetHandle(), ref iErrorFlags);
				// A failed read checks the error flags, and HandleCommError throws on any error.
				HandleCommError(iErrorFlags);
				}


			return arRawBytes;
			}

		public byte[] Read(char[] TerminationChars)
			{
			// Termination-style read with the default maximum; a null or empty terminator array
			// acts like Read(int).
			return Read(TerminationChars,SERIAL_PORT_BUFFER_SIZE);
			}

		public byte[] Read(int iMaxLength)
			{
			// Reads only what is queued, unless ReadUntilTermination makes it wait for a
			// terminator.
			return Read(null,iMaxLength);
			}

		public byte[] Read(char[] terminationChars,int iMaxLength)
			{
			byte[] arRetVal=null;
			byte[] arReadBytes=null;

			// When not connected, this throws SCNotConnectedException rather than returning null.
			if(IsConnected == true)
				{
				COMSTAT ComStat=new COMSTAT();
				int iErrorFlags=0;

				// Takes a snapshot of the error flags and the queue; a plain read uses its InQue
				// count.
				if(SerialAPI.ClearCommError(GetHandle(), ref iErrorFlags, ref ComStat))
					{
					// TimeoutPeriod is in seconds, so the default 5 becomes 5000 ms.
					TimeoutFlag tfTimeout=new TimeoutFlag(TimeoutPeriod * 1000);

					int iTotalBytesRead=0;
					int iTotalLegalCharsRead=0;

					// The terminator path runs when the caller gives terminators or
					// ReadUntilTermination is on; if on with none given, TerminationChars is used.
					bool blnRead=terminationChars!=null && terminationChars.Length>0;
					if (this.ReadUntilTermination)
					{
						if (!blnRead)
						{
							terminationChars=this.TerminationChars.ToCharArray();
						}
						blnRead=true;
					}

					// With no terminators and nothing queued, no read is made and Read returns
					// null; ReadByte then returns false.
					if (blnRead)
					{
						arReadBytes=ReadBytesUntilTermination(terminationChars,
							iMaxLength,
							ref ComStat,
							ref iErrorFlags,
							tfTimeout,
							out iTotalBytesRead,
							out iTotalLegalCharsRead);
					}
					else if (ComStat.InQue > 0)
					{
						arReadBytes=ReadAllAvailableBytes(iMaxLength,
							ref ComStat,
							out iTotalBytesRead,
							out iTotalLegalCharsRead);
					}

					// The timeout is checked once, after the read has finished.
					bool blnTimeout=tfTimeout.TimeoutReached;

					if(arReadBytes!=null)
						{
						// Drop out any spurious bytes that happened to be in the buffer when the read operation was still performing...
						byte[] arRawBytes=new byte[iTotalBytesRead];
						// Trimmed to the bytes actually read.
						Array.Copy(arReadBytes,0,arRawBytes,0,arRawBytes.Length);

       				
						// Strip out any data that falls into this category, Binary data usually is sent with the correct
						//	framing...
						if(arRawBytes != null)
							{
							int iIndex=0;
							// The result holds only legal bytes; for example, "OK\r" in text mode
							// returns 2 bytes while the event gets all 3.
							arRetVal=new byte[iTotalLegalCharsRead];
							for(int i=0;i<iTotalBytesRead;i++)
								{
								if(IsLegalChar(arRawBytes[i])) arRetVal[iIndex++]=arRawBytes[i];
								}

							if(arRawBytes!=null)
								{
								// Subscribers receive the raw bytes, control bytes included,
								// tagged as duplex or receive.
								FireCommEvent(CommsEvent,new SerialCommsEventArgs(this,(m_bReadingBackDuplexResponse)?CommsEventType.DuplexResponse:CommsEventType.Receive,arRawBytes));
								}
							}
						}

					// Cancellation is checked before timeout, and both throw after the event was
					// raised, so diagnostics show data the caller never receives.
					if (Cancelled)
					{
						throw new SCUserCancelException();
					}
					if (blnTimeout)
					{
						throw new SCTimeoutException();
					}
				}
				else
    			{
					throw new SerialCommsException("Failed to retreive comms buffer information");
				}
			}
			else{throw new SCNotConnectedException();}

			return arRetVal;
			
			}

		public bool ReadByte(ref byte Byte)
			{
			// Goes through Read(1), so ReadUntilTermination also applies to it.
			byte[] arResult=this.Read(1);
			bool blnResult=(arResult !=null)&&(arResult.Length ==1);
			if(blnResult)
				{
				Byte=arResult[0];
				}
			return blnResult;
			}

		public string ReadString()
			{
			return ReadString(SERIAL_PORT_BUFFER_SIZE,false);
			}

		public string ReadString(bool a_blnAllBytes)
			{
			return ReadString(SERIAL_PORT_BUFFER_SIZE,a_blnAllBytes);
			}

		public string ReadString(int iMaxLength)
			{
			return ReadString(iMaxLength,false);
			}

		public string ReadString(int iMaxLength,bool a_blnAllBytes)
			{
			bool blnRestoreBinaryVal=this.BinaryData;
			// Text mode is forced, so the terminator and any other control bytes are stripped from
			// the returned string.
			this.BinaryData=false;

			byte[] rgch=null;

			try
			{
				if (a_blnAllBytes)
				{
					rgch=Read(null,iMaxLength);
				}
				else
				{
					// Each char of IncomingStringTerminator becomes a separate termination char.
					char[] terminationChars=new char[this.IncomingStringTerminator.Length];
					for (int i=0; i<this.IncomingStringTerminator.Length;i++)
					{
						terminationChars[i]=this.IncomingStringTerminator[i];
					}

					rgch=Read(terminationChars,iMaxLength);
				}
			}
			finally
			{
				// A read that times out or is cancelled leaves binary mode as it found it too.
				this.BinaryData=blnRestoreBinaryVal;
			}

			string strRetVal = "";
			if (rgch != null)
			{
				foreach (byte b in rgch)
				{
					// Each byte maps to the char with the same code.
					strRetVal += Convert.ToChar(b);
				}
			}

			if(strRetVal.StartsWith("\n")) {
				ModelessMessageBox.Show("\n found at start on : "+strRetVal);
			}

			return strRetVal;
			}

		#region Read with Response Checking variants
		public string ReadString(string strExpectedResponse,ResponseCompareType eResponseCompareType)
		{
			return ReadString(strExpectedResponse,eResponseCompareType,SERIAL_PORT_BUFFER_SIZE);
		}

		public string ReadString(string strExpectedResponse,ResponseCompareType eResponseCompareType,int iBufferSize)
		{
			return ReadString(new ResponseInfo[]{new ResponseInfo(strExpectedResponse,eResponseCompareType)},iBufferSize);
		}

		public string ReadString(ResponseInfo[] ResponseInfoList)
		{
			return ReadString(ResponseInfoList,SERIAL_PORT_BUFFER_SIZE);
		}

		public string ReadString(ResponseInfo[] ResponseInfoList,int iBufferSize)
			{
			string strBuffer="";
			int iResponseLength=0;

			// Expected responses are upper-cased in the caller's array, and each reply is
			// upper-cased before comparison, so matching ignores case.
			for (int i=0; i<ResponseInfoList.Length; i++){
				ResponseInfoList[i].Response=ResponseInfoList[i].Response.ToUpper();
			}

			// One deadline covers all attempts; each inner ReadString also has its own timeout and
			// throws when that runs out.
			TimeoutFlag tfTimeout=new TimeoutFlag(TimeoutPeriod * 1000);

			// Reads replies repeatedly until a non-empty one matches, the deadline passes, or
			// Abort is called.
			while ((iResponseLength == 0)&&(!tfTimeout.TimeoutReached)&& (!Cancelled))
				{
				strBuffer=ReadString(iBufferSize);
				iResponseLength = strBuffer.Length;

				// An empty list accepts any non-empty reply, and an entry with an empty Response
				// accepts anything. For example, the reply "ok" matches "OK" under LeftOfString.
				bool blnResponseOK=ResponseInfoList.Length==0;
				foreach (ResponseInfo objResponseInfo in ResponseInfoList)
				{
					if (objResponseInfo.Response.Length > 0)
					{
						switch (objResponseInfo.ResponseCompareType)
						{
							case ResponseCompareType.WholeString:
								blnResponseOK=strBuffer.ToUpper()==objResponseInfo.Response;
								break;
							case ResponseCompareType.AnyPartOfString:
								blnResponseOK=strBuffer.ToUpper().IndexOf(objResponseInfo.Response)>=0;
								break;
							case ResponseCompareType.LeftOfString:
								blnResponseOK=strBuffer.ToUpper().StartsWith(objResponseInfo.Response);
								break;
							case ResponseCompareType.RightOfString:
								blnResponseOK=strBuffer.ToUpper().EndsWith(objResponseInfo.Response);
								break;
						}
					}
					else
					{
						blnResponseOK=true;
					}
					if (blnResponseOK) break;
				}
				
				// A reply that matches nothing is discarded by zeroing the length, so the loop
				// reads again.
				if(!blnResponseOK)
					{
					iResponseLength=0;
					}
				}

			// When the outer deadline runs out, this throws instead of returning the last
			// non-matching reply.
			if (tfTimeout.TimeoutReached)
			{
				throw new SCTimeoutException();
			}

			return strBuffer;
			#endregion
			}
		#endregion Read with Response Validity Checking variants
		#endregion


		#region Registry access code
		public void StoreSettings()
		{
		}

		public void RetrieveSettings()
		{
		}
		#endregion
		}
}
