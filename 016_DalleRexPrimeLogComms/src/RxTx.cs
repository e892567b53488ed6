/*
 * Sends framed commands to a logger over a serial or modem link and collects the reply for a
 * Command object to decode. Set and Read build or take a command buffer and pass it to ExecuteCmd.
 * ExecuteCmd calls Send, picks a reply timeout from the command address, reads bytes with GetReply
 * and hands a long enough reply to command.Decode, making up to three attempts. Send trims the
 * buffer at its first ETX, flushes the port and puts a wake-up byte before the frame. GetReply
 * frames a reply between SOH and ETX and skips an echoed copy of the command, or on a connected
 * modem collects raw bytes up to an ETX.
 */
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Threading;

using Valmebex.SerialComms;
using Valmebex.ModemComms;
using DalleRex.CommonLib;

namespace DalleRex.PrimeLogComms
{
    /// <summary>
    /// Holds the ports and command address that every call below uses; TimeOut is rewritten by each
    /// command.
    /// </summary>
    public class RxTx
    {
        #region     Variables and Constants
        /// <summary>
        /// Result codes of a command exchange: SER_GOOD_REPLY is zero and ends the retry loop in
        /// ExecuteCmd, the others are error codes from 0xFF down to 0xF8, and SER_ABORTED is the
        /// only negative value.
        /// </summary>
        public  enum        LoggerResponse { SER_GOOD_REPLY = 0, SER_INVALID_REPLY = 0xFF, 
                        SER_NO_REPLY_ERR = 0xFE, SER_RXFRAME_ERR = 0xFD, 
                        SER_CRC_ERR = 0xFC, SER_REPLY_LEN_ERR = 0xFB, 
                        SER_SEND_FAIL_ERR = 0xFA, SER_INVALID_PARAMS = 0xF9,
                        SER_INVALID_CMD = 0xF8, SER_ABORTED = -9};
        /// <summary>
        /// Initialised true and not reassigned in this class, so Send puts a wake-up byte before
        /// every frame.
        /// </summary>
        private     bool        m_blnWakeupRequired = true;
        /// <summary>
        /// When true, GetReply on a non-modem link treats the first SOH-to-ETX frame it receives as
        /// the echo of the sent command and throws it away.
        /// </summary>
        private     bool        m_blnEchoExpected = true;

        private     SerialPort  m_objSerialPort = new SerialPort();
        private     ModemPort   m_objModemPort = new ModemPort();
        private     CmdAddress  m_objCmdAdd = new CmdAddress();

