/*
 * Splits the first octet of an incoming PDU into the FirstOctet fields, peeling bits from the top
 * down.
 */
namespace Valmebex.ATSMS.Remote.SMS
{
    using System;

    [Serializable]
    internal class Deliver : FirstOctet
    {
        private byte m_bytNoMoreMsgsToSend = 1;

        /// <summary>
        /// Each field keeps its bits in place instead of being shifted to bit 0. For 0xC4 the reply
        /// path is 0x80 and the header is 0x40, the status report is 0, bits 2–4 give 4, and the
        /// message type is 0.
        /// </summary>
        public Deliver(byte a_byte)
        {
            byte num;
            num = (byte)(a_byte >> 7);
            num = (byte)(num << 7);
            this.m_bytReplyPath = num;
            num = (byte)(a_byte - this.m_bytReplyPath);
            num = (byte)(num >> 6);
            num = (byte)(num << 6);
            this.m_bytUserDataHeader = num;
            num = (byte)(((a_byte - this.m_bytReplyPath) - this.m_bytUserDataHeader));
            num = (byte)(num >> 5);
            num = (byte)(num << 5);
            this.m_bytStatusReport = num;
            num = (byte)((((a_byte - this.m_bytReplyPath) - this.m_bytUserDataHeader) - this.m_bytStatusReport));
            num = (byte)(num >> 2);
            num = (byte)(num << 2);
            this.m_bytNoMoreMsgsToSend = num;
            this.m_byteMessageType = (byte)((((a_byte - this.m_bytReplyPath) - this.m_bytUserDataHeader) - this.m_bytStatusReport) - this.m_bytNoMoreMsgsToSend);
        }
    }
}
