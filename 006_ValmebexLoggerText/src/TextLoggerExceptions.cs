using System;

namespace Valmebex.Logger.Text
{
    /// <summary>
    /// The logger answered with an error reply ("ERR:n"), or a command could not be sent.
    /// </summary>
    public class TextLoggerResponseException : LoggerException
    {
        private LoggerResponseError m_eLoggerError = LoggerResponseError.OK;

        public TextLoggerResponseException(string strMessage)
            : base(strMessage)
        {
        }

        public TextLoggerResponseException(string strSiteDesc, LoggerResponseError eLoggerError)
            : base(strSiteDesc, string.Format("The logger reported error {0} ({1})", (int)eLoggerError, eLoggerError), null)
        {
            m_eLoggerError = eLoggerError;
        }

        /// <summary>The error code of the reply; OK when the exception is not about an error reply.</summary>
        public LoggerResponseError LoggerError
        {
            get { return m_eLoggerError; }
        }
    }

    /// <summary>
    /// A text logger reply does not have the form its command gives.
    /// </summary>
    public class TextLoggerException : LoggerException
    {
        private string m_strTextResponse;

        public TextLoggerException(string strSiteDesc, string strMessage, string strTextResponse)
            : this(strSiteDesc, strMessage, strTextResponse, null)
        {
        }

        public TextLoggerException(string strSiteDesc, string strMessage, string strTextResponse, Exception objInner)
            : base(strSiteDesc, strMessage + " (" + strTextResponse + ")" + (objInner != null ? ": " + objInner.Message : ""), Logger.StringToArray(strTextResponse))
        {
            m_strTextResponse = strTextResponse;
        }

        public string TextResponse
        {
            get { return m_strTextResponse; }
        }
    }

    /// <summary>
    /// The EE memory read back after a write differs from what was written.
    /// </summary>
    public class LoggerEEReadWriteMismatchException : LoggerException
    {
        public LoggerEEReadWriteMismatchException(string strSiteDesc)
            : base(strSiteDesc, "The EE memory read back differs from the data written", null)
        {
        }
    }

    /// <summary>
    /// The RAM read back after a write differs from what was written.
    /// </summary>
    public class LoggerRAMReadWriteMismatchException : LoggerException
    {
        public LoggerRAMReadWriteMismatchException(string strSiteDesc)
            : base(strSiteDesc, "The RAM read back differs from the data written", null)
        {
        }
    }

    /// <summary>
    /// The logger did not answer a command within the time allowed.
    /// </summary>
    public class LoggerNotRespondingException : LoggerException
    {
        public LoggerNotRespondingException(string strSiteDesc)
            : base(strSiteDesc, "The logger is not responding", null)
        {
        }
    }
}