        /// <summary>
        /// Static, so all instances share it; it supplies the localised title and text for the
        /// error box shown by Send.
        /// </summary>
        private     static  ResourceManager resourceManager = 
                                        new ResourceManager("PrimeLogComms.Language", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Reply inactivity timeout in milliseconds, used by GetReply; ExecuteCmd overwrites it
        /// after each successful Send, so a value set from outside does not reach the next reply
        /// wait.
        /// </summary>
        private     uint                m_untTimeout;

                    //responses
        public      const       int SOH = 0x81;
        /// <summary>
        /// Frame end byte: Send stops copying at the first ETX and GetReply ends a frame on it,
        /// while SOH above marks where a framed reply starts.
        /// </summary>
        public      const       int ETX = 0x83;
        public      const       int DLE = 0x10;
        public      const       int DLE_VALUE    = 0x20;
        internal    const       int     m_intSerMaxMsgLen = 1024;
        private     const       int     m_intSerBufSize = 1034;
        /// <summary>
        /// A count of attempts, not of extra retries: ExecuteCmd's loop stops once the incremented
        /// try count reaches 3.
        /// </summary>
        internal    const       int     m_intSerMaxRetry = 3;
        /// <summary>
        /// Reply timeouts in milliseconds; ExecuteCmd picks this one when the low three bits of the
        /// command address's PackedValues are zero and m_intCmdSlaveTOut otherwise.
        /// </summary>
        private     const       int     m_intCmdMasterTOut = 2000;
        private     const       int     m_intCmdSlaveTOut = 5000;
        /// <summary>
        /// Replies shorter than this many bytes are not passed to Decode and count as a length or
        /// no-reply error.
        /// </summary>
        internal    const       int     SER_REPLY_LEN_MIN = 6;
        #endregion

        #region     Properties
        public          uint                TimeOut
        {
            get
            {
                return( m_untTimeout );
            }
            set
            {
                m_untTimeout = value;
            }
        }
        public      SerialPort  Serial
        {
            get
            {
                return( m_objSerialPort );
            }
            set
            {
                m_objSerialPort = value;
            }
        }
        public      ModemPort Modem
        {
            get
            {
                return( m_objModemPort );
            }
            set
            {
                m_objModemPort = value;
            }
        }
        internal        bool            EchoExpected
        {
            get
            {
                return( this.m_blnEchoExpected );
            }
            set
            {
                this.m_blnEchoExpected = value;
            }
        }
        /// <summary>
        /// Address passed to SetCommand and ReadCommand when Set and Read build a buffer;
        /// ExecuteCmd also reads it to choose the reply timeout.
        /// </summary>
        public          CmdAddress      CommandAdd
        {
            get
            {
                return( m_objCmdAdd );
            }
            set
            {
                m_objCmdAdd = value;
            }
        }
        #endregion

        #region     Constructors
        public  RxTx()
        {
        }
        #endregion

        #region     Interface Functions
        /// <summary>
        /// Clears the command's buffer before building a set frame from the current address; the
        /// overload below sends a caller-built buffer as it is, without a reset.
        /// </summary>
        public  LoggerResponse      Set( Command command )
        {
            command.ResetBuffer();
            return( ExecuteCmd( command, command.SetCommand( m_objCmdAdd ), false ) );
        }
        public  LoggerResponse      Set( Command command, byte[] buffer )
        {
            return( ExecuteCmd( command, buffer, false ) );
        }
        /// <summary>
        /// Works like Set but passes true as the read flag, which ExecuteCmd hands on to Decode.
        /// </summary>
        public  LoggerResponse      Read( Command command )
        {
            command.ResetBuffer();
            return( ExecuteCmd( command, command.ReadCommand( m_objCmdAdd ), true ) );
        }
        public  LoggerResponse      Read( Command command, byte[] buffer )
        {
            return( ExecuteCmd( command, buffer, true ) );
        }
        #endregion

        #region     Private Functions
        /// <summary>
        /// Runs one command exchange and returns the result of the last attempt. If Send fails,
        /// intReturn keeps its previous value. A send failure on the first attempt therefore
        /// reports SER_SEND_FAIL_ERR, while a later one repeats the code of the attempt before it.
        /// Any exception inside an attempt becomes SER_NO_REPLY_ERR, and the loop goes on.
        /// </summary>
        private     LoggerResponse      ExecuteCmd( Command command, byte[] buffer, bool blnRead )
        {
            int                         Count, 
                                        intReturn=(int)LoggerResponse.SER_SEND_FAIL_ERR;
            bool                        blnConnected = true;
                    //  attempt message up to 3 times
            int                         intTryCount = 0;      
            
            do
            {
                try
                {
                    if( Send( buffer ) )
                    {
                        // Example: PackedValues 0x08 gives 0x08 & 0x7 = 0 and the 2000 ms timeout;
                        // 0x09 gives 1 and the 5000 ms timeout.
                        if( (m_objCmdAdd.PackedValues & 0x7) == 0 )
                        {
                            TimeOut = m_intCmdMasterTOut;
                        }
                        else
                        {
                            TimeOut = m_intCmdSlaveTOut;
                        }

                        // The reply buffer is sized from the command, so GetReply never stores
                        // more than CommandLength bytes.
                        byte[]  receivedbytes = new byte[command.CommandLength];
                        if( ( Count = GetReply( ref receivedbytes ) ) == (int)LoggerResponse.SER_ABORTED )
                        {
                            return( LoggerResponse.SER_ABORTED );
                        }
                        uint    untIndex;
                        for( untIndex = 0; 
                             receivedbytes[untIndex]!=SOH && untIndex<receivedbytes.Length-1; 
                             untIndex++ )
                        {
                        }
                        // GetReply returns zero both on a timeout with nothing framed and on a
                        // filled buffer, so both cases fall to the else branch here.
                        if( Count >= SER_REPLY_LEN_MIN )
                        {
                            intReturn = (int)command.Decode( receivedbytes, blnRead );
                            command.ResetBuffer();
                        }
                        else
                        {
                            // Only a zero-length reply buffer gives SER_NO_REPLY_ERR; with a
                            // non-empty buffer, any count below SER_REPLY_LEN_MIN, zero included,
                            // reports SER_REPLY_LEN_ERR.
                            if( receivedbytes.Length == 0 )
                            {
                                intReturn = (int)LoggerResponse.SER_NO_REPLY_ERR;
                            }
                            else
                            {
                                intReturn = (int)LoggerResponse.SER_REPLY_LEN_ERR;;
                            }
                        }
                    }
                        //modem checking must only occur if port is a modem port
                    if( m_objSerialPort is ModemPort && m_objSerialPort is ModemPort )
                    {
                        // When the port is a modem port, a dropped connection ends the retry loop
                        // at once instead of trying again.
                        blnConnected = Modem.Connected;
                    }
                }
                catch
                {
                    intReturn = (int)LoggerResponse.SER_NO_REPLY_ERR;
                }
            }
            // Trace: two bad replies then a good one pass try counts 1 and 2 through the check and
            // stop after the third attempt with SER_GOOD_REPLY; a third bad reply also stops the
            // loop, since the count reaches 3.
            while( (int)intReturn != (int)LoggerResponse.SER_GOOD_REPLY && 
                    (++intTryCount)<m_intSerMaxRetry && blnConnected );

            return( (LoggerResponse)intReturn );
        }

        /// <summary>
        /// Reads one reply into receivedbytes and returns how many bytes it stored. The wait counts
        /// from the last byte received, not from the start, so a slow but steady reply is not cut
        /// off. Slots that the reply never reaches stay at 0xFF.
        /// </summary>
        private     int     GetReply( ref byte[] receivedbytes )
        {
            int             intCounter = 0, untETXSeenCount = 0;
            // blnEchoSeen starts true when no echo is expected, so the first ETX after SOH ends
            // the reply. blnMultiPartComms takes the modem state at entry and decides whether the
            // first or second ETX ends a modem reply.
            bool            blnSOHSeen = false, blnEchoSeen = !EchoExpected, blnMultiPartComms = Modem.Connected;
            byte            aByte = 0;

            Array.Clear( receivedbytes, 0, receivedbytes.Length );
            for( int i=0; i<receivedbytes.Length; i++ )
            {
                receivedbytes[i] = 0xFF;
            }

            // The int plus uint sum is computed as a long and converted to an int deadline in
            // TickCount milliseconds.
            int intChiipCount = Convert.ToInt32( Environment.TickCount + TimeOut );

            while( Environment.TickCount < intChiipCount )
            {
                if( Serial.ReadByte( ref aByte ) )
                {
                    // On a connected modem there is no SOH filtering or echo removal; every byte
                    // is stored.
                    if( m_objModemPort.Connected )
                    {
                        receivedbytes[ intCounter++ ] = aByte;
                        if( intCounter >= receivedbytes.Length )
                        {
                            break;
                        }
                        // If the modem was already connected on entry, the first ETX ends the
                        // reply; otherwise the first ETX only sets blnMultiPartComms and the
                        // second one ends it.
                        if( aByte == ETX )
                        {
                            if( blnMultiPartComms )
                            {
                                break;
                            }
                            else
                            {
                                blnMultiPartComms = true;
                            }
                        }
                    }
                    else if( !blnSOHSeen )
                    {
                        //weed out anything not SOH
                        if( aByte == SOH )
                        {
                            blnSOHSeen = true;
                            receivedbytes[ intCounter++ ] = SOH;
                        }
                    }
                    else
                    {
                        // After SOH every byte is kept, and a full buffer stops reading at once.
                        receivedbytes[ intCounter++ ] = aByte;
                        if( intCounter >= receivedbytes.Length )
                        {
                            break;
                        }
                        //a first ETX while an echo is expected ends the echoed string sent above
                        if( aByte == ETX )
                        {
                            // With the echo already handled, this ETX closes the real reply.
                            // untETXSeenCount is zero here, so the count includes SOH and ETX:
                            // SOH, four data bytes and ETX return 6.
                            if( blnEchoSeen )
                            {
                                intCounter += untETXSeenCount;
                                break;
                            }
                            else
                            {
                                // On the first ETX while an echo is expected, the count goes back
                                // to zero, which drops the echoed frame; the real reply then
                                // overwrites it from index 0 once its SOH arrives.
                                blnSOHSeen = false;
                                blnEchoSeen = true;
                                untETXSeenCount = intCounter = 0;
                                intCounter = 0;
                            }
                        }
                    }
                    // The deadline moves forward after every byte, including bytes thrown away
                    // before SOH.
                    intChiipCount = Convert.ToInt32( Environment.TickCount + TimeOut );
                }
            }
            //buffer overflow
            if( intCounter >= receivedbytes.Length )
            {
                // A reply that fills the buffer is reported as zero bytes. For example, a 10-byte
                // buffer that receives 10 bytes returns 0, which ExecuteCmd reports as
                // SER_REPLY_LEN_ERR.
                intCounter = 0;
            }
            return( intCounter );
        }

        /// <summary>
        /// Sends the command frame and reports success as a bool; ExecuteCmd waits for a reply only
        /// when this returns true.
        /// </summary>
        private     bool    Send( byte[] bytesToSend )
        {
            byte            bytWakeupChar = 0x55;

            try
            {
                int         Index;
                // Example: {SOH, 0x05, 0x01, ETX, 0, 0} stops at Index 3, so four bytes are sent
                // and the padding after ETX is dropped.
                for( Index = 0; Index < bytesToSend.Length; Index++ )
                {
                    if( bytesToSend[ Index ] == ETX )
                    {
                        break;
                    }
                }
                //dont send any padding at end of string
                byte[] bytSend = new byte[ Index + 1 ];

                for( Index = 0; Index < bytesToSend.Length; Index++ )
                {
                    bytSend[ Index ] = bytesToSend[ Index ];
                    if( bytesToSend[ Index ] == ETX )
                    {
                        break;
                    }
                }

                //needed if response ignored last time around
                m_objSerialPort.FlushPort();
                // The wake-up byte 0x55 goes out first, followed by an 80 ms pause before the
                // frame; if that byte cannot be sent, the frame is not sent either.
                if( m_blnWakeupRequired == true )
                {
                    if( m_objSerialPort.SendChar( bytWakeupChar ) )
                    {
                        //allow time for the wakeup character
                        Thread.Sleep( 80 );
                    }
                    else
                    {
                        return( false );
                    }
                }
                return( m_objSerialPort.Send( bytSend ) );
            }
            catch( System.Exception e )
            {
                // Overrun and not-connected errors return false quietly so that ExecuteCmd can
                // retry; any other exception first shows a modeless error box with the exception
                // text and then returns false.
                if( e is SCCharacterBufferOverrunBreakException )
                {
                    return( false );
                }
                if( e is SCNotConnectedException )
                {
                    return( false );
                }
                else
                {
                    ModelessMessageBox.Show( string.Format( "{0} {1}", resourceManager.GetString( "srSerialCommsError" ), e.ToString() ),
                            resourceManager.GetString( "srCommsError" ),
                            System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Stop,
                            System.Windows.Forms.MessageBoxDefaultButton.Button1 );
                    return( false );
                }
            }
        }
        #endregion

        #region     virtual Functions
        /// <summary>
        /// Forces binary mode and no duplex response on the serial port before applying the
        /// caller's settings; it is virtual, so a derived class can change the set-up.
        /// </summary>
        public  virtual     void        SetUpConnection( SerialPortSettings a_objSerialPortSettings )
        {
            Serial.BinaryData = true;
            Serial.DeviceHasDuplexResponse = false;
            
            Serial.SetUpConnection( a_objSerialPortSettings );
        }
        #endregion
    }
    #region     Emuns
    /// <summary>
    /// One-byte command codes for the logger; No_Command is zero.
    /// </summary>
    public enum CommandByte : byte
    {
        Read_Logger_Information                         = 0x04,
        Set_Time_And_Date                               = 0x05,
        Read_Time_And_Date                              = 0x06,
        Set_Phone_Numbers                               = 0x10,
        Read_Phone_Numbers                              = 0x11,
        Modem_HangUp                                    = 0x12,
        Set_GSM_Configuration                           = 0x13,
        Read_GSM_Configuration                          = 0x14,
        Set_Modem_Initialisation_String                 = 0x16,
        Set_Modem_Dial_String                           = 0x17,
        Set_Modem_Answer_String                         = 0x18,
        Set_Modem_Offline_String                        = 0x19,
        Set_Modem_Hangup_String                         = 0x1A,
        Read_Modem_Initialisation_String                = 0x1B,
        Read_Modem_Dial_String                          = 0x1C,
        Read_Modem_Answer_String                        = 0x1D,
        Read_Modem_Offline_String                       = 0x1E,
        Read_Modem_Hangup_String                        = 0x1F,
        Set_Sensor_Configuration                        = 0x20,
        Read_Sensor_Configuration                       = 0x21,
        Read_Current_Value_Registers                    = 0x22,
        Set_Current_Value_Registers                     = 0x23,
        Read_Analogue_Pressure_And_Zero_Correction      = 0x24,
        Set_Flow_Sample_Rate_Table                      = 0x25,
        Read_Flow_Sample_Rate_Table                     = 0x26,
        Set_Logging_Function                            = 0x40,
        Read_Specific_Logging_Function                  = 0x41,
        Read_Next_Logging_Function                      = 0x42,
        Stop_Logging_Function                           = 0x44,
        Read_Logged_Data                                = 0x45,
        Set_Event_Trigger                               = 0x50,
        Set_Output_Control_Trigger                      = 0x51,
        Read_Event_Trigger                              = 0x52,
        Read_Output_Control_Trigger                     = 0x53,
        Set_Conversion_Table                            = 0x54,
        Read_Conversion_Table                           = 0x55,
        Read_Event_Status                               = 0x58,
        Read_Event_Data                                 = 0x59,
        Set_Event_Memory_Allocation                     = 0x5F,
        Set_Host_Data_Block                             = 0x60,
        Read_Host_Data_Block                            = 0x61,
        Read_Current_Memory_Allocation                  = 0x6C,
        Set_Dial_Out_Condition                          = 0x6E,
        Set_Clear_Logging_Memory                        = 0x6F,
        Read_RAM                                        = 0x70,
        Set_RAM                                         = 0x71,
        Read_NVR                                        = 0x72,
        Set_NVR                                         = 0x73,
        Read_IO                                         = 0x74,
        Set_IO                                          = 0x75,
        
        Factory_Reset                                   = 0x7B,
        GSM_Test_Mode                                   = 0x7E,
        No_Command                                      = 0x00
    }
    
    /// <summary>
    /// Modem type codes, from 0 to 3.
    /// </summary>
    public enum enModemType
    {
        MODEM_NONE      = 0x0,
        MODEM_HAYES     = 0x1,
        MODEM_GSM       = 0x2,
        MODEM_RESERVED  = 0x3
    }
    #endregion
}
