/*
 * Configures and reads back the logging function of one input, selected by CVR, and works out when
 * each logged value was taken. SetCommand writes the full configuration, while ReadCommand and
 * ReadNext send only the CVR. Decode parses the configuration, followed by the read-only ring
 * positions and the logger's current time. TimeOfValue turns a ring position into a packed
 * date-time from those decoded values, and LoggedData calls it through its UpdateTime event, so
 * its timestamps depend on a prior successful read. Stop and ReadNext borrow another command byte
 * for one frame and then put the usual one back.
 */
using System;


namespace DalleRex.PrimeLogComms
{
    public class DataLogging: Command
    {
        public const int MAX_SAMPLE_INDEX = 27;

        byte m_bytCVR;                    // sensor Configuration Record number ( Input Number)
        byte m_bytSamplePeriod;           // sample period = period x (Sample period +1)
        byte m_bytSettlingTime;			//settling time after power on
        byte m_bytMeasureInt;			// logging period
        byte m_bytLogParam;               // bit 0,1,2+3 of this parameter set logging type(see below), set bit 4 to stop
        short m_untOverRange;             // only used with the fast log
        short m_untUnderRange;		// only used with the fast log
        UInt32 m_untStartDateTime;	//host julian minutes since 1/1/2000
        /// <summary>
        /// TimeOfValue decodes this and the current time as a day count in bits 17 to 31 plus a
        /// time of day in bits 0 to 16.
        /// </summary>
        UInt32 m_untStopDateTime;		// host julian minutes since 1/1/2000
        /// <summary>
        /// TimeOfValue also uses this as the ring size when a position lies past CurPos.
        /// </summary>
        UInt32 m_untValueCount;           // only used for count option
        byte m_bytAltBandStatus;          // alternate rate status
        byte m_bytAltMeasureInt;			//alternate measurement interval
        byte m_bytTrigAlt;			//alternative logging trigger settings
        Int16 m_untHighThreshold;         // alternative logging high threshold alarm trigger point
        Int16 m_untLowThreshold;          // alternative logging low threshold alarm trigger point
        Int16 m_untHighReturn;        // value the logged value must fall below to deactivate the Hi threshold alarm
        Int16 m_untLowReturn;         //value the logged value must exceed to deactivate the Low threshold alarm
        
         byte m_bytCurrentMeasureint;      // *Read only* current logging period
         UInt32 m_untOPos;                 // *Read only* index of the oldest measurement value
         UInt32 m_untNxtPos;               // *Read only* index of the next measurement value to be logged
         UInt32 m_untCurPos;               // *Read only* index of the newest measurement value
         UInt32 m_untCurrentDateTime;      // *Read only* current time of data logger

