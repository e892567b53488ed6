using System;
using System.Collections.Generic;
using System.Linq;

namespace DalleRex.PrimeLogComms
{
    // Holds Command Address and properties of Command Address.
    public class CmdAddress
    {
        public UInt16 m_untPackedValues;
        public UInt16 m_untWord; //this holds the command address

        private int intSlave;
        private byte addressZero;
        private byte addressOne;
        
        public UInt16 PackedValues
        {
            get { return m_untPackedValues; }
            set { m_untPackedValues = value; }
        }
        public UInt16 Word
        {
            get { return m_untWord; }
            set { m_untWord = value; }
        }
        public int Slave
        {
            get { return intSlave; }
            set { intSlave = value; }
        }
        public byte Zero
        {
            get { return addressZero; }
            set { addressZero = value; }
        }
        public byte One
        {
            get { return addressOne; }
            set { addressOne = value; }
        }

        // CmdAddress: Default Public Constructor
        // Initializes 'Word'property of the CmdAddress object
        // To zero
        public CmdAddress()
        {
            m_untWord = 0;
        }

        // Init: Public Member Function
        // Creates packed address from known slave, spare
        // and master.
        // Sets the value of the 'PackedValues' property.
        public void Init(UInt16 slave, UInt16 spare, UInt16 master)
        {
            m_untPackedValues = 0;
            // Packed layout: bits 0-2 hold the slave, bit 3 the spare flag, bits 4-15 the master.
            // Inputs are masked so an oversized value cannot spill into a neighbouring field;
            // slave 5, spare 1, master 2 packs to 0x002D.
            m_untPackedValues |= Convert.ToUInt16(slave & 7);
            m_untPackedValues |= Convert.ToUInt16(((spare & 1) << 3));
            // Master is limited to 12 bits, so 4096 wraps to 0 and 4097 becomes 1.
            m_untPackedValues |= Convert.ToUInt16(((master & 4095) << 4)); 
        }

        // Init: Public Member Function
        // Creates packed address from known slave and spare.
        // Sets the value of the 'PackedValues' property.
        public void Init(UInt16 slave, UInt16 spare)
        {
            // This overload leaves the master bits zero, so any master set by an earlier Init is
            // dropped.
            m_untPackedValues = 0;
            m_untPackedValues |= Convert.ToUInt16(slave & 7);
            m_untPackedValues |= Convert.ToUInt16((spare & 1) << 3);
        }

        // Update: Public member function
        // Puts various values into word.
        // Sets the 'Word' property.
        public void UpdateWordByte()
        {
            // Address byte Zero sits in the low byte and One in the high byte, then the packed
            // values are ORed over them. Overlapping bits are merged, never replaced.
            Word = addressZero;
            Word |= Convert.ToUInt16(addressOne << 8);
            Word |= m_untPackedValues;
        }

        // SetSlave: Public member function
        // Clears and then sets the respective bits in
        // PackedValues and Word.
        public void SetSlave()
        {
            // Only the low four bits (slave plus spare) are cleared, so the spare flag is cleared
            // here too and is not restored, while the master bits stay.
            m_untPackedValues &= 0xFFF0;
            m_untPackedValues |= Convert.ToUInt16(intSlave & 7);
            // Word is patched with the same mask so it agrees with PackedValues without a call to
            // UpdateWordByte.
            Word &= 0xFFF0;
            Word |= m_untPackedValues;
        }

    }

    // Holds all the information for the Current Value Registers.
    // Query the logger for information regarding the list of items 
    // currently being monitored by the logger and its current values.
    public class CmdCVR : Command
    {
        private byte m_bytCount;
        private byte[] m_bytList = new byte[31];
        private byte[] m_bytData = new byte[124];
        private byte m_bytSetCVR;
        private uint m_untSetValue;

        private const int m_intCmdMaxCVR = 31;

        /// <summary>
        /// Bytes per value for each CVR number, indexed by the list entry. Index 0 is 0 and falls
        /// to the one-byte case in Decode; every other known entry is 4 bytes.
        /// </summary>
        private byte[] m_bytCVRSize = new byte[] {0, 4, 4, 4, 4, 4, 4, 4, 4, 
                                                  4, 4, 4, 4, 4, 4, 4, 4, 4, 
                                                  4, 4, 4, 4 };

