using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.VisualBasic;

namespace LibM5
{
    /// <summary>
    /// Telnet session with the converter's console over the RAS link. Commands are written at once (SendAsync);
    /// a reader thread collects what the converter sends and hands over each reply ended by the prompt "MCPI&gt;".
    /// The socket opens on the first command, after the banner up to the first prompt.
    /// </summary>
    public class ClassConnM5
    {
        public const string Prompt = "MCPI>";

        public string AddrIP = "";
        public int Port = 23;
        public int TimeoutConnectMs = 5000;

        private readonly object m_LockSocket = new object();
        private readonly object m_LockSend = new object();
        private readonly StringBuilder m_Rx = new StringBuilder();
        private readonly Queue<string> m_Replies = new Queue<string>();
        private readonly AutoResetEvent m_ReplyEvent = new AutoResetEvent(false);
        private Socket m_Socket;
        private Thread m_Th;
        private volatile bool m_StopTh;
        private long m_NumBytesRx;

        /// <summary>
        /// Bytes received since the socket opened.
        /// </summary>
        public long NumBytesRx
        {
            get { return Interlocked.Read(ref m_NumBytesRx); }
        }

        /// <summary>
        /// Opens the socket (time-out TimeoutConnectMs), starts the reader and drops the banner.
        /// </summary>
        private bool Open()
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                new TimeOutSocket().SocketConnect(ref s, new IPEndPoint(IPAddress.Parse(AddrIP), Port), TimeoutConnectMs);
            }
            catch (Exception)
            {
                s.Close();
                return false;
            }
            lock (m_LockSocket)
            {
                m_Socket = s;
                m_Rx.Length = 0;
                m_Replies.Clear();
                Interlocked.Exchange(ref m_NumBytesRx, 0);
            }
            StartTh();
            string banner;
            return WaitReply(TimeoutConnectMs, out banner);
        }

        private void StartTh()
        {
            if (m_Th != null && m_Th.IsAlive)
            {
                if (!m_StopTh)
                {
                    return;
                }
                m_Th.Join(1000);
            }
            m_StopTh = false;
            m_Th = new Thread(ThRead);
            m_Th.IsBackground = true;
            m_Th.Name = "ClassConnM5.ThRead";
            m_Th.Start();
        }

        private void ThRead()
        {
            byte[] buf = new byte[1024];
            while (!m_StopTh)
            {
                Socket s = m_Socket;
                if (s == null)
                {
                    break;
                }
                try
                {
                    if (!s.Poll(50000, SelectMode.SelectRead))
                    {
                        continue;
                    }
                    int n = s.Receive(buf);
                    if (n == 0)
                    {
                        // the converter closed the link (after LTERM)
                        CloseSocket(s);
                        break;
                    }
                    Interlocked.Add(ref m_NumBytesRx, n);
                    lock (m_LockSocket)
                    {
                        m_Rx.Append(Encoding.ASCII.GetString(buf, 0, n));
                        string rx = m_Rx.ToString();
                        int p;
                        while ((p = rx.IndexOf(Prompt, StringComparison.Ordinal)) >= 0)
                        {
                            m_Replies.Enqueue(rx.Substring(0, p));
                            rx = rx.Substring(p + Prompt.Length);
                            m_ReplyEvent.Set();
                        }
                        m_Rx.Length = 0;
                        m_Rx.Append(rx);
                    }
                }
                catch (Exception)
                {
                    CloseSocket(s);
                    break;
                }
            }
        }

        private bool WaitReply(int timeoutMs, out string reply)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (true)
            {
                lock (m_LockSocket)
                {
                    if (m_Replies.Count > 0)
                    {
                        reply = m_Replies.Dequeue();
                        return true;
                    }
                }
                int left = timeoutMs - (int)sw.ElapsedMilliseconds;
                if (left <= 0 || m_Socket == null)
                {
                    reply = "";
                    return false;
                }
                m_ReplyEvent.WaitOne(Math.Min(left, 100));
            }
        }

        /// <summary>
        /// Writes the command (with CRLF) without waiting for the reply; opens the socket first when needed.
        /// False when the link cannot be opened or written.
        /// </summary>
        public bool SendAsync(string cmd)
        {
            try
            {
                if (m_Socket == null && !Open())
                {
                    return false;
                }
                byte[] data = Encoding.ASCII.GetBytes(cmd + "\r\n");
                return m_Socket.Send(data) == data.Length;
            }
            catch (Exception)
            {
                CloseSocket();
                return false;
            }
        }

        /// <summary>
        /// Sends the command and waits up to timeoutMs for its reply (the text before the next prompt); dtms is
        /// the round-trip time. Replies left over from earlier commands are dropped first.
        /// </summary>
        public bool SendWait(string cmd, ref string rx, ref string dtms, int timeoutMs)
        {
            lock (m_LockSend)
            {
                Stopwatch sw = Stopwatch.StartNew();
                lock (m_LockSocket)
                {
                    m_Replies.Clear();
                }
                if (!SendAsync(cmd))
                {
                    return false;
                }
                StartTh();
                string reply;
                bool ok = WaitReply(timeoutMs, out reply);
                rx = reply;
                dtms = Strings.Format(sw.Elapsed.TotalMilliseconds, "0") + " ms";
                return ok;
            }
        }

        /// <summary>
        /// Stops the reader thread (the socket stays open); with wait, returns when it has ended.
        /// </summary>
        public void StopTh(string caller, bool wait)
        {
            m_StopTh = true;
            Thread th = m_Th;
            if (wait && th != null && th != Thread.CurrentThread)
            {
                th.Join(2000);
            }
        }

        /// <summary>
        /// Closes the socket; the next command opens a new one.
        /// </summary>
        public void CloseSocket()
        {
            CloseSocket(m_Socket);
        }

        private void CloseSocket(Socket s)
        {
            if (s == null)
            {
                return;
            }
            lock (m_LockSocket)
            {
                if (m_Socket == s)
                {
                    m_Socket = null;
                }
            }
            try
            {
                s.Close();
            }
            catch (Exception)
            {
            }
            m_ReplyEvent.Set();
        }
    }
}
