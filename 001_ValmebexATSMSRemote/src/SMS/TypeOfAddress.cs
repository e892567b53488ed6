namespace Valmebex.ATSMS.Remote.SMS
{
    using System;

    /// <summary>
    /// The GSM type-of-address octet of a phone number: bit 7 always set, bits 4-6 the type of number, bits 0-3
    /// the numbering plan.
    /// </summary>
    [Serializable]
    public class TypeOfAddress
    {
        private byte m_bytTypeOfNumber;
        private byte m_bytNumberingPlan;

        /// <summary>
        /// An international number of the ISDN/telephone plan (0x91), the form of SUBMIT destinations.
        /// </summary>
        public TypeOfAddress() : this(0x91)
        {
        }

        /// <summary>
        /// Splits a received octet into its type of number and numbering plan.
        /// </summary>
        public TypeOfAddress(byte octet)
        {
            m_bytTypeOfNumber = (byte)((octet >> 4) & 0x07);
            m_bytNumberingPlan = (byte)(octet & 0x0F);
        }

        /// <summary>
        /// The octet as two hex characters.
        /// </summary>
        public string GetValue()
        {
            return string.Format("{0:X2}", 0x80 | (m_bytTypeOfNumber << 4) | m_bytNumberingPlan);
        }
    }
}
