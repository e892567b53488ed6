using System;
using System.Collections.Generic;

namespace DalleRex.PrimeLogComms
{
    /// <summary>
    /// Base of every PrimeLog command: builds the request frames and checks the replies.
    /// A frame is SOH, the address word (low byte first), the command byte, the payload, a check
    /// byte and ETX. The check byte makes the sum of address, command, payload and check zero
    /// (mod 256). Between SOH and ETX any SOH, ETX or DLE byte goes out as DLE followed by the
    /// byte XOR DLE_VALUE. A logger refuses a request by answering with SER_INVALID_CMD or
    /// SER_INVALID_PARAMS in place of the command byte. Multi-byte values are little-endian.
    /// </summary>
    public abstract class Command
    {
        // Command bytes of the read and set requests; No_Command when the logger has none.
        protected CommandByte m_ReadCommand;
        protected CommandByte m_SetCommand;

        // Bytes of the frame body from index 1: address (2), command (1) and payload.
        protected int readcommandLength = 3;
        protected int setcommandLength = 3;

        // Transmit buffer: [0] SOH, [1..2] address, [3] command, [4..] payload.
        private byte[] m_bytBuffer = new byte[RxTx.m_intSerMaxMsgLen];
        // Command byte of the last frame built, which the reply must echo.
        private byte m_bytSentCommand;
        // The last reply decoded: [0..1] address, [2] command, [3..] payload.
        private byte[] m_bytReply = new byte[0];

        // Command: Constructor taking the read and set command bytes.
        protected Command(CommandByte readCmd, CommandByte setCmd)
        {
            m_ReadCommand = readCmd;
            m_SetCommand = setCmd;
        }

        // Size of a receive buffer that holds the longest reply, stuffing included.
        internal int CommandLength
        {
            get { return m_bytBuffer.Length; }
        }

        // ResetBuffer: Clears the transmit buffer.
        internal void ResetBuffer()
        {
            Array.Clear(m_bytBuffer, 0, m_bytBuffer.Length);
        }

        // ReadCommand: Returns the read request frame for the payload already in the buffer.
        internal virtual byte[] ReadCommand(CmdAddress commandAdd)
        {
            return BuildFrame(m_ReadCommand, readcommandLength, commandAdd);
        }

        // SetCommand: Returns the set request frame for the payload already in the buffer.
        internal virtual byte[] SetCommand(CmdAddress commandAdd)
        {
            return BuildFrame(m_SetCommand, setcommandLength, commandAdd);
        }

        // Decode: Takes the last SOH..ETX frame of the buffer (on a modem link the echo of the
        // request comes first), removes the DLE stuffing and moves the reply to the start of the
        // buffer, so that [0..1] is the address, [2] the command and [3..] the payload; the rest
        // of the buffer is cleared. Then checks the check byte and the echoed command.
        public virtual RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
        {
            int intStart = -1, intEnd = -1, intSOH = -1;

            for (int intLoop = 0; intLoop < receivebuffer.Length; intLoop++)
            {
                if (receivebuffer[intLoop] == RxTx.SOH)
                {
                    intSOH = intLoop;
                }
                else if (receivebuffer[intLoop] == RxTx.ETX && intSOH >= 0)
                {
                    intStart = intSOH;
                    intEnd = intLoop;
                    intSOH = -1;
                }
            }
            if (intStart < 0)
                return RxTx.LoggerResponse.SER_RXFRAME_ERR;

            int intLength = 0;
            for (int intLoop = intStart + 1; intLoop < intEnd; intLoop++)
            {
                byte bytValue = receivebuffer[intLoop];
                if (bytValue == RxTx.DLE)
                {
                    if (++intLoop == intEnd)
                        return RxTx.LoggerResponse.SER_RXFRAME_ERR;
                    bytValue = (byte)(receivebuffer[intLoop] ^ RxTx.DLE_VALUE);
                }
                receivebuffer[intLength++] = bytValue;
            }

            // Address, command and check byte at least.
            if (intLength < 4)
                return RxTx.LoggerResponse.SER_REPLY_LEN_ERR;

            intLength--;
            bool blnCheckOK = (receivebuffer[intLength] == CheckByte(receivebuffer, 0, intLength));
            byte bytCommand = receivebuffer[2];
            Array.Clear(receivebuffer, intLength, receivebuffer.Length - intLength);
            m_bytReply = receivebuffer;

            if (!blnCheckOK)
                return RxTx.LoggerResponse.SER_CRC_ERR;
            if (bytCommand == (byte)RxTx.LoggerResponse.SER_INVALID_CMD || 
                bytCommand == (byte)RxTx.LoggerResponse.SER_INVALID_PARAMS)
                return (RxTx.LoggerResponse)bytCommand;
            if (bytCommand != m_bytSentCommand)
                return RxTx.LoggerResponse.SER_INVALID_REPLY;
            return RxTx.LoggerResponse.SER_GOOD_REPLY;
        }

