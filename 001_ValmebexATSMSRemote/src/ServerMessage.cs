/*
 * Carries one log or status entry: text, kind, source, logger type, extra info, and a timestamp
 * taken when the object is created. Pack writes fields as tab-separated text. Unpack reads
 * tab-separated text in a short or a long layout and otherwise stores the whole string as the
 * message. Copy and Unpack build instances through the private constructor.
 */
namespace Valmebex.ATSMS.Remote
{
    using System;

    [Serializable]
    public class ServerMessage
    {
        /// <summary>
        /// Set when the object is created; Copy and Unpack overwrite it.
        /// </summary>
        private DateTime m_DateTime = DateTime.Now;
        private string m_Msg = "";
        private string m_LoggerType = "";
        private MessageType m_Type;
        private SourceType m_Source;
        private string m_AdditionalInfo = "";
        private bool m_JustLogIt;

        private ServerMessage()
        {
        }

        public ServerMessage(SourceType type, Exception ex) : this(type, "", MessageType.Exception)
        {
            // The text is the exception message, a space, and the stack trace.
            this.m_Msg = ex.Message + " " + ex.StackTrace;
        }

        public ServerMessage(SourceType source, string msg) : this(source, msg, MessageType.Message)
        {
        }

        public ServerMessage(SourceType source, string msg, MessageType type)
        {
            this.m_Source = source;
            this.m_Msg = msg;
            this.m_Type = type;
        }

        /// <summary>
        /// Copies every field except m_JustLogIt, which stays false in the copy.
        /// </summary>
        public static ServerMessage Copy(ServerMessage src)
        {
            return new ServerMessage { m_DateTime = src.m_DateTime, m_Msg = src.m_Msg, m_LoggerType = src.m_LoggerType, 
                m_Type = src.m_Type, m_Source = src.m_Source, m_AdditionalInfo = src.m_AdditionalInfo };
        }

        /// <summary>
        /// Expects "day/month/year hour:minute:second" with one space between date and time. Any
        /// parse failure is passed to ServerPortal.Instance.Error and yields the current time
        /// instead of throwing.
        /// </summary>
        private static DateTime GetDate(string strDate)
        {
            try
            {
                string[] strSplittedTimeStamp = strDate.Split(new char[] { ' ' });
                string[] strSplittedDate = strSplittedTimeStamp[0].Split(new char[] { '/' });
                string[] strSplittedTime = strSplittedTimeStamp[1].Split(new char[] { ':' });
                return new DateTime(Int32.Parse(strSplittedDate[2]), Int32.Parse(strSplittedDate[1]), Int32.Parse(strSplittedDate[0]),
                        Int32.Parse(strSplittedTime[0]), Int32.Parse(strSplittedTime[1]), Int32.Parse(strSplittedTime[2]), 0);
            }
            catch (Exception ex)
            {
                ServerPortal.Instance.Error(ServerMessage.SourceType.Remoting, ex);
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Writes six tab-separated fields: type name, an empty field, source name, logger type,
        /// message and additional info. The time and JustLogIt are not written, and a tab inside
        /// any field adds a part when the text is split.
        /// </summary>
        public static string Pack(ServerMessage msg)
        {
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", new object[] { msg.m_Type.ToString(), "", msg.m_Source.ToString(), 
                msg.m_LoggerType, msg.m_Msg, msg.m_AdditionalInfo });
        }

        /// <summary>
        /// Three parts are read as date, type and message. Seven or more are read as date, type, an
        /// ignored field, source, logger type, message and additional info. Any other count stores
        /// the whole input as the message.
        /// </summary>
        public static ServerMessage Unpack(string src)
        {
            ServerMessage pm = new ServerMessage();
            try
            {
                string[] parts = src.Split('\t');
                if ((parts.Length < 4) && (parts.Length > 1))
                {
                    // With only two parts, reading parts[2] throws, so the catch stores the whole
                    // input as the message while the date and type set here remain.
                    pm.m_DateTime = GetDate(parts[0]);
                    pm.m_Type = (MessageType)Enum.Parse(typeof(MessageType), parts[1]);
                    pm.m_Msg = parts[2];
                }
                else if (parts.Length >= 7)
                {
                    pm.m_DateTime = GetDate(parts[0]);
                    pm.m_Type = (MessageType)Enum.Parse(typeof(MessageType), parts[1]);
                    pm.m_Source = (SourceType)Enum.Parse(typeof(SourceType), parts[3]);
                    pm.m_LoggerType = parts[4];
                    pm.m_Msg = parts[5];
                    pm.m_AdditionalInfo = parts[6];
                }
                else
                {
                    pm.m_Msg = src;
                }
            }
            catch (Exception ex)
            {
                // A failed enum parse also lands here; fields set before it keep their values, and
                // the error goes only to the console.
                Console.WriteLine(ex.Message);
                pm.m_Msg = src;
            }
            return pm;
        }

        public override string ToString()
        {
            return this.m_Msg;
        }

        public string AdditionalInfo
        {
            get
            {
                return this.m_AdditionalInfo;
            }
            set
            {
                this.m_AdditionalInfo = value;
            }
        }

        public bool JustLogIt
        {
            get
            {
                return this.m_JustLogIt;
            }
            set
            {
                this.m_JustLogIt = value;
            }
        }

        public string LoggerType
        {
            get
            {
                return this.m_LoggerType;
            }
            set
            {
                this.m_LoggerType = value;
            }
        }

        public string Message
        {
            get
            {
                return this.m_Msg;
            }
            set
            {
                this.m_Msg = value;
            }
        }

        public MessageType MsgType
        {
            get
            {
                return this.m_Type;
            }
            set
            {
                this.m_Type = value;
            }
        }

        /// <summary>
        /// Read-only, so only the constructors and Unpack can set it.
        /// </summary>
        public SourceType Source
        {
            get
            {
                return this.m_Source;
            }
        }

        public DateTime Time
        {
            get
            {
                return this.m_DateTime;
            }
            set
            {
                this.m_DateTime = value;
            }
        }

        public enum MessageType
        {
            Message,
            Error,
            Warning,
            Exception,
            Information,
            Debug
        }

        public enum SourceType
        {
            Service,
            Remoting,
            SMSMessage,
            Modem,
            Internet,
            Listener,
            Client
        }
    }
}
