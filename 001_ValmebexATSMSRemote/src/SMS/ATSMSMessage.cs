/*
 * Represents one SMS and converts it between three forms: this object's properties, a hex PDU
 * string, and an SMSMessage XML element. ConvertToPDU builds an outgoing PDU, packing the text
 * through ASCII7Bit and Encode7BitData and taking the first-octet and validity fields from Submit.
 * The PDU constructor runs ConvertToMessage, which walks an incoming PDU field by field. It uses
 * Deliver for the first octet and GetMessageTime for the timestamp, and unpacks text through
 * Decode7BitData. Save and Load write and read the same element names, and changes to Note and
 * Status are announced through PropertyChanged.
 */
namespace Valmebex.ATSMS.Remote.SMS
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Xml;
    using System.Text;

    [Serializable]
    public class ATSMSMessage : IPersistXML, INotifyPropertyChanged
    {
        #region 变量声明
        private string m_strMessage = "";
        private string m_strPhoneNumber = "";
        private DateTime m_dtMessage = DateTime.MinValue;
        private string m_ID = "";
        private string m_Note = "";
        private string m_LoggerType = "";
        private bool m_IsBinary;
        private MessageStatus m_Status;
        private int m_Retries;

        /// <summary>
        /// Save formats and Load parses with this pattern under the invariant culture, so changing
        /// it makes files saved earlier fail to load.
        /// </summary>
        public static string DateTimeFormat
        {
            get
            {
                return "MM/dd/yyyy HH:mm:ss";
            }
        }

        public static int MaxRetries
        {
            get
            {
                return 5;
            }
        }

        public int Retries
        {
            get
            {
                return m_Retries;
            }
            set
            {
                m_Retries = value;
            }
        }

        public string Note
        {
            get
            {
                // A note that holds a line break reads as empty, and Save writes it that way; the
                // full text stays only in the field.
                if (this.m_Note.Contains("\n"))
                    return string.Empty;
                return this.m_Note;
            }
            set
            {
                this.m_Note = value;
                this.NotifyPropertyChanged("Note");
            }
        }

        public string LoggerType
        {
            get
            {
                // Follows the same line-break rule as Note, but setting it raises no
                // PropertyChanged.
                if (this.m_LoggerType.Contains("\n"))
                    return string.Empty;
                return this.m_LoggerType;
            }
            set
            {
                this.m_LoggerType = value;
            }
        }

        public bool IsBinary
        {
            get
            {
                return this.m_IsBinary;
            }
            set
            {
                this.m_IsBinary = value;
            }
        }

        public string ID
        {
            get
            {
                return this.m_ID;
            }
            set
            {
                this.m_ID = value;
            }
        }

        public MessageStatus Status
        {
            get
            {
                return this.m_Status;
            }
            set
            {
                // Handlers run inside this try, so an exception from a PropertyChanged subscriber
                // is passed to ServerPortal.Instance.Error instead of reaching the caller, and the
                // new status stays set.
                try
                {
                    // Setting the same status again raises no event.
                    if (this.m_Status != value)
                    {
                        this.m_Status = value;
                        this.NotifyPropertyChanged("Status");
                    }
                }
                catch (Exception ex)
                {
                    ServerPortal.Instance.Error(ServerMessage.SourceType.Remoting, ex);
                }
            }
        }

        public string StatusMessage
        {
            get
            {
                // Error, Read and Unprocessed have no case and show their enum names, while
                // Unknown shows the srSMSMessages text.
                switch (m_Status)
                {
                    case MessageStatus.Delete: return Language.srDelete;
                    case MessageStatus.Processing: return Language.srProcessing;
                    case MessageStatus.Processed: return Language.srProcessed;
                    case MessageStatus.Received: return Language.srReceived;
                    case MessageStatus.Send: return Language.srSend;
                    case MessageStatus.Sending: return Language.srSending;
                    case MessageStatus.Sent: return Language.srSent;
                    case MessageStatus.Failed: return Language.srFail;
                    case MessageStatus.Unknown: return Language.srSMSMessages;
                    default: return m_Status.ToString();
                }
            }
        }

        public string Message
        {
            get
            {
                return this.m_strMessage;
            }
            set
            {
                this.m_strMessage = value;
            }
        }

        public string PhoneNumber
        {
            get
            {
                // The number is stored exactly as given, and only reads add a leading '+'. So an
                // empty number reads as "+", and Save always writes a number that starts with '+'.
                if (!this.m_strPhoneNumber.StartsWith("+"))
                {
                    return string.Format("+{0}", this.m_strPhoneNumber);
                }
                return this.m_strPhoneNumber;
            }
            set
            {
                this.m_strPhoneNumber = value;
            }
        }

        public DateTime DateTime
        {
            get
            {
                return this.m_dtMessage;
            }
            set
            {
                this.m_dtMessage = value;
            }
        }

        [DefaultValue(false)]
        public bool IsUpdatingExisting { get; set; }

        public enum MessageType
        {
            /// <summary>
            ///  未知
            /// </summary>
            Unknown,
            /// <summary>
            /// 发送
            /// </summary>
            Send,
            /// <summary>
            /// 接收
            /// </summary>
            Received,
            /// <summary>
            /// Incoming data SMS as the loggers' queue sees them
            /// </summary>
            SMSMessage
        }

        public enum MessageStatus
        {
            /// <summary>
            /// 未知
            /// </summary>
            Unknown,
            /// <summary>
            /// 等待发送
            /// </summary>
            Send,
            /// <summary>
            /// 正在发送
            /// </summary>
            Sending,
            /// <summary>
            /// 已发送
            /// </summary>
            Sent,
            /// <summary>
            /// 已收到
            /// </summary>
            Received,
            /// <summary>
            /// 正在处理
            /// </summary>
            Processing,
            /// <summary>
            /// 处理完成
            /// </summary>
            Processed,
            /// <summary>
            /// 失败
            /// </summary>
            Error,
            /// <summary>
            /// 发送失败
            /// </summary>
            Failed,
            /// <summary>
            /// 删除
            /// </summary>
            Delete,
            /// <summary>
            /// Processed by the logger that claimed it
            /// </summary>
            Read,
            /// <summary>
            /// Claimed by a logger that could not process it
            /// </summary>
            Unprocessed
        }
        #endregion

        /// <summary>
        /// Every message built through this constructor, including the other public constructors
        /// that chain to it, gets a fresh GUID as its ID.
        /// </summary>
        public ATSMSMessage(string strPhoneNumber, string strMessage, DateTime dtMessage, MessageStatus status)
        {
            this.m_strMessage = strMessage;
            this.m_strPhoneNumber = strPhoneNumber;
            this.m_dtMessage = dtMessage;
            this.m_ID = Guid.NewGuid().ToString();
            this.m_Status = status;
        }

        public ATSMSMessage(string strPhoneNumber, string strMessage, MessageStatus status) : 
            this(strPhoneNumber, strMessage, DateTime.Now, status)
        {
        }

        /// <summary>
        /// Phone number, text, time and IsBinary come from the PDU. A field the parser does not
        /// reach before a failure keeps the value the chained constructor gave it.
        /// </summary>
        public ATSMSMessage(string strPDU, int intLength, MessageStatus status) : 
            this("", "", DateTime.Now, status)
        {
            this.ConvertToMessage(strPDU, intLength);
        }

        /// <summary>
        /// Leaves ID empty and DateTime at MinValue; Load can fill such an object afterwards.
        /// </summary>
        public ATSMSMessage()
        {
        }

        public override string ToString()
        {
            return this.Message;
        }

        public string ConvertToPDU()
        {
            return this.ConvertToPDU(this.m_strPhoneNumber, this.m_strMessage);
        }

        /// <summary>
        /// Builds the hex string in this order: "00" for an empty service-centre address, first
        /// octet, "00" message reference, destination digit count, type of address, digits in
        /// swapped pairs, two zero octets for protocol identifier and 7-bit coding, validity
        /// period, user-data length in codes, and the packed text. With Submit defaults it starts
        /// "001100", and the number "+12345" then adds "05", the type byte and "2143F5". An
        /// unsupported char makes EncodeBytes throw out of this method.
        /// </summary>
        private string ConvertToPDU(string strPhoneNumber, string strMessage)
        {
            TypeOfAddress toa = new TypeOfAddress();
            Submit submit = new Submit();
            string str3 = "00";
            // This runs before GetFirstOctetValue because it sets the validity-period format bits
            // that the first octet carries; 14 days gives "B4".
            string validityPeriod = submit.GetValidityPeriod(14);             
            string str2 = str3 + submit.GetFirstOctetValue() + "00";
            strPhoneNumber = strPhoneNumber.Replace("+", "");
            // The length counts digits, not octets, and is taken before any 'F' pad is added.
            string tPDU = str2 + string.Format("{0:X2}", strPhoneNumber.Length);
            if ((strPhoneNumber.Length % 2) != 0)
            {
                // An odd digit count is padded with 'F' so that the digits fill whole octets.
                strPhoneNumber = strPhoneNumber + "F";
            }
            string tdpu = tPDU + toa.GetValue() + this.SwitchPhoneNumber(strPhoneNumber, true);
            string dcs = "00";
            string str4 = tdpu + dcs;
            string str5 = "00";
            string str6 = str4 + str5 + validityPeriod;
            int dataLength = 0;
            string str7 = this.Encode7BitData(strMessage, out dataLength);
            return ((str6 + string.Format("{0:X2}", dataLength)) + str7);
        }

        /// <summary>
        /// Swaps each pair of characters, so "12345F" becomes "2143F5" and back again. With send
        /// false, every 'F' is removed whenever the result ends in one, which turns "2143F5" into
        /// "12345". An odd-length input loses its last character; ConvertToPDU pads and
        /// ConvertToMessage rounds lengths up before calling.
        /// </summary>
        private string SwitchPhoneNumber(string strPhoneNumber, bool send)
        {
            string str = "";
            for (int i = 0; i < strPhoneNumber.Length; i++)
            {
                if ((i % 2) != 0)
                {
                    str = str + strPhoneNumber[i - 1].ToString();
                }
                else if ((i + 1) < strPhoneNumber.Length)
                {
                    str = str + strPhoneNumber[i + 1].ToString();
                }
                if (!send)
                {
                    if (str.EndsWith("F"))
                    {
                        str = str.Replace("F", "");
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Packs 7-bit codes into octets by moving the low bits of the next code into the free high
        /// bits of the current one; num2 is how many bits are borrowed, from 1 up to 7. For "hi",
        /// 0x68 takes the low bit of 0x69 into bit 7 and becomes E8. Shifting 0x69 right once
        /// leaves 34, so the result is "E834" with a length of 2.
        /// </summary>
        private string Encode7BitData(string strData, out int length)
        {
            length = 0;
            string str2 = "";
            int num = 1;
            int num2 = 1;

            ASCII7Bit bit = new ASCII7Bit();
            byte[] sourceArray = bit.EncodeBytes(strData);
            length = sourceArray.Length;

            for (int i = 0; i < sourceArray.Length; i++)
            {
                if (i < (sourceArray.Length - 1))
                {
                    num = 0;
                    for (int j = 0; j < num2; j++)
                    {
                        num |= 1 << j;
                    }
                    // num is a mask of the low num2 bits; the borrowed bits land just above the
                    // bits the current code still holds.
                    sourceArray[i] = (byte)(sourceArray[i] + (byte)((sourceArray[i + 1] & num) << (8 - num2)));
                    str2 = str2 + string.Format("{0:X2}", sourceArray[i]);
                    sourceArray[i + 1] = (byte)(sourceArray[i + 1] >> num2);
                    num2++;
                    // After seven borrowed bits the next code has been shifted down to zero, so it
                    // is skipped. A new group then starts, and each group turns eight codes into
                    // seven octets.
                    if (num2 > 7)
                    {
                        num2 = 1;
                        i++;
                    }
                }
                else
                {
                    // The last code is written as it stands, already shifted by the bits the
                    // previous octet took.
                    str2 = str2 + string.Format("{0:X2}", sourceArray[i]);
                }
            }
            
            return str2;
        }

        /// <summary>
        /// Reads hex digit pairs into bytes with the high nibble first, so "1A2B" gives 0x1A, 0x2B.
        /// An odd trailing digit is ignored, and an empty string gives an empty array.
        /// </summary>
        public static byte[] PDUStringToArray(string strPDUData)
        {
            int i;
            for (i = 0; (strPDUData.Length > 0)
                && (strPDUData[strPDUData.Length - 1 - i] == '\n'); i++) ;
            byte num = 0x00;
            //bytes completas
            byte[] buff = new byte[strPDUData.Length / 2];
            Array.Clear(buff, 0, buff.Length);
            for (int offsetIn = 0, offsetOut = 0; offsetIn < strPDUData.Length
                && offsetOut < buff.Length; offsetIn++)
            {
                if ((offsetIn % 2) == 1)
                {
                    num |= HexChar(strPDUData[offsetIn]);
                    buff[offsetOut++] = num;
                }
                else
                {
                    num = Convert.ToByte(HexChar(strPDUData[offsetIn]) << 4);
                }
            }
            return buff;
        }

        private static byte HexChar(char ch)
        {
            // Upper-casing lets lowercase hex digits map to the same values as uppercase ones.
            ch = Char.ToUpper(ch);
            if (ch >= '0' && ch <= '9')
                ch -= '\x30';
            else
                ch = Convert.ToChar(ch - 'A' + 10);
            return Convert.ToByte(ch);
        }

        /// <summary>
        /// ConvertToMessage keeps binary user data as hex text in Message, and this turns it back
        /// into bytes; any parse failure returns null.
        /// </summary>
        public byte[] GetBinaryMessage()
        {
            try
            {
                return PDUStringToArray(this.Message);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Reverses Encode7BitData. For each octet it masks the bits that belong to the current
        /// code, shifts them up by num5, and adds the high bits left over from the previous octet.
        /// For "E834", E8 masked with 0x7F gives 0x68. For 34 the mask is 0x3F, and shifting left
        /// once gives 0x68, plus the top bit of E8 gives 0x69. ASCII7Bit then decodes 0x68, 0x69 to
        /// "hi".
        /// </summary>
        public string Decode7BitData(string source, int length)
        {
            string str = "";
            int num = 0x7f;
            int num2 = 7;
            byte num3 = 0;
            byte num4 = 0;
            byte[] rawBytes = this.GetBytes(source, 0x10);
            ASCII7Bit bit = new ASCII7Bit();
            List<byte> result = new List<byte>();
            int num5 = 0;
            for (int i = 0; i < rawBytes.Length; i++)
            {
                num = 0x7f;
                for (int j = num2; j < 7; j++)
                {
                    num = num >> 1;
                }
                num3 = (byte)((((i - 1) >= 0) && (num != 0x7f)) ? ((byte)(rawBytes[i - 1] >> (num2 + 1))) : ((byte)0));
                num4 = (byte)(rawBytes[i] & num);
                num4 = (byte)(num4 << num5);
                num4 = (byte)(num4 + num3);
                str = str + ((char)num4).ToString();
                result.Add(num4);
                // Every seventh octet ends with a whole code in its top seven bits, which is
                // emitted as an extra code, so seven octets give eight codes.
                if (num2 == 1)
                {
                    str = str + ((char)(rawBytes[i] >> 1)).ToString();
                    result.Add((byte)(rawBytes[i] >> 1));
                }
                if (num2 == 1)
                {
                    num2 = 7;
                }
                else
                {
                    num2--;
                }
                if (num5 == 6)
                {
                    num5 = 0;
                    continue;
                }
                num5++;
            }
            return bit.DecodeBytes(result.ToArray());
        }

        private byte[] GetBytes(string source, int fromBase)
        {
            return this.GetBytes(source, 0, source.Length, fromBase);
        }

        /// <summary>
        /// Starting at octet intStart, reads intCount/2 pairs of digits and parses each in the
        /// given base; an odd final character is not read.
        /// </summary>
        private byte[] GetBytes(string source, int intStart, int intCount, int fromBase)
        {
            List<byte> result = new List<byte>();
            for (int i = intStart; i < (intStart + (intCount / 2)); i++)
            {
                result.Add(Convert.ToByte(source.Substring(i * 2, 2), fromBase));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Walks an incoming PDU in this order: service-centre length and type, service-centre
        /// digits, first octet, sender digit count, sender type, sender digits, protocol
        /// identifier, data coding, a seven-octet timestamp, user-data length, and user data. Each
        /// newStartLocation += moves past the field just read, so the reads must stay in this
        /// order. Any exception empties Message and is reported, while fields set before the
        /// failure, such as the phone number, stay set.
        /// </summary>
        private void ConvertToMessage(string strPDU, int intLength)
        {
            try
            {
                strPDU = strPDU.Replace("\n", "");
                strPDU = strPDU.Replace("\r", "");
                int newStartLocation = 0;
                int intLengthSC = Convert.ToInt32(strPDU.Substring(newStartLocation, 2), 16);
                byte endpointType = Convert.ToByte(strPDU.Substring(newStartLocation += 2, 2), 16);
                TypeOfAddress toaSC = new TypeOfAddress(endpointType);
                // The service-centre length counts octets including the type octet, so it is
                // turned into a count of digit characters: 7 gives 12. A length of 0 gives -2, and
                // Substring then throws into the catch.
                intLengthSC = (intLengthSC * 2) - 2;
                if ((intLengthSC % 2) != 0)
                {
                    intLengthSC++;
                }
                string strAddrSC = strPDU.Substring(newStartLocation += 2, intLengthSC);
                strAddrSC = this.SwitchPhoneNumber(strAddrSC, false);
                byte fOctet = Convert.ToByte(strPDU.Substring(newStartLocation += intLengthSC, 2), 16);
                Deliver deliver = new Deliver(fOctet);
                int intPhoneMinLen = Convert.ToInt32(strPDU.Substring(newStartLocation += 2, 2), 16);
                byte SenderInfo1 = Convert.ToByte(strPDU.Substring(newStartLocation += 2, 2), 16);
                TypeOfAddress toaPhone = new TypeOfAddress(endpointType);
                // The sender length counts digits. An odd count is rounded up to include the 'F'
                // pad, which SwitchPhoneNumber then drops.
                if ((intPhoneMinLen % 2) != 0)
                {
                    intPhoneMinLen++;
                }
                string strAddrPhone = strPDU.Substring(newStartLocation += 2, intPhoneMinLen);
                string number = this.SwitchPhoneNumber(strAddrPhone, false);
                this.m_strPhoneNumber = number;
                string SenderInfo2 = strPDU.Substring(newStartLocation += intPhoneMinLen, 2);
                int udlMessage = Convert.ToInt32(strPDU.Substring(newStartLocation += 2, 2), 16);
                // This octet is the data coding scheme, and a value of 4 marks 8-bit data, which
                // is kept as hex text instead of being unpacked.
                this.m_IsBinary = udlMessage == 4;
                this.GetMessageTime(strPDU.Substring(newStartLocation += 2, 14));
                int length = Convert.ToInt32(strPDU.Substring(newStartLocation += 14, 2), 16);
                newStartLocation += 2;
                if (this.m_IsBinary)
                {
                    this.m_strMessage = strPDU.Substring(newStartLocation, strPDU.Length - newStartLocation);
                }
                else
                {
                    this.m_strMessage = this.Decode7BitData(strPDU.Substring(newStartLocation, strPDU.Length - newStartLocation), length);
                    // Cutting to the user-data length drops the zero code that a seven-code
                    // message picks up from its last octet, which would otherwise decode as '@'.
                    // Trailing '\0' characters are then trimmed.
                    int num = Math.Min(this.m_strMessage.Length, length);
                    this.m_strMessage = this.m_strMessage.Substring(0, num).TrimEnd(new char[1]);
                }
            }
            catch (Exception ex)
            {
                this.m_strMessage = "";
                ServerPortal.Instance.Error(ServerMessage.SourceType.Remoting, ex);
            }
        }

        /// <summary>
        /// Reads each two-digit pair with its digits swapped, so "54" becomes 45. The pairs give
        /// the year after 2000, month, day, hour, minute and second; the seventh pair is not used.
        /// A pair that is not a number stays 0, and a zero month or day then makes the DateTime
        /// constructor throw, which ConvertToMessage catches.
        /// </summary>
        private void GetMessageTime(string strTimeStamp)
        {
            int[] numArray = new int[strTimeStamp.Length / 2];
            int index = 0;
            for (int i = 0; i < strTimeStamp.Length; i += 2)
            {
                try
                {
                    numArray[index] = Convert.ToInt32(strTimeStamp[i + 1].ToString() + strTimeStamp[i].ToString());
                }
                catch
                {
                }
                index++;
            }
            this.m_dtMessage = new DateTime(0x7d0 + numArray[0], numArray[1], numArray[2], numArray[3], numArray[4], numArray[5], DateTimeKind.Local);
        }

        /// <summary>
        /// Reads child elements until the closing SMSMessage tag and sets the matching properties
        /// through their setters, so Status and Note raise PropertyChanged. The reader is closed in
        /// every case, so the caller cannot keep using it. A bad date, status name or boolean
        /// returns false. Reaching the end of input without the closing tag returns true. Unknown
        /// elements are read into, not skipped.
        /// </summary>
        public bool Load(XmlReader xmlReader)
        {
            bool fLoadOK = true;
            // ReadElementContentAsString leaves the reader on the node after the element, so the next Read
            // is skipped after a known element, or a following element with no white space between is lost.
            bool fOnNextNode = false;
            try
            {
                while (fOnNextNode || xmlReader.Read())
                {
                    fOnNextNode = false;
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        fOnNextNode = true;
                        switch (xmlReader.Name)
                        {
                            case "PhoneNumber":
                                this.PhoneNumber = xmlReader.ReadElementContentAsString();
                                break;

                            case "DateTime":
                                {
                                    string date = xmlReader.ReadElementContentAsString();
                                    this.DateTime = System.DateTime.ParseExact(date, ATSMSMessage.DateTimeFormat, CultureInfo.InvariantCulture);
                                    break;
                                }

                            case "Message":
                                this.Message = xmlReader.ReadElementContentAsString();
                                break;

                            case "ID":
                                this.ID = xmlReader.ReadElementContentAsString();
                                break;

                            case "IsBinary":
                                this.IsBinary = Convert.ToBoolean(xmlReader.ReadElementContentAsString());
                                break;

                            case "Status":
                                this.Status = (MessageStatus)Enum.Parse(typeof(MessageStatus), xmlReader.ReadElementContentAsString());
                                break;

                            case "Note":
                                this.Note = xmlReader.ReadElementContentAsString();
                                break;

                            case "LoggerType":
                                this.LoggerType = xmlReader.ReadElementContentAsString();
                                break;

                            default:
                                fOnNextNode = false;
                                break;
                        }
                    }
                    // This is checked after the switch as well, because reading a known element
                    // may already have left the reader on this closing tag.
                    if ((xmlReader.NodeType == XmlNodeType.EndElement) && (xmlReader.Name == this.XMLElementTag()))
                    {
                        return fLoadOK;
                    }
                }
            }
            catch (Exception)
            {
                fLoadOK = false;
            }
            finally
            {
                xmlReader.Close();
            }
            return fLoadOK;
        }

        /// <summary>
        /// Appends one SMSMessage element with eight children under the parent, built through the
        /// getters, so the number gains a '+' and a multi-line Note or LoggerType is written empty.
        /// The names and formats must match the case labels and parsing in Load. Any exception, for
        /// example from a parent that has no owner document, returns false with newNode null.
        /// </summary>
        public bool Save(XmlElement xmlParentElement, out XmlNode newNode)
        {
            bool fSaved = true;
            try
            {
                XmlElement root = xmlParentElement.OwnerDocument.CreateElement("SMSMessage");
                XmlElement newElement = xmlParentElement.OwnerDocument.CreateElement("PhoneNumber");
                newElement.InnerText = this.PhoneNumber;
                root.AppendChild(newElement);
                newElement = xmlParentElement.OwnerDocument.CreateElement("DateTime");
                newElement.InnerText = this.DateTime.ToString(ATSMSMessage.DateTimeFormat, CultureInfo.InvariantCulture.DateTimeFormat);
                root.AppendChild(newElement);
                newElement = xmlParentElement.OwnerDocument.CreateElement("Message");
                newElement.InnerText = this.Message;
                root.AppendChild(newElement);
                newElement = xmlParentElement.OwnerDocument.CreateElement("ID");
                newElement.InnerText = this.ID;
                root.AppendChild(newElement);
                newElement = xmlParentElement.OwnerDocument.CreateElement("IsBinary");
                newElement.InnerText = this.IsBinary.ToString();
                root.AppendChild(newElement);
                newElement = xmlParentElement.OwnerDocument.CreateElement("Status");
                newElement.InnerText = this.Status.ToString();
                root.AppendChild(newElement);
                newElement = xmlParentElement.OwnerDocument.CreateElement("Note");
                newElement.InnerText = this.Note;
                root.AppendChild(newElement);
                newElement = xmlParentElement.OwnerDocument.CreateElement("LoggerType");
                newElement.InnerText = this.LoggerType;
                root.AppendChild(newElement);
                newNode = root;
                xmlParentElement.AppendChild(root);
            }
            catch (Exception)
            {
                fSaved = false;
                newNode = null;
            }
            return fSaved;
        }

        /// <summary>
        /// Load stops on a closing tag with this name, and Save writes the same name as a literal,
        /// so both must change together.
        /// </summary>
        public string XMLElementTag()
        {
            return "SMSMessage";
        }

        /// <summary>
        /// Only the Note and Status setters call this.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