        // Get/Set Properties
        public byte Count
        {
            get { return m_bytCount; }
            set { m_bytCount = value; }
        }
        public byte[] List
        {
            get { return m_bytList; }
            set { m_bytList = value; }
        }
        public byte[] Data
        {
            get { return m_bytData; }
            set { m_bytData = value; }
        }
        public byte SetCVR
        {
            get { return m_bytSetCVR; }
            set { m_bytSetCVR = value; }
        }
        public uint SetValue
        {
            get { return m_untSetValue; }
            set { m_untSetValue = value; }
        }

        // CmdCVR: Default Constructor.
        public CmdCVR()
            : base(CommandByte.Read_Current_Value_Registers, CommandByte.Set_Current_Value_Registers)
        {
            // Set payload is one CVR selector byte plus a 4-byte value after the 4-byte header.
            setcommandLength = 4 + 4;

            // Only the first 31 data bytes are cleared here; the rest of the 124-byte buffer
            // starts at zero because new arrays are zeroed.
            for (int intLimitItem = 0; intLimitItem < m_intCmdMaxCVR; 
                intLimitItem++)
            {
                m_bytList[intLimitItem] = 0;
                m_bytData[intLimitItem] = 0;
            }
        }

        // ReadCommand: Override function.
        // Forms up a command for obtaining the CVR value from
        // the logger.
        // Adds in the number of Read items and the list of CVRs
        // to forma command to be sent through the serial port
        // to the logger.
        internal override byte[] ReadCommand(CmdAddress commandAdd)
        {
            // Payload starts at offset 4, after the header that the base command fills.
            int intArrLoc = 4;

            // Start with the number of CVRs to read.
            SetByte(intArrLoc++, m_bytCount);

            // Now copy in the list.
            CopyTo(m_bytList, intArrLoc, m_bytCount);

            // Increment readcommandLength by the size that this 
            // command took up.
            readcommandLength = 4 + m_bytCount;

            return (base.ReadCommand(commandAdd));
        }

        // Decode: Overriden function.
        // Converts a buffer received from the data logger into 
        // command items.
        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
        {
            int intRespLoc;
            int intPos = 0;
            byte bytCVRReadValue;
            RxTx.LoggerResponse intResp;

            // Base Class Decode: Break out if the consistancy check was bad.
            intResp = base.Decode(receivebuffer, blnRead);
            if (intResp != RxTx.LoggerResponse.SER_GOOD_REPLY)
                return intResp;

            // Implement the decode if it's a read command with a 
            // good reply.
            if ((intResp == RxTx.LoggerResponse.SER_GOOD_REPLY) && blnRead)
            {
                intRespLoc = 3; 
                // Reply data begins at offset 3; the first byte is the number of values that
                // follow.
                m_bytCount = receivebuffer[intRespLoc++];
                intPos = 0;

                for (int intLoop = 0; intLoop < m_bytCount && intLoop < m_bytList.Length; intLoop++)
                {
                    // Determine the size for each CVR.
                    bytCVRReadValue = m_bytCVRSize[m_bytList[intLoop]];
                    int intSize = (bytCVRReadValue == 2 || bytCVRReadValue == 4) ? bytCVRReadValue : 1;

                    // Stop if the value does not fit the data buffer or the reply.
                    if (intPos + intSize > m_bytData.Length || 
                        intRespLoc + intSize > receivebuffer.Length)
                        break;

                    // Copy the receive buffer to the data buffer.
                    switch (bytCVRReadValue)
                    {
                        // If it's 2, copy two bytes.
                        case 2:
                            for (int intLoc = 0; intLoc < 2; intLoc++)
                                m_bytData[intPos++] = receivebuffer[intRespLoc++];
                            break;

                        // If it's four, copy four bytes.
                        case 4:
                            for (int intLoc = 0; intLoc < 4; intLoc++)
                                m_bytData[intPos++] = receivebuffer[intRespLoc++];
                            break;

                        // Default copy one byte.
                        default:
                            m_bytData[intPos++] = receivebuffer[intRespLoc++];
                            break;
                    }
                }
            }
            return intResp;
        }

        // SetCommand: Overriden function.
        // Sends a command to the logger to set a CVR.
        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            // Setup positional array for clarity.
            int intArrLoc = 4;

            SetByte(intArrLoc++, m_bytSetCVR);
            ULongToByte(ref intArrLoc, m_untSetValue);

            // Now call base SetCommand.
            return (base.SetCommand(commandAdd));
        }

