/*
 * Holds the trigger settings for one digital output and converts them to and from logger frames.
 * ReadCommand sends DigOut as the selector, Decode parses a good read reply into the remaining
 * fields, and SetCommand writes DigOut followed by those fields. On the wire the thresholds run
 * high threshold, high return, low threshold, low return, which differs from the order the
 * properties are declared in.
 */
using System;

namespace DalleRex.PrimeLogComms
{
    public class CmdOutputTrigger:Command
    {

	  byte m_bytDigOut;
	  byte m_bytEventTrigger;
	  short m_untHighThreshold;
          short m_untLowThreshold;
          short m_untHighReturn;
          short m_untLowReturn;
	  byte m_bytAlarm;
	  byte m_bytCVR;
	  UInt32 m_untVolumeThreshold;
	  /// <summary>
	  /// Decode overwrites this array from the reply, but SetCommand sends four zero bytes instead
	  /// of its contents.
	  /// </summary>
	  byte[] m_bytReserved = new byte[4];

        public byte DigOut
        {
            get { return m_bytDigOut; }
            set { m_bytDigOut = value; }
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
        public byte CVR
        {
            get { return m_bytCVR; }
            set { m_bytCVR = value; }
        }

        public UInt32 VolumeThreshold
        {
            get { return m_untVolumeThreshold; }
            set { m_untVolumeThreshold = value; }
        }

        /// <summary>
        /// The setter replaces the array itself. Decode then copies as many bytes as the new array
        /// holds, and a null array makes that copy throw ArgumentNullException.
        /// </summary>
        public byte[] Reserved
        {
            get
            {
                return m_bytReserved;
            }
            set
            {
                m_bytReserved = value;
            }
        }
        
        public CmdOutputTrigger()
            : base(CommandByte.Read_Output_Control_Trigger,
            CommandByte.Set_Output_Control_Trigger)
        {
            // Both frame lengths are fixed once here. Unlike CmdGSM, SetCommand does not recompute
            // setcommandLength.
            readcommandLength = 4;
            setcommandLength = 23;
            for (int i = 0; i < 4; ++i)
            {
                this.m_bytReserved[i] = 0;
            }
        }
        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
        {
            RxTx.LoggerResponse resp = base.Decode(receivebuffer, blnRead);
            if (resp == RxTx.LoggerResponse.SER_GOOD_REPLY & blnRead)
            {
                // DigOut is not read back. The layout is EventTrigger 4, high threshold 5 to 6,
                // high return 7 to 8, low threshold 9 to 10, low return 11 to 12, Alarm 13, CVR
                // 14, volume threshold 15 to 18 and reserved 19 to 22, so the reply needs at least
                // 23 bytes.
                int inx = 4;
                this.m_bytEventTrigger = receivebuffer[inx++];
                this.m_untHighThreshold = BitConverter.ToInt16(receivebuffer, inx);
                inx += 2;
                this.m_untHighReturn = BitConverter.ToInt16(receivebuffer, inx);
                inx += 2;
                this.m_untLowThreshold = BitConverter.ToInt16(receivebuffer, inx);
                inx += 2;
                this.m_untLowReturn = BitConverter.ToInt16(receivebuffer, inx);
                inx += 2;
                this.m_bytAlarm = receivebuffer[inx++];
                this.m_bytCVR = receivebuffer[inx++];
                // The volume threshold is read as four bytes, matching what SetCommand sends.
                this.m_untVolumeThreshold = BitConverter.ToUInt32(receivebuffer, inx);
                inx += 4;
                Array.Copy(receivebuffer, inx, m_bytReserved, 0, m_bytReserved.Length);
            }
            return (resp);
        }
        internal override byte[] ReadCommand(CmdAddress commandAdd)
        {
            // The read request carries the output number at offset 4, so DigOut must be set before
            // the read frame is built.
            SetByte(4, this.m_bytDigOut);
            return base.ReadCommand(commandAdd);
        }

        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            int inx = 4;
            SetByte(inx++, this.m_bytDigOut);
            SetByte(inx++, this.m_bytEventTrigger);

            // Casting short to ushort keeps the bit pattern. So -1 goes out as 65535, and Decode's
            // ToInt16 turns it back into -1.
            UIntToByte(ref inx, (ushort)m_untHighThreshold);
            UIntToByte(ref inx, (ushort)m_untHighReturn);
            UIntToByte(ref inx, (ushort)m_untLowThreshold);
            UIntToByte(ref inx, (ushort)m_untLowReturn);
            SetByte(inx++, this.m_bytAlarm);
            SetByte(inx++, this.m_bytCVR);

            // The volume threshold is sent as four bytes, low byte first.
            ULongToByte(ref inx, m_untVolumeThreshold);

            // The reserved bytes are always sent as zeros, so whatever the Reserved property holds
            // has no effect on a set.
            for(int i = 0; i < 4; ++i)
            {
                SetByte(inx++, 0);
            }
            return base.SetCommand(commandAdd);
        }

        /// <summary>
        /// Convert.ToByte throws OverflowException for values outside 0 to 255. Thresholds, return
        /// levels, volume threshold and event trigger are cleared, while Alarm and Reserved keep
        /// their current values.
        /// </summary>
        public void Init(int a_intCVR, int a_intDigOut)
        {
            this.CVR = Convert.ToByte(a_intCVR);
            this.DigOut = Convert.ToByte(a_intDigOut);

            this.HighThreshold = this.LowThreshold = 0;
            this.HighReturn = this.LowReturn = 0;
            this.VolumeThreshold = 0;
            EventTrigger = 0;
        }
     }
    
 
}
