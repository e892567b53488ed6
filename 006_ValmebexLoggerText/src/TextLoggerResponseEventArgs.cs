using System;
using System.Collections.Generic;
using System.Text;
using DalleRex.CommonLib;

namespace Valmebex.Logger.Text
{
    /// <summary>
    /// A text logger reply: "!KEYWORD[board][=p1,p2,...]". Parameters are the fields after the first '=', split
    /// on the commas outside double quotes, with the quotes taken off.
    /// </summary>
    public class TextLoggerResponseEventArgs : LoggerResponseEventArgs
    {
        private string m_strTextResponse = "";
        private string m_strResponsePrefix = "";
        private string[] m_arParameters = new string[0];

        /// <summary>A copy of the reply of another arguments object; with null, an empty reply.</summary>
        public TextLoggerResponseEventArgs(TextLoggerResponseEventArgs obj)
            : base(obj)
        {
            if (obj != null)
            {
                m_strTextResponse = obj.m_strTextResponse;
                m_strResponsePrefix = obj.m_strResponsePrefix;
                m_arParameters = obj.m_arParameters;
            }
        }

        public TextLoggerResponseEventArgs(string strSiteName, PhoneNumber objPhoneNumber, string strTextResponse, string strResponsePrefix, DateTime dtReceived)
            : base(strSiteName, objPhoneNumber, Logger.StringToArray(strTextResponse), dtReceived)
        {
            m_strTextResponse = strTextResponse ?? "";
            m_strResponsePrefix = strResponsePrefix ?? "";
            m_arParameters = SplitParameters(m_strTextResponse);
        }

        /// <summary>The whole reply line.</summary>
        public string TextResponse
        {
            get { return m_strTextResponse; }
        }

        public string ResponsePrefix
        {
            get { return m_strResponsePrefix; }
        }

        /// <summary>The fields after the first '='; none when the reply has no '='.</summary>
        public string[] Parameters
        {
            get { return m_arParameters; }
        }

        /// <summary>"!CCA1="Inlet, north",1,3" gives "Inlet, north", "1", "3".</summary>
        public static string[] SplitParameters(string strTextResponse)
        {
            int iEquals = strTextResponse.IndexOf('=');
            if (iEquals < 0)
            {
                return new string[0];
            }
            List<string> objFields = new List<string>();
            StringBuilder objField = new StringBuilder();
            bool bQuoted = false;
            for (int i = iEquals + 1; i < strTextResponse.Length; i++)
            {
                char c = strTextResponse[i];
                if (c == '"')
                {
                    bQuoted = !bQuoted;
                }
                else if (c == ',' && !bQuoted)
                {
                    objFields.Add(objField.ToString());
                    objField.Length = 0;
                }
                else
                {
                    objField.Append(c);
                }
            }
            objFields.Add(objField.ToString());
            return objFields.ToArray();
        }
    }
}
