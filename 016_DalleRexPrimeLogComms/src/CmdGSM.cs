/*
 * Holds a GSM standby and schedule configuration and converts it to and from logger frames. Decode
 * fills the fields from a good read reply, and SetCommand writes the same fields in the same order
 * into the outgoing set frame before the base class finishes it. Both date-time values are stored
 * as 64-bit numbers, but only their low 32 bits travel in either direction.
 */
using System;
using System.Text;

namespace DalleRex.PrimeLogComms
{
   public  class CmdGSM:Command
    {
        byte m_bytMode;
        /// <summary>
        /// Only the low 32 bits are ever read or sent. A value above uint.MaxValue set through the
        /// property is cut down by SetCommand, as is the schedule start below.
        /// </summary>
        UInt64 m_ulStandbyStartDateTime;
        byte m_bytNoStandbyWindows;
        uint m_untStandbyDuration;
        uint m_untStandbyInterval;
        uint m_untStandbySequence;
        UInt64 m_ulScheduleStartDateTime;
        uint m_untScheduleModeInterval;
        byte[] m_bytSpare = new byte[8];

        public byte Mode
        {
            get { return m_bytMode; }
            set { m_bytMode= value;}
        }

        public UInt64 StandbyStartDateTime
        {
            get { return m_ulStandbyStartDateTime; }
            set { m_ulStandbyStartDateTime = value; }
        }

        public byte NoStandbyWindows
        {
            get { return m_bytNoStandbyWindows; }
            set { m_bytNoStandbyWindows = value; }
        }
        public uint StandbyDuration
        {
            get { return m_untStandbyDuration; }
            set { m_untStandbyDuration = value; }
        }
        public uint StandbyInterval
        {
            get { return m_untStandbyInterval; }
            set { m_untStandbyInterval = value; }
        }
        public uint StandbySequence
        {
            get { return m_untStandbySequence; }
            set { m_untStandbySequence = value; }
        }
        public UInt64 ScheduleStartDateTime
        {
            get { return m_ulScheduleStartDateTime; }
            set { m_ulScheduleStartDateTime = value; }
        }
        public uint ScheduleModeInterval
        {
            get { return m_untScheduleModeInterval; }
            set { m_untScheduleModeInterval = value; }
        }


          public CmdGSM():
            base( CommandByte.Read_GSM_Configuration, 
            CommandByte.Set_GSM_Configuration)
        {
              for(int i = 0; i < 8; ++i)
              {
                  this.m_bytSpare[i] = 0;
              }
        }
          public override RxTx.LoggerResponse Decode(byte[] receivebuffer,
            bool blnRead)
          {
              // Fields are parsed only when the base decode reports a good reply and the call was
              // a read. Any other response leaves every field unchanged.
              RxTx.LoggerResponse resp = base.Decode(receivebuffer, blnRead);
              if (resp == RxTx.LoggerResponse.SER_GOOD_REPLY & blnRead)
              {

                  // Reply layout as read here: Mode at 3, standby start 4 to 7, window count 8,
                  // duration 9 to 12, interval 13 to 16, sequence 17 to 20, schedule start 21 to
                  // 24 and schedule interval 25 to 28. The reply must therefore hold at least 29
                  // bytes.
                  int inx = 3; //+2 for length 
                  m_bytMode = receivebuffer[inx++];

                  // BitConverter reads in the host byte order, and the 32-bit result is widened
                  // into the 64-bit field, which clears its upper half.
                  m_ulStandbyStartDateTime = BitConverter.ToUInt32(receivebuffer, inx);
                  inx += 4;

                  m_bytNoStandbyWindows = receivebuffer[inx++];

                  m_untStandbyDuration = BitConverter.ToUInt32(receivebuffer, inx);
                  inx += 4;

                  m_untStandbyInterval = BitConverter.ToUInt32(receivebuffer, inx);
                  inx += 4;

                  m_untStandbySequence = BitConverter.ToUInt32(receivebuffer, inx);
                  inx += 4;

                  m_ulScheduleStartDateTime = BitConverter.ToUInt32(receivebuffer, inx);
                  inx += 4;

                  m_untScheduleModeInterval = BitConverter.ToUInt32(receivebuffer, inx);
              }
              return (resp);

          }
          internal override byte[] SetCommand(CmdAddress commandAdd)
          {
              int i;
              // The set payload starts at offset 4, and each write moves inx on by the width of
              // the field.
              int inx = 4;
              SetByte(inx++, m_bytMode);
              byte[] bytinteger;

              // The cast keeps only the low 32 bits, so this goes out as four bytes like the plain
              // uint fields.
              bytinteger = BitConverter.GetBytes((uint)m_ulStandbyStartDateTime);
              for (i = 0; i < bytinteger.Length; i++)
              {
                  SetByte(inx++, bytinteger[i]);
              }
              SetByte(inx++, m_bytNoStandbyWindows);

              bytinteger = BitConverter.GetBytes(m_untStandbyDuration);
              for (i = 0; i < bytinteger.Length; i++)
              {   
                  SetByte(inx++, bytinteger[i]);
              }

              bytinteger = BitConverter.GetBytes(m_untStandbyInterval);
              for (i = 0; i < bytinteger.Length; i++)
              {
                  SetByte(inx++, bytinteger[i]);
              }

              bytinteger = BitConverter.GetBytes(m_untStandbySequence);
              for (i = 0; i < bytinteger.Length; i++)
              {
                  SetByte(inx++, bytinteger[i]);
              }


              bytinteger = BitConverter.GetBytes((uint)m_ulScheduleStartDateTime);
              for (i = 0; i < bytinteger.Length; i++)
              {
                  SetByte(inx++, bytinteger[i]);
              }

              bytinteger = BitConverter.GetBytes(m_untScheduleModeInterval);
              for (i = 0; i < bytinteger.Length; i++)
              {
                  SetByte(inx++, bytinteger[i]);
              }
            
              // inx now sits one past the last byte written. Mode is at 4, the 32-bit start at 5
              // to 8, the window count at 9, and four more 32-bit values fill 10 to 29. So inx is
              // 30 and the recorded length is 29.
              setcommandLength = inx - 1;
              return base.SetCommand(commandAdd);

          }
    }
}