        // CheckByte: The byte that brings the sum of the given bytes to zero.
        internal static byte CheckByte(byte[] a_bytData, int a_intStart, int a_intCount)
        {
            int intSum = 0;

            for (int intLoop = a_intStart; intLoop < a_intStart + a_intCount; intLoop++)
                intSum += a_bytData[intLoop];
            return (byte)(-intSum);
        }

        // GetByte: A byte of the last reply decoded.
        protected byte GetByte(int index)
        {
            return m_bytReply[index];
        }

        // SetByte: Writes a byte of the transmit buffer.
        protected void SetByte(int index, byte value)
        {
            m_bytBuffer[index] = value;
        }

        // CopyTo: Copies the whole source into the transmit buffer from index.
        protected void CopyTo(byte[] src, int index)
        {
            Array.Copy(src, 0, m_bytBuffer, index, src.Length);
        }

        protected void CopyTo(byte[] src, int index, int count)
        {
            Array.Copy(src, 0, m_bytBuffer, index, count);
        }

        // ULongToByte: Writes a 32-bit value low byte first and moves index on.
        protected void ULongToByte(ref int index, uint value)
        {
            for (int intLoop = 0; intLoop < 4; intLoop++)
                m_bytBuffer[index++] = (byte)(value >> (8 * intLoop));
        }

        // UIntToByte: Writes a 16-bit value low byte first and moves index on.
        protected void UIntToByte(ref int index, ushort value)
        {
            m_bytBuffer[index++] = (byte)value;
            m_bytBuffer[index++] = (byte)(value >> 8);
        }

        // BuildFrame: Puts the address word and command in front of the payload, then frames
        // and stuffs the body of length bytes and its check byte.
        private byte[] BuildFrame(CommandByte a_enCommand, int a_intLength, CmdAddress commandAdd)
        {
            m_bytBuffer[0] = RxTx.SOH;
            m_bytBuffer[1] = (byte)commandAdd.Word;
            m_bytBuffer[2] = (byte)(commandAdd.Word >> 8);
            m_bytBuffer[3] = (byte)a_enCommand;
            m_bytSentCommand = (byte)a_enCommand;

            List<byte> lstFrame = new List<byte>(2 * a_intLength + 4);
            lstFrame.Add(RxTx.SOH);
            for (int intLoop = 1; intLoop <= a_intLength; intLoop++)
                AddStuffed(lstFrame, m_bytBuffer[intLoop]);
            AddStuffed(lstFrame, CheckByte(m_bytBuffer, 1, a_intLength));
            lstFrame.Add(RxTx.ETX);
            return lstFrame.ToArray();
        }

        private static void AddStuffed(List<byte> a_lstFrame, byte a_bytValue)
        {
            if (a_bytValue == RxTx.SOH || a_bytValue == RxTx.ETX || a_bytValue == RxTx.DLE)
            {
                a_lstFrame.Add(RxTx.DLE);
                a_lstFrame.Add((byte)(a_bytValue ^ RxTx.DLE_VALUE));
            }
            else
            {
                a_lstFrame.Add(a_bytValue);
            }
        }
    }
}
