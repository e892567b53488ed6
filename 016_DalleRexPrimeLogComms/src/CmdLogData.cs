/*
 * Requests logged values. The read request carries a CVR byte, a position and a value count. The
 * reply returns the CVR, a 4-byte position and, when values were requested, a count followed by
 * packed values. There is no set command. UpdateTime is raised with the decoded position before
 * any values are copied.
 */
using System;

namespace DalleRex.PrimeLogComms
{
    public class CmdLogData : Command
    {
        private byte m_bytCVR;
        private uint m_untPosition;
        private byte m_bytNumValues;
        private byte m_bytValueSize;
        private ulong m_untDateTime;
        /// <summary>
        /// Starts at 120 bytes and is replaced with a larger array when a reply needs more. It
        /// never shrinks.
        /// </summary>
        private byte[] m_bytData = new byte[120];

        public delegate void GetTime(uint position);
        public event GetTime UpdateTime;

        public byte CVR
        {
            get { return m_bytCVR; }
            set { m_bytCVR = value; }
        }

        public uint Position
        {
            get { return m_untPosition; }
            set { m_untPosition = value; }
        }

        public byte NumValues
        {
            get { return m_bytNumValues; }
            set { m_bytNumValues = value; }
        }

        public byte ValueSize
        {
            get { return m_bytValueSize; }
            set { m_bytValueSize = value; }
        }

        public ulong DtTm
        {
            get { return m_untDateTime; }
            set { m_untDateTime = value; }
        }

        public byte[] Data
        {
            get { return m_bytData; }
            set { m_bytData = value; }
        }

        public CmdLogData()
            : base(CommandByte.Read_Logged_Data, CommandByte.No_Command)
        {
            for (int i = 0; i < 120; i++)
                m_bytData[i] = 0;

            // Request bytes after offset 3 are the CVR at 4, then the position, then the count.
            readcommandLength = 9;
       }

        internal override byte[] ReadCommand(CmdAddress commandAdd)
        {
            int intStartIndex = 4;

            SetByte(intStartIndex++, m_bytCVR);

            ULongToByte(ref intStartIndex, m_untPosition);

            SetByte(intStartIndex, m_bytNumValues);

            return base.ReadCommand(commandAdd);
        }

        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
        {
            RxTx.LoggerResponse enResponse = base.Decode(receivebuffer, blnRead);

            if (enResponse == RxTx.LoggerResponse.SER_GOOD_REPLY && blnRead)
            {
                int intSize;
                int intSourceIndex = 3;

                m_bytCVR = receivebuffer[intSourceIndex++];

                m_untPosition = BitConverter.ToUInt32(receivebuffer, intSourceIndex);

                intSourceIndex += 4;

                // Subscribers see the new position before Data is refreshed.
                if (UpdateTime != null)
                {
                    UpdateTime(m_untPosition);
                }

                // Tests the count set before the request. When it is zero, no values are read and
                // Data keeps its old contents.
                if (m_bytNumValues > 0)
                {
                    m_bytNumValues = receivebuffer[intSourceIndex++];

                    // ValueSize 1 means 2 bytes per value, 2 means 4 bytes, and anything else
                    // means 1 byte. For example, 10 values with ValueSize 2 read 40 bytes starting
                    // at reply offset 9: CVR at 3, position 4–7, count 8.
                    switch (m_bytValueSize)
                    {
                        case 1: intSize = m_bytNumValues * 2; break;
                        case 2: intSize = m_bytNumValues * 4; break;
                        default: intSize = m_bytNumValues; break;
                    }

                    // When the buffer is reused, bytes beyond intSize keep values from earlier
                    // replies.
                    if (m_bytData.Length < intSize)
                        m_bytData = new byte[intSize];

                    for (int i = 0; i < intSize; i++)
                        m_bytData[i] = receivebuffer[intSourceIndex++];
                }
            }
            return enResponse;
        }
    } 

}
