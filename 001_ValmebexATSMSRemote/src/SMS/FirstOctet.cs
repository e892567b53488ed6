/*
 * Holds the four first-octet flags shared by Submit and Deliver. It saves and restores them as
 * comma-separated text in the order reply path, user data header, status report, message type.
 */
namespace Valmebex.ATSMS.Remote.SMS
{
    using System;

    [Serializable]
    public class FirstOctet
    {
        protected byte m_bytReplyPath;
        protected byte m_bytStatusReport;
        protected byte m_bytUserDataHeader;
        protected byte m_byteMessageType;

        public FirstOctet()
        {
        }

        /// <summary>
        /// Copies all four fields from rhs, so the new object starts with the same flags.
        /// </summary>
        public FirstOctet(FirstOctet rhs)
        {
            this.m_bytReplyPath = rhs.m_bytReplyPath;
            this.m_bytUserDataHeader = rhs.m_bytUserDataHeader;
            this.m_bytStatusReport = rhs.m_bytStatusReport;
            this.m_byteMessageType = rhs.m_byteMessageType;
        }

        public string Pack()
        {
            return string.Format("{0},{1},{2},{3}", new object[] { this.m_bytReplyPath.ToString(), this.m_bytUserDataHeader.ToString(), this.m_bytStatusReport.ToString(), this.m_byteMessageType.ToString() });
        }

        /// <summary>
        /// Four parts fill all four fields. Fewer parts throw on the missing index after the
        /// earlier fields are set, and that exception is reported instead of thrown. More than four
        /// parts change nothing, as does a value that is not a byte.
        /// </summary>
        public void Unpack(string s)
        {
            try
            {
                string[] bytes = s.Split(new char[] { ',' });
                if (bytes.Length <= 4)
                {
                    this.m_bytReplyPath = byte.Parse(bytes[0]);
                    this.m_bytUserDataHeader = byte.Parse(bytes[1]);
                    this.m_bytStatusReport = byte.Parse(bytes[2]);
                    this.m_byteMessageType = byte.Parse(bytes[3]);
                }
            }
            catch (Exception ex)
            {
                ServerPortal.Instance.Error(ServerMessage.SourceType.Remoting, ex);
            }
        }
    }
}