        private CmdLogData loggedData = new CmdLogData();
        /// <summary>
        /// The index is the MeasureInt code and the value is the interval in seconds that
        /// TimeOfValue uses. The 26 entries cover codes 0 to 25, and code 0 gives 0.
        /// </summary>
        private UInt32[] m_ulMesIntSeconds ={0, 1, 2, 3, 4, 5, 10, 15, 20, 30,
                                            60, 120, 180, 240, 300, 600,
                                            900, 1200, 1800, 3600, 7200, 10800,
                                            14400, 21600, 43200, 86400};

        
        public byte CVR
        {
            get { return m_bytCVR; }
            set { m_bytCVR = value; }
        }
        public byte SamplePeriod
        {
            get { return m_bytSamplePeriod; }
            set { m_bytSamplePeriod = value; }
        }
        public byte SettlingTime
        {
            get { return m_bytSettlingTime; }
            set { m_bytSettlingTime = value; }
        }
       public byte MeasureInt
        {
            get { return m_bytMeasureInt; }
            set { m_bytMeasureInt = value; }
        }
        public byte LogParam
        {
            get { return m_bytLogParam; }
            set { m_bytLogParam = value; }
        }
        public Int16 OverRange
        {
            get { return m_untOverRange; }
            set { m_untOverRange = value; }
        }
        public Int16 UnderRange
        {
            get { return m_untUnderRange; }
            set { m_untUnderRange = value; }
        }
        public UInt32 StartDateTime
        {
            get { return m_untStartDateTime; }
            set { m_untStartDateTime = value; }
        }
       public UInt32 StopDateTime
        {
            get { return m_untStopDateTime; }
            set { m_untStopDateTime = value; }
        }
        public UInt32 ValueCount
        {
            get { return m_untValueCount; }
            set { m_untValueCount = value; }
        }
        public byte AltBandStatus
        {
            get { return m_bytAltBandStatus; }
            set { m_bytAltBandStatus = value; }
        }
        public byte AltMeasureInt
        {
            get { return m_bytAltMeasureInt; }
            set { m_bytAltMeasureInt = value; }
        }
        public byte TrigAlt
        {
            get { return m_bytTrigAlt; }
            set { m_bytTrigAlt = value; }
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
        public byte CurrentMeasureInterval
        {
            get { return m_bytCurrentMeasureint; }
            set { m_bytCurrentMeasureint = value; }
        }

        public UInt32 OldestPos
        {
            get { return m_untOPos; }
            set { m_untOPos = value; }
        }
        public UInt32 NextPos
        {
            get { return m_untNxtPos; }
            set { m_untNxtPos = value; }
        }
        public UInt32 CurPos
        {
            get { return m_untCurPos; }
            set { m_untCurPos = value; }
        }
        public UInt32 CurDateTime
        {
            get { return m_untCurrentDateTime; }
            set { m_untCurrentDateTime = value; }
        }
        
        public CmdLogData LoggedData
        {
        get { return loggedData; }
        }

 public DataLogging()
     : base(CommandByte.Read_Specific_Logging_Function,
     CommandByte.Set_Logging_Function)
        {
            // Each UpdateTime raised by LoggedData is answered with TimeOfValue for the position
            // it passes, and the result is stored in its DtTm.
            loggedData.UpdateTime += new CmdLogData.GetTime(loggedData_UpdateTime);
            readcommandLength = 4;

     }

        void loggedData_UpdateTime(uint position)
        {
            // Uses the fields set by the last Decode, so it should follow a successful read.
            loggedData.DtTm =  TimeOfValue(position);
        }

  
        /// <summary>
        /// Resets the configuration to zeroed defaults with over and under range limits of 32000
        /// and -32000. The read-only positions and current time are left as they were.
        /// </summary>
        public void Init(int a_intCVR)
        {
            this.m_bytCVR = Convert.ToByte(a_intCVR);
            m_bytSamplePeriod = 0;
            m_bytSettlingTime = 0;
            m_bytMeasureInt = 0;
            this.m_bytLogParam = 0;
            this.m_untOverRange = 32000;
            this.m_untUnderRange = -32000;
            this.m_untStartDateTime = 0;
            this.m_untStopDateTime = 0;
            this.m_untValueCount = 0;
            this.m_bytAltBandStatus = 0;
            this.m_bytAltMeasureInt = 0;
            this.m_bytTrigAlt = 0;
            this.m_untHighThreshold = 0;
            this.m_untLowThreshold = 0;
            this.m_untHighReturn = 0;
            this.m_untLowReturn = 0;

        }
        /// <summary>
        /// Swaps in the stop command byte, sends a one-byte parameter at offset 4 and restores the
        /// normal set byte. It calls base.SetCommand directly, so none of the configuration fields
        /// go into this frame.
        /// </summary>
        public byte[] Stop(byte a_bytParam, CmdAddress commandAdd)
        {
            this.m_SetCommand = CommandByte.Stop_Logging_Function;

            SetByte(4, a_bytParam);
            // Leaves setcommandLength at 4. SetCommand assigns 35 on every call, so a later full
            // set is unaffected.
            setcommandLength = 4;
            
            byte[] lrc = base.SetCommand(commandAdd);

            this.m_SetCommand = CommandByte.Set_Logging_Function;
            
            return(lrc);
                
        }

        /// <summary>
        /// Field order matches what UpdateLogFunction reads, but starts at offset 4 rather than 3.
        /// The thresholds go high threshold, low threshold, high return, low return.
        /// </summary>
        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            int inx = 4;
            setcommandLength = 35;
            SetByte(inx++, this.m_bytCVR);
            SetByte(inx++, this.m_bytSamplePeriod);
            SetByte(inx++, this.m_bytSettlingTime);
            SetByte(inx++, this.m_bytMeasureInt);
            SetByte(inx++, this.m_bytLogParam);
            // The short values are cast to ushort, which keeps their bit pattern, so the default
            // -32000 goes out as 33536.
            UIntToByte(ref inx, (ushort)this.m_untOverRange);
            UIntToByte(ref inx, (ushort)this.m_untUnderRange);
            ULongToByte(ref inx, (UInt32)this.m_untStartDateTime);
            ULongToByte(ref inx, (UInt32)this.m_untStopDateTime);
            ULongToByte(ref inx, this.m_untValueCount);
            SetByte(inx++, this.m_bytAltBandStatus);
            SetByte(inx++, this.m_bytAltMeasureInt);
            SetByte(inx++, this.m_bytTrigAlt);
            UIntToByte(ref inx, (ushort)m_untHighThreshold);
            UIntToByte(ref inx, (ushort)this.m_untLowThreshold);
            UIntToByte(ref inx, (ushort)this.m_untHighReturn);
            UIntToByte(ref inx, (ushort)this.m_untLowReturn);

            return base.SetCommand(commandAdd);
        }
        internal override byte[] ReadCommand(CmdAddress commandAdd)
        {
            ResetBuffer();
            SetByte(4, this.m_bytCVR);
            return base.ReadCommand(commandAdd);

        }
        public byte[] ReadNext(CmdAddress commandAdd)
        {
            ResetBuffer();
            // The read-next byte is used for this one frame and then the specific-read byte is
            // restored, so a later ReadCommand is unaffected.
            this.m_ReadCommand = CommandByte.Read_Next_Logging_Function;

            SetByte(4, this.m_bytCVR);
            byte[] lrc= base.ReadCommand(commandAdd);

            m_ReadCommand = CommandByte.Read_Specific_Logging_Function;
            return(lrc);
        }
        public override RxTx.LoggerResponse Decode(byte[] receivebuffer,
            bool blnRead)
        {
			RxTx.LoggerResponse resp = base.Decode(receivebuffer, blnRead);
            if (resp == RxTx.LoggerResponse.SER_GOOD_REPLY & blnRead)
            {

                // Decoded layout: configuration at 3 to 34 through UpdateLogFunction, then current
                // interval 35, oldest 36 to 39, next 40 to 43, newest 44 to 47 and logger time 48
                // to 51. The reply therefore needs at least 52 bytes.
                int inx = 3; //+2 for length 
                UpdateLogFunction(ref inx, receivebuffer);
                // Read only parameters
               m_bytCurrentMeasureint = receivebuffer[inx++];
               m_untOPos =  BitConverter.ToUInt32(receivebuffer, inx);
                inx += 4;
              m_untNxtPos =  BitConverter.ToUInt32(receivebuffer, inx);
                inx += 4;
              m_untCurPos =  BitConverter.ToUInt32(receivebuffer, inx);
                inx += 4;
              m_untCurrentDateTime =  BitConverter.ToUInt32(receivebuffer, inx);
                inx += 4;
               
            }
            return (resp);

        }

