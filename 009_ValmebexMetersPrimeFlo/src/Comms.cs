/*
 * Drives one serial port for a meter and matches its replies. The constructor fixes the line
 * settings (9600 baud, 8 data bits, even parity, two stop bits, RTS handshaking, CR LF line ends)
 * and wires up the port events. Connect must open the port before anything is sent. Incoming data
 * is read line by line on the port's event thread, reported as traffic and raised through
 * DataReceived, whose internal subscriber sets a flag when a line matches the reply a sender is
 * waiting for. Send and the two-argument SendByte write, then poll that shared flag for up to
 * three attempts, while the one-argument SendByte writes without waiting.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;

using DalleRex.CommonLib;

namespace Valmebex.Meters.PrimeFlo
{
    public class Comms
    {
        #region Members

        private SerialPort port = new SerialPort();
        /// <summary>
        /// Set by Send and the two-argument SendByte; Comms_DataReceived only matches lines while
        /// this is true.
        /// </summary>
        private bool m_blnWaitForResponse = false;
        /// <summary>
        /// Written on the port's event thread and polled by the sending thread; cleared at the
        /// start of each waiting send.
        /// </summary>
        private bool m_blnFoundRespone = false;
        /// <summary>
        /// Substring that a received line must contain to count as the awaited reply.
        /// </summary>
        private string m_strwaitResponse = "";
        private List<string> strings = new List<string>();

        #endregion

        #region Enums

        /// <summary>
        /// Direction tags for traffic messages: sent commands and connection status go out as IN,
        /// received lines as OUT, and port, read and write-timeout errors as ERROR.
        /// </summary>
        public enum Traffic
        {
            IN,
            OUT,
            ERROR
        }

        #endregion

        #region Events

        public event commstraffic CommsTrafficReceived;
        public event newdatareceived DataReceived;
        public event failedread FailedRead;

        #endregion

        #region Delegates

        public delegate void commstraffic(string strMessage, Traffic traffic);
        public delegate void newdatareceived(string newline);
        public delegate void failedread(Exception ex);

        #endregion

        public Comms(int portnum)
        {
            // A portnum of 3 gives the port name COM3.
            port.PortName = string.Format("COM{0}", portnum);
            port.BaudRate = 9600;
            port.DataBits = 8;
            port.Parity = Parity.Even;
            port.StopBits = StopBits.Two;
            port.Handshake = Handshake.RequestToSend;
            port.DataReceived += new SerialDataReceivedEventHandler(port_DataReceived);
            // The class subscribes to its own DataReceived event, ahead of any outside subscriber,
            // so every non-empty line is checked against the awaited reply.
            DataReceived += new newdatareceived(Comms_DataReceived);
            port.ErrorReceived += new SerialErrorReceivedEventHandler(port_ErrorReceived);
            port.PinChanged += new SerialPinChangedEventHandler(port_PinChanged);
            // ReadLine in port_DataReceived splits incoming text on this CR LF pair.
            port.NewLine = "\r\n";

            port.WriteTimeout = 2000;
            // ReadLine throws TimeoutException if a full line doesn't arrive within 3 s, which
            // port_DataReceived reports through FailedRead; Write throws after 2 s.
            port.ReadTimeout = 3000;
        }

        #region Traffic

        private void SendTraffic(string strMessage, Traffic traffic)
        {
            // Traffic is only reported when someone has subscribed; raising a null event would
            // throw.
            if (CommsTrafficReceived != null)
            {
                CommsTrafficReceived(strMessage, traffic);
            }
        }

        #endregion

        #region Port Event Handlers

        void port_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
        }

        /// <summary>
        /// Port-level errors are only reported as ERROR traffic; nothing else reacts to them.
        /// </summary>
        void port_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            SendTraffic(e.ToString() + " " + e.EventType.ToString(), Traffic.ERROR);
        }

        private void Comms_DataReceived(string newline)
        {
            // An empty awaited response matches any line, because Contains with an empty string is
            // true.
            if (m_blnWaitForResponse && newline.Contains(m_strwaitResponse))
            {
                m_blnFoundRespone = true;
            }
        }

        private void port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Only character data is read; end-of-file notifications are ignored.
            if (e.EventType == SerialData.Chars)
            {
                try
                {
                    // IsOpen is checked again on each pass, so a Disconnect during reading ends
                    // the loop.
                    while (port.IsOpen && port.BytesToRead > 0)
                    {
                        // Reads one whole line per pass, repeating while more data is buffered.
                        string newline = port.ReadLine();
                        SendTraffic(newline, Traffic.OUT);
                        // Caps the list at 100 entries: when it already holds 100, the last entry
                        // is removed before the new line is added.
                        if (strings.Count > 99)
                        {
                            strings.RemoveAt(strings.Count - 1);
                        }

                        strings.Add(newline);

                        // Empty lines, such as a bare CR LF, are stored and reported as traffic
                        // but not raised.
                        if (DataReceived != null && newline.Length > 0)
                        {
                            lock (newline)
                            {
                                DataReceived(newline);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the loop, including a ReadLine timeout on a partial line,
                    // ends reading for this event.
                    if (FailedRead != null)
                    {
                        FailedRead(ex);
                    }

                    SendTraffic("Error on data received : " + ex.ToString(), Traffic.ERROR);
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns whether the port is open afterwards. An Open failure is logged and reported as
        /// traffic rather than thrown, and calling this while already open reports Connected again.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (!port.IsOpen)
                {
                    port.Open();
                }

                if (port.IsOpen)
                {
                    SendTraffic("-- Connected --", Traffic.IN);
                }
            }
            catch (Exception ex)
            {
                SendTraffic("-- Connection Failed --", Traffic.IN);
                ApplicationLog.Instance.Error(ex.Message);
            }

            return port.IsOpen;
        }

        /// <summary>
        /// Returns true when the port ends up closed.
        /// </summary>
        public bool Disconnect()
        {
            port.Close();

            if (!port.IsOpen)
            {
                SendTraffic("-- Disconnected --", Traffic.IN);
            }

            return !port.IsOpen;
        }

        /// <summary>
        /// Each attempt rewrites the whole command and waits up to 5 s, so a command that never
        /// gets a reply returns false after about 3 × (5 s + 10 ms per character). A
        /// TimeoutException from Write is logged and returns false at once, with no further
        /// attempts.
        /// </summary>
        public bool Send(string command, string response)
        {
            int intNumberOfRetries = 3;
            int intCount = 0;

            m_blnFoundRespone = false;
            m_strwaitResponse = response;

            SendTraffic(command, Traffic.IN);

            while (intCount < intNumberOfRetries && m_blnFoundRespone == false)
            {
                intCount++;

                DateTime maxWaitTime = DateTime.Now.AddSeconds(5);

                m_blnWaitForResponse = true;
                try
                {
                    // Characters go out one at a time with a 10 ms gap, so a 4-character command
                    // takes at least 40 ms to write.
                    foreach (char c in command.ToCharArray())
                    {
                        port.Write(c.ToString());
                        System.Threading.Thread.Sleep(10);
                    }

                    // Polls every 200 ms, so a matching line can be noticed up to 200 ms late, and
                    // the last wait can run past the 5 s deadline by one sleep.
                    do
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                    while (!m_blnFoundRespone && DateTime.Now <= maxWaitTime);
                }
                catch (TimeoutException timeoutex)
                {
                    ApplicationLog.Instance.Error(timeoutex);
                    return false;
                }
            }

            return m_blnFoundRespone;
        }

        /// <summary>
        /// Writes one byte without waiting for a reply; true means the write returned. Only
        /// TimeoutException is caught, so other exceptions from Write reach the caller.
        /// </summary>
        public bool SendByte(byte command)
        {
            bool blnResult = false;

            // The byte is reported as its decimal value, e.g. 141 shows as "141".
            SendTraffic(command.ToString(), Traffic.IN);

            try
            {
                port.Write(new byte[1] { command }, 0, 1);
                blnResult = true;
            }
            catch (TimeoutException timeoutex)
            {
                blnResult = false;
                SendTraffic("SendByte TimeOut Error : " + timeoutex.ToString(), Traffic.ERROR);
            }

            return blnResult;
        }

        /// <summary>
        /// Uses the same retry scheme as Send, but a write timeout is reported as ERROR traffic and
        /// the next attempt still runs, so all three attempts can be used.
        /// </summary>
        public bool SendByte(byte command, string response)
        {
            int intNumberOfRetries = 3;
            int intCount = 0;

            m_blnFoundRespone = false;
            m_strwaitResponse = response;

            SendTraffic(command.ToString(), Traffic.IN);

            while (intCount < intNumberOfRetries && m_blnFoundRespone == false)
            {
                intCount++;

                DateTime maxWaitTime = DateTime.Now.AddSeconds(5);

                m_blnWaitForResponse = true;
                try
                {
                    port.Write(new byte[1] { command }, 0, 1);

                    do
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                    while (!m_blnFoundRespone && DateTime.Now <= maxWaitTime);
                }
                catch (TimeoutException timeoutex)
                {
                    SendTraffic("SendByte TimeOut Error : " + timeoutex.ToString(), Traffic.ERROR);
                }
            }

            return m_blnFoundRespone;
        }
    }
}
