/*
 * Produces the first octet and the validity-period octet of an outgoing PDU as two-digit hex text.
 */
namespace Valmebex.ATSMS.Remote.SMS
{
    using System;

    [Serializable]
    public class Submit : FirstOctet
    {
        private byte m_bytRejectDuplicates;
        private VPF m_bytValidityPeriod = VPF.Releative;

        public Submit()
        {
            this.m_byteMessageType = 1;
        }

        /// <summary>
        /// 14 days gives 180, written as "B4"; the 166 + days form matches the relative format's
        /// day steps for 1 to 30 days. Zero or fewer days sets the format to not present and
        /// returns "00".
        /// </summary>
        public string GetValidityPeriod(int intDays)
        {
            if (intDays > 0)
            {
                this.m_bytValidityPeriod = VPF.Releative;
                int number = 166 + intDays;
                return string.Format("{0:X2}", number);
            }
            this.m_bytValidityPeriod = VPF.NotPresent;
            return "00";
        }

        public string GetFirstOctetValue()
        {
            // Here the fields are shifted as 0/1 flags, so the defaults give 0x01 | 0x02 << 3,
            // written as "11".
            int num = ((((this.m_bytReplyPath << 7) | (this.m_bytUserDataHeader << 6)) | (this.m_bytStatusReport << 5)) | (((byte)this.m_bytValidityPeriod) << 3)) | (this.m_bytRejectDuplicates << 2) | this.m_byteMessageType;
            return string.Format("{0:X2}", num);
        }

        private enum VPF : byte
        {
            NotPresent = 0x00,
            Releative = 0x02,
            Enhanced = 0x01,
            Absolute = 0x03
        }
    }
}