        /// <summary>
        /// Moves the shared index past each field, so the caller carries on where the configuration
        /// ends. All multi-byte values use the host byte order.
        /// </summary>
        private void UpdateLogFunction(ref int a_intRxIndex, byte[] receivebuffer)
        {
            m_bytCVR = receivebuffer[a_intRxIndex++];
            m_bytSamplePeriod = receivebuffer[a_intRxIndex++];
            m_bytSettlingTime = receivebuffer[a_intRxIndex++];
            m_bytMeasureInt = receivebuffer[a_intRxIndex++];
            m_bytLogParam = receivebuffer[a_intRxIndex++];
            m_untOverRange = BitConverter.ToInt16(receivebuffer, a_intRxIndex);
            a_intRxIndex += 2;
            m_untUnderRange = BitConverter.ToInt16(receivebuffer, a_intRxIndex);
            a_intRxIndex += 2;
            m_untStartDateTime =  BitConverter.ToUInt32(receivebuffer, a_intRxIndex);
            a_intRxIndex += 4;
            m_untStopDateTime =  BitConverter.ToUInt32(receivebuffer, a_intRxIndex);
            a_intRxIndex += 4;
            m_untValueCount =  BitConverter.ToUInt32(receivebuffer, a_intRxIndex);
            a_intRxIndex += 4;
            m_bytAltBandStatus = receivebuffer[a_intRxIndex++];
            m_bytAltMeasureInt = receivebuffer[a_intRxIndex++];
            m_bytTrigAlt = receivebuffer[a_intRxIndex++];
            m_untHighThreshold = BitConverter.ToInt16(receivebuffer, a_intRxIndex);
            a_intRxIndex += 2;
            m_untLowThreshold = BitConverter.ToInt16(receivebuffer, a_intRxIndex);
            a_intRxIndex += 2;
            m_untHighReturn = BitConverter.ToInt16(receivebuffer, a_intRxIndex);
            a_intRxIndex += 2;
            m_untLowReturn = BitConverter.ToInt16(receivebuffer, a_intRxIndex);
            a_intRxIndex += 2;
        }