        // Init: Public member function
        // Uses an array to initialize the internal read
        // list of values.
        public void Init(byte[] a_bytValues)
        {
            // The caller's array is kept by reference, not copied, and Count is cut to a byte, so
            // more than 255 entries wrap.
            m_bytCount = (byte)a_bytValues.Length;
            m_bytList = a_bytValues;
        }

        // Init: Public member function
        // Uses three ints for the three values of the read list.
        public void Init(int a_intList1, int a_intList2, int a_intList3)
        {
            // Entries past the third keep whatever an earlier Init left, but Count limits the
            // request to three.
            m_bytCount = 3;
            m_bytList[0] = Convert.ToByte(a_intList1);
            m_bytList[1] = Convert.ToByte(a_intList2);
            m_bytList[2] = Convert.ToByte(a_intList3);
        }

        // Convert from bytes to long
        public void GetBatteryValue(ref long a_lngBattStatus, int a_intBatteryType)
        {
            int intShift = 8;

            switch (a_intBatteryType)
            {
                case 1:
                    a_lngBattStatus = m_bytData[0];
                    for (int intLoop = 1; intLoop < 4; intLoop++)
                    {
                        // The top byte is shifted as an int, so a value of 0x80 or more in byte 3
                        // gives a negative result after widening.
                        a_lngBattStatus = a_lngBattStatus + (m_bytData[intLoop] << intShift);
                        intShift += 8;
                    }
                    break;
                case 2:
                    a_lngBattStatus = m_bytData[4];
                    for (int intLoop = 5; intLoop < 8; intLoop++)
                    {
                        a_lngBattStatus = a_lngBattStatus + (m_bytData[intLoop] << intShift);
                        intShift += 8;
                    }
                    break;
                case 3:
                    a_lngBattStatus = m_bytData[8];
                    for (int intLoop = 9; intLoop < 12; intLoop++)
                    {
                        a_lngBattStatus = a_lngBattStatus + (m_bytData[intLoop] << intShift);
                        intShift += 8;
                    }
                    break;
            }
        }
    }

    // Commad Date And Time: This returns the date and time of the logger.
    public class CmdDateTime : Command
    {
        // Definitions of date and time members.
        private uint m_untPCTime;
        private uint m_untLoggerTime;

        public uint PC
        {
            get { return m_untPCTime; }
            set { m_untPCTime = value; }
        }
        public uint Logger
        {
            get { return m_untLoggerTime; }
            set { m_untLoggerTime = value; }
        }

        // Default Constructor for CmdDateTime.
        public CmdDateTime() : base(CommandByte.Read_Time_And_Date, 
            CommandByte.Set_Time_And_Date)
        {
            setcommandLength = 7;
        }

        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            int intArrLoc = 4;

            // Stack up the arguments for the command.
            ULongToByte(ref intArrLoc, m_untPCTime);

            return (base.SetCommand(commandAdd));
        }

        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, 
            bool blnRead)
        {
            int intRespLoc;
            RxTx.LoggerResponse intResp;

            // Base Class Decode: Break out if the consistancy check was bad.
            intResp = base.Decode(receivebuffer, blnRead);
            if (intResp != RxTx.LoggerResponse.SER_GOOD_REPLY)
                return intResp;

            // Implement the decode if it's a read command with a good reply.
            if ((intResp == RxTx.LoggerResponse.SER_GOOD_REPLY) && blnRead)
            {
                // Put the stuff back into the decoded command.
                intRespLoc = 3;

                // The logger time is a little-endian 32-bit count read from offset 3; its unit is
                // set by the logger.
                m_untLoggerTime = BitConverter.ToUInt32(
                    receivebuffer, intRespLoc); intRespLoc += 4;
            }
            return intResp;
        }
    }

    // CmdEventCount: This reads the amount of space allocated to event memory
    // and sets the fixed size in which the event items are stored.
    public class CmdEventCount : Command
    {
        private uint m_untCount;

        public uint Count
        {
            get { return m_untCount; }
            set { m_untCount = value; }
        }

        // Default constructor for Command: Event Count.
        public CmdEventCount() :
            base(CommandByte.No_Command, CommandByte.Set_Event_Memory_Allocation)
        {
            // Header plus a 4-byte count, minus the byte offset used by the base layout.
            setcommandLength = 7;
        }

        // SetCommand: Overriden function for sending command.
        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            int intArrLoc = 4;

            ULongToByte(ref intArrLoc, m_untCount);

            return (base.SetCommand(commandAdd));
        }
    }

    // CmdLookupTable: Reads and sets a section of the conversion table.
    public class CmdLookupTable : Command
    {
        private uint m_intSection;
        private const int LookupSize = 32;
        private UInt16[] m_shtLookup = new UInt16[LookupSize];

        // default constructor for CmdLookupTable
        public CmdLookupTable() : base(
            CommandByte.Read_Conversion_Table, CommandByte.Set_Conversion_Table)
        {
            readcommandLength = 4;
            // Set payload is 32 conversion entries of two bytes each after the header.
            setcommandLength = 4 + 32*2;
        }

        // Get/Set the Section.
        public uint Section
        {
            get { return m_intSection; }
            set { m_intSection = value; }
        }

        // Get/Set Lookup.
        public UInt16[] Lookup
        {
            get { return m_shtLookup; }
            set { m_shtLookup = value; }
        }

        // SetCommand: overriden function for sending command.
        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            int intArrLoc = 4;

            SetByte(intArrLoc++, Convert.ToByte(m_intSection));
            for (int intLoop = 0; intLoop < m_shtLookup.Length; intLoop++)
                UIntToByte(ref intArrLoc, m_shtLookup[intLoop]);

            return base.SetCommand(commandAdd);
        }

        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, 
            bool blnRead)
        {
            int intRespLoc = 3;
            RxTx.LoggerResponse intResp;

            // Base Class Decode: Break out if the consistancy 
            // check was bad.
            intResp = base.Decode(receivebuffer, blnRead);
            if (intResp != RxTx.LoggerResponse.SER_GOOD_REPLY)
                return intResp;

            // Implement the decode if it's a read command with a 
            // good reply.
            if (intResp == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
            {
                // Get the section.
                m_intSection = Convert.ToUInt32(receivebuffer[intRespLoc++]);

                // Get all of the conversions.
                for (int intLoop = 0; intLoop < LookupSize; intLoop++)
                {
                    m_shtLookup[intLoop] = 
                        BitConverter.ToUInt16(receivebuffer, intRespLoc);
                    intRespLoc += 2;
                }
            }

            return intResp;
        }

        // Public member function.
        // Put the value of the section into the array.
        internal override byte[] ReadCommand(CmdAddress commandAdd)
        {
            // Ensure that the Section is in the command.
            SetByte(4, Convert.ToByte(m_intSection));

            // Add the command.
            return (base.ReadCommand(commandAdd));
        }
    }

    // Returns a specific event record.
    public class CmdEventData : Command
    {
        private ulong m_ulPos;
        private byte m_bytNumEvents;
        private byte[] m_bytData = new byte[120];

        public ulong EventPosition
        {
            get { return m_ulPos; }
            set { m_ulPos = value; }
        }
        public byte NumEvents
        {
            get { return m_bytNumEvents; }
            set { m_bytNumEvents = value; }
        }
        public byte[] EventData
        {
            get { return m_bytData; }
            set { m_bytData = value; }
        }

        public CmdEventData()
            : base(CommandByte.Read_Event_Data, CommandByte.No_Command)
        {

            // Clear the event data for output.
            for (int intLoop = 0; intLoop < 120; intLoop++)
                m_bytData[intLoop] = 0;

            // Read payload is a 4-byte position plus a one-byte event count.
            readcommandLength = 8;
        }

        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, 
            bool blnRead)
        {
            int intRespLoc;
            RxTx.LoggerResponse intResp;
            int intData = 0;

            // Base Class Decode: Break out if the consistency check was bad.
            intResp = base.Decode(receivebuffer, blnRead);
            if (intResp != RxTx.LoggerResponse.SER_GOOD_REPLY)
                return intResp;

            // Implement the decode if it's a read command with a good reply.
            if (intResp == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
            {
                intRespLoc = 3;
                // Only 32 bits of the position are on the wire; the upper half of the ulong is
                // always zero after decode.
                m_ulPos = BitConverter.ToUInt32(receivebuffer, intRespLoc); 
                intRespLoc += 4;
                m_bytNumEvents = receivebuffer[intRespLoc++];

                // Limit the events to what the reply and the data buffer hold.
                int intMaxEvents = Math.Min(m_bytData.Length, 
                    receivebuffer.Length - intRespLoc) / 8;
                if (m_bytNumEvents > intMaxEvents)
                    m_bytNumEvents = (byte)intMaxEvents;

                for (int intLoop = 0; intLoop < m_bytNumEvents; 
                    intLoop++)
                {
                    for (int intAppendLoop = 0; intAppendLoop < 8; 
                        intAppendLoop++)
                    {
                        m_bytData[intData++] = receivebuffer[intRespLoc++];
                    }
                }
            }
            return intResp;
        }

        // Private member function.
        // Fills in position and the number of values to read.
        internal override byte[] ReadCommand(CmdAddress commandAdd)
        {
            int intArrLoc = 4;

            // Ensure that the Position is in the command.
            ULongToByte(ref intArrLoc, (UInt32) m_ulPos);

            // Ensure that the number of values to be read is in the command.
            SetByte(intArrLoc++, m_bytNumEvents);

            // Add the command.
            return (base.ReadCommand(commandAdd));
        }
    }

    // CmdEventStatus: Retrieves status regarding events stored in the
    // device memory.
    public class CmdEventStatus : Command
    {
        private UInt64 m_ulEventCount; // Number of events stored.
        private UInt64 m_ulOldestEvent; // Position of the oldest event.
        private UInt64 m_ulNextEvent; // Position of the next event to store.
        private UInt64 m_ulCurrentEvent; // Position of the current event.

        public UInt64 EventCount
        {
            get { return m_ulEventCount; }
            set { m_ulEventCount = value; }
        }
        public UInt64 OldestEvent
        {
            get { return m_ulOldestEvent; }
            set { m_ulOldestEvent = value; }
        }
        public UInt64 NextEvent
        {
            get { return m_ulNextEvent; }
            set { m_ulNextEvent = value; }
        }
        public UInt64 CurrentEvent
        {
            get { return m_ulCurrentEvent; }
            set { m_ulCurrentEvent = value; }
        }

        // CmdEventStatus: Default Constructor.
        public CmdEventStatus()
            : base(CommandByte.Read_Event_Status, CommandByte.No_Command)
        {
            // 4 bytes are returned for each value in this command.
        }

        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, 
            bool blnRead)
        {
            int intRespLoc;
            RxTx.LoggerResponse intResp;

            // Base Class Decode: Break out if the consistancy check was bad.
            intResp = base.Decode(receivebuffer, blnRead);
            if (intResp != RxTx.LoggerResponse.SER_GOOD_REPLY)
                return intResp;

            // Implement the decode if it's a read command with a good reply.
            if (intResp == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
            {
                intRespLoc = 3;
                // Each of the four fields is a little-endian 32-bit value held in a 64-bit
                // property.
                m_ulEventCount = BitConverter.ToUInt32(receivebuffer, 
                    intRespLoc); intRespLoc += 4;
                m_ulOldestEvent = BitConverter.ToUInt32(receivebuffer, 
                    intRespLoc); intRespLoc += 4;
                m_ulNextEvent = BitConverter.ToUInt32(receivebuffer, 
                    intRespLoc); intRespLoc += 4;
                m_ulCurrentEvent = BitConverter.ToUInt32(receivebuffer, 
                    intRespLoc); 
            }
            return intResp;
        }
    }

    // CmdEventTrigger: Gets and sets the event trigger values.
    public class CmdEventTrigger : Command
    {
        private byte m_bytCVR; // Source of the event trigger.
        private byte m_bytEventTrigger; // Type of event trigger.
        private byte[] m_bytReserved = new byte[8]; // Reserved for future.
        private Int16 m_untHighThreshold;
        private Int16 m_untLowThreshold;
        private Int16 m_untHighReturn;
        private Int16 m_untLowReturn;
        private byte m_bytAlarm; // Alarm index to use when triggering.

        // Get/Set Properties
        public byte CVR
        {
            get { return m_bytCVR; }
            set { m_bytCVR = value; }
        }
        public byte EventTrigger
        {
            get { return m_bytEventTrigger; }
            set { m_bytEventTrigger = value; }
        }
        public Int16 HighThreshold
        {
            get { return m_untHighThreshold; }
            set { m_untHighThreshold = value; }
        }
        public Int16 LowThreshold
        {
            get { return m_untLowThreshold; }
            set { m_untLowThreshold = value; }
        }
        public Int16 HighReturn
        {
            get { return m_untHighReturn; }
            set { m_untHighReturn = value; }
        }
        public Int16 LowReturn
        {
            get { return m_untLowReturn; }
            set { m_untLowReturn = value; }
        }
        public byte Alarm
        {
            get { return m_bytAlarm; }
            set { m_bytAlarm = value; }
        }
        public byte[] Reserved
        {
            get { return m_bytReserved; }
            set { m_bytReserved = value; }
        }


        // CmdEventTrigger: Default Constructor
        public CmdEventTrigger() 
            : base(CommandByte.Read_Event_Trigger, 
            CommandByte.Set_Event_Trigger)
        {
            readcommandLength = 4;
            // Set payload: CVR, trigger type, four 16-bit thresholds, alarm and 8 reserved bytes
            // after the header.
            setcommandLength = 22;

            for (int intLoop = 0; intLoop < 8; intLoop++)
                m_bytReserved[intLoop] = 0;
        }

        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            int intArrLoc = 4;

            // Wire order is high threshold, high return, low threshold, low return, which differs
            // from the field order; Decode reads the same order.
            SetByte(intArrLoc++, m_bytCVR);
            SetByte(intArrLoc++, m_bytEventTrigger);
            UIntToByte(ref intArrLoc, (UInt16) m_untHighThreshold);
            UIntToByte(ref intArrLoc, (UInt16) m_untHighReturn);
            UIntToByte(ref intArrLoc, (UInt16) m_untLowThreshold);
            UIntToByte(ref intArrLoc, (UInt16) m_untLowReturn);
            SetByte(intArrLoc++, m_bytAlarm);

            // Some Reserved Bytes
            for (int intLoop = 0; intLoop < m_bytReserved.Length; intLoop++)
            {
                SetByte(intArrLoc++, m_bytReserved[intLoop]);
            }

            return (base.SetCommand(commandAdd));
        }

        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, 
            bool blnRead)
        {
            int intRespLoc;
            RxTx.LoggerResponse intResp;

            intResp = base.Decode(receivebuffer, blnRead);
            if (intResp != RxTx.LoggerResponse.SER_GOOD_REPLY)
                return intResp;

            if (intResp == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
            {
                // The reply starts at offset 4, one past the usual 3, and the CVR byte is not read
                // back, so CVR keeps the value that was sent.
                intRespLoc = 4;
                m_bytEventTrigger = receivebuffer[intRespLoc++];
                m_untHighThreshold = BitConverter.ToInt16(receivebuffer, 
                    intRespLoc); intRespLoc += 2;
                m_untHighReturn = BitConverter.ToInt16(receivebuffer, 
                    intRespLoc); intRespLoc += 2;
                m_untLowThreshold = BitConverter.ToInt16(receivebuffer, 
                    intRespLoc); intRespLoc += 2;
                m_untLowReturn = BitConverter.ToInt16(receivebuffer, 
                    intRespLoc); intRespLoc += 2;
                m_bytAlarm = receivebuffer[intRespLoc++];
                Array.Copy(receivebuffer, intRespLoc, m_bytReserved, 0, m_bytReserved.Length);
            }

            return intResp;
        }

        internal override byte[] ReadCommand(CmdAddress commandAdd)
        {
            SetByte(4, m_bytCVR);
            return (base.ReadCommand(commandAdd));
        }

        // ResetObject: Public member function.
        // Clears all values in the event trigger.
        public void ResetObject(byte a_bytValue)
        {
            m_bytCVR = a_bytValue;
            m_untLowThreshold = m_untHighThreshold = 0;
            m_untLowReturn = m_untHighReturn = 0;
            m_bytAlarm = 0;
            m_bytEventTrigger = 0;
        }
    }

    // CmdReadLogData: Class for obtaining stored logs from unit.
    public class CmdReadLogData
    {
        private uint m_ulStartPos;
        private uint m_ulValuesToRead;

        public uint StartPos
        {
            get { return m_ulStartPos; }
            set { m_ulStartPos = value; }
        }
        public uint ValuesToRead
        {
            get { return m_ulValuesToRead; }
            set { m_ulValuesToRead = value; }
        }

        // CmdReadLogData: Default Constructor for CmdReadLogData.
        public CmdReadLogData()
        {
        }
    }

    // CmdReset: Command to reset the logger.
    public class CmdReset : Command
    {
        // Point to base class constructor.
        public CmdReset() 
            : base(CommandByte.Factory_Reset, CommandByte.No_Command)
        {
        }
    }

    public class CmdGSMTestModes : Command
    {
        public enum enGSMTestMode
        {
            GSM_GO_OFFLINE,
            GSM_STANDBY,
            GSM_SCHEDULED_DIALOUT,
            GSM_ALARM_DIALOUT
        };

        private enGSMTestMode m_enAction;

        public enGSMTestMode Action
        {
            get { return m_enAction; }
            set { m_enAction = value; }
        }

        public CmdGSMTestModes() : this(enGSMTestMode.GSM_GO_OFFLINE)
        {
        }

        public CmdGSMTestModes(enGSMTestMode a_enAction) 
            : base(CommandByte.No_Command, 
            CommandByte.GSM_Test_Mode)
        {
            setcommandLength = 4;
            m_enAction = a_enAction;
        }

        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            // Add GSM action request to command.
            SetByte(4, (byte)m_enAction);

            return (base.SetCommand(commandAdd));
        }
    }

    // CmdIO: Reads number of digital and analogue channels, and the number
    // and length of the digital messages.
    public class CmdIO : Command
    {
        private byte[] m_bytData = new byte[120];

        // CmdIO: Default Constructor.
        public CmdIO()
            : base(CommandByte.Read_IO, CommandByte.Set_IO)
        {
            // Initialize values.
            for (int intLoop = 0; intLoop < 120; intLoop++)
                m_bytData[intLoop] = 0;
        }
    }

    // CmdNVR: Reads and writes the flash.
    public class CmdNVR : Command
    {
        private ulong m_ulAddress;
        private byte m_bytLen;
        private byte[] m_bytData = new byte[120];

        // CmdNVR: Some specific addresses that we find of interest.
        public const int VOLTAGE_GAIN = 0x1ac;
        public const int VOLTAGE_IMP = 0x1ae;
        public const int VOLTAGE_OFFSET = 0x1b0;
        public const int CURRENT_GAIN = 0x1b2;
        public const int CURRENT_IMP = 0x1b4;
        public const int CURRENT_OFFSET = 0x1b6;
        public const int INT_NONLIN_ADD = 0X1C4;
        public const int INT_PCAL_ADD = 0x1BC;
        public const int INT_TRANS_INDEX = 0x1BB;
        public const int LOGGER_BATTLOW = 0x19c;
        public const int PRESK0_ADD = 0x1AA;

        public ulong Address
        {
            get { return m_ulAddress; }
            set { m_ulAddress = value; }
        }
        public byte Length
        {
            get { return m_bytLen; }
            set { m_bytLen = value; }
        }
        public byte[] Data
        {
            get { return m_bytData; }
            set { m_bytData = value; }
        }

        // CmdNVR: Default Constructor.
        public CmdNVR()
            : base(CommandByte.Read_NVR, CommandByte.Set_NVR)
        {
            readcommandLength = 6;

            Clear();
        }

        // Decode: Override function to decode the values 
        // into NVR class format.
        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, 
            bool blnRead)
        {
            int intRespLoc;
            RxTx.LoggerResponse intResp;

            // Base Class Decode: Break out if the consistancy check was bad.
            intResp = base.Decode(receivebuffer, blnRead);
            if (intResp != RxTx.LoggerResponse.SER_GOOD_REPLY)
                return intResp;

            // Implement the decode if it's a read command with a good reply.
            if ((intResp == RxTx.LoggerResponse.SER_GOOD_REPLY) && blnRead)
            {
                // Data starts at offset 6, after the echoed 2-byte address and the length byte.
                intRespLoc = 6;
                // The copy stops at the requested length, the 120-byte buffer or the end of the
                // reply, whichever comes first; Data past that keeps its old contents.
                for (int intLoop = 0; intLoop < m_bytLen && 
                    intLoop < m_bytData.Length && 
                    intRespLoc < receivebuffer.Length; intLoop++)
                {
                    m_bytData[intLoop] = receivebuffer[intRespLoc++];
                }
            }
            return intResp;
        }

        internal override byte[] ReadCommand(CmdAddress commandAdd)
        {
            int intArrLoc = 4;

            // Copy the address and length in at the correct position.
            UIntToByte(ref intArrLoc, Convert.ToUInt16(m_ulAddress));
            SetByte(intArrLoc++, m_bytLen);

            // Now perform the normal read command.
            return (base.ReadCommand(commandAdd));
        }

        // Clear the data buffer.
        public void Clear()
        {
            for (int intLoop = 0; intLoop < 120; intLoop++)
                m_bytData[intLoop] = 0;
        }
    }
}