        /// <summary>
        /// Returns 0 when LogParam bit 4 is set. Otherwise it counts how many steps pos lies behind
        /// CurPos in a ring of ValueCount entries and takes a reference time: the logger time, or,
        /// for logging type 1 once past the stop time, one interval before the stop time. It rounds
        /// that reference down to a whole interval and steps back (steps - 1) intervals.
        /// </summary>
        public UInt32 TimeOfValue(UInt32 pos)
        {
            UInt32 ltime;

            if (Convert.ToBoolean(m_bytLogParam & 16))
            {
                ltime = 0;
            }
            else
            {
                UInt32 lnum;
                UInt32 ldate;
                UInt32 lend;

                // With ValueCount 1000 and CurPos 10, pos 990 is 1000 + 10 - 990 = 20 steps back,
                // while pos 5 is 5 steps back.
                if (pos > m_untCurPos)
                {
                    lnum = m_untValueCount + m_untCurPos - pos;
                }
                else
                {
                    lnum = m_untCurPos - pos;
                }
                // End DateTime or Current DateTime
                UInt32 lmeasurementInt;
                // MeasureInt codes past the end of the table are treated as code 0.
                if (m_bytMeasureInt < m_ulMesIntSeconds.Length)
                {
                    lmeasurementInt = m_ulMesIntSeconds[m_bytMeasureInt];
                }
                else
                {
                    // Code 0 maps to 0 seconds, and the rounding below is then skipped.
                    lmeasurementInt = m_ulMesIntSeconds[0];
                }
                lend = ConvertDtToJul(m_untStopDateTime);
                ldate = ConvertDtToJul(m_untCurrentDateTime);
                // The low three bits of LogParam give the logging type, and only type 1 clamps the
                // reference time to the stop time.
                if (((m_bytLogParam & 0x07) == 1) && (ldate > lend))
                {
                    ldate = lend - lmeasurementInt;
                }

                // With interval 60 and reference 100000, 100000 % 60 = 40, so the reference
                // becomes 99960. Going 20 steps back then subtracts 19 * 60 = 1140, giving 98820
                // before packing.
                ltime = (lmeasurementInt == 0) ? 0 : ldate % lmeasurementInt;
                ldate -= ltime;

                ltime = (lnum - 1) * lmeasurementInt;
                ldate -= ltime;
                ltime = ConvertJulToDt(ldate);

            }
            return (ltime);
        }
        /// <summary>
        /// Unpacks bits 17 to 31 as a day count and bits 0 to 16 as seconds within the day into one
        /// seconds total. Day 2 at 3600 is packed as 265744 and becomes 2 * 86400 + 3600 = 176400.
        /// The largest 15-bit day, 32767, times 86400 still fits in a UInt32.
        /// </summary>
        private UInt32 ConvertDtToJul(UInt32 a_untDateTime)
        {
            const UInt32 ONEDAY = (24 * 60 * 60);
            const UInt32 TIMEMASKDAY = 0x0001FFFF;
            const UInt32 DATEMASKDAY = 0xFFFE0000;

            UInt32 lrslt;
            lrslt = (a_untDateTime & DATEMASKDAY) >> 17;
            lrslt *= ONEDAY;
            lrslt += (a_untDateTime & TIMEMASKDAY);
            return (lrslt);
        }
        /// <summary>
        /// The inverse of ConvertDtToJul: 176400 / 86400 = 2 days with 3600 left over, packed back
        /// to (2 &lt;&lt; 17) | 3600 = 265744. Days above 32767 lose their high bits in the shift.
        /// </summary>
        private UInt32 ConvertJulToDt(UInt32 a_untDateTime)
        {
            UInt32 ldate;
            UInt32 ltime;
            UInt32 lrslt;
            const UInt32 ONEDAY = (24 * 60 * 60);
            ldate = a_untDateTime / ONEDAY;
            ltime = a_untDateTime - (ldate * ONEDAY);
            ldate = (UInt32)(ldate << 17);
            lrslt = (ldate) | ltime;
            return (lrslt);
        }
    }
}
