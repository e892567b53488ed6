using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using LibConnectionType;
using LibCtrl;
using LibM5Display;

namespace LibM5
{
    /// <summary>
    /// The converter under test: its RAS link (RasDut), its telnet session over that link (ConnM5), and the
    /// controls of the window that show the link.
    /// </summary>
    public class ClassM5Dut
    {
        public ClassConnRas RasDut;
        public ClassConnM5 ConnM5;
        /// <summary>
        /// Longest wait for the reply to a command.
        /// </summary>
        public int TimeoutRxMs = 5000;

        private ClassLedCircle m_Led;
        private Label m_LblRasStat;
        private ListBox m_ListboxConnRas;
        private Control m_LblErrorRas;
        private TextBox m_TxtLogRas;
        private Label m_LblDeviceIp;
        private Label m_LblNumBytesRx;
        private TextBox m_TxtlinkStat;

        /// <summary>
        /// owner: the object that runs the converter (not needed by the link).
        /// </summary>
        public ClassM5Dut(object owner = null)
        {
        }

        /// <summary>
        /// Builds the RAS link of the phonebook entry and the telnet session over it, and binds the controls that
        /// show them (any may be null). The arguments typed object are controls this window does not have.
        /// </summary>
        public void CreateOjects(string entryName, ClassLedCircle led, Label lblRasStat, object ctrl4, ListBox listboxConnRas, Control txtPhoneBook, Control lblErrorRas, object ctrl8, usrM5Display display, string desc, object ctrl11, TextBox txtLogRas, object ctrl13, Label lblDeviceIp, object ctrl15, Label lblNumBytesRx, TextBox txtlinkStat, ClassConnection conn, Form formMain)
        {
            m_Led = led;
            m_LblRasStat = lblRasStat;
            m_ListboxConnRas = listboxConnRas;
            m_LblErrorRas = lblErrorRas;
            m_TxtLogRas = txtLogRas;
            m_LblDeviceIp = lblDeviceIp;
            m_LblNumBytesRx = lblNumBytesRx;
            m_TxtlinkStat = txtlinkStat;
            if (conn != null)
            {
                Safe.Control.Text(conn.PhoneBookFile, txtPhoneBook);
            }

            ConnM5 = new ClassConnM5();
            RasDut = new ClassConnRas(entryName);
            RasDut.Connected += RasConnected;
            RasDut.Disconnected += RasDisconnected;
            RasDut.CicloCommDisconnected += () => ConnM5.StopTh("ClassConnRas.DisconnectUdpeCicloComm", false);
        }

        private void RasConnected()
        {
            ConnM5.AddrIP = RasDut.IpAddress;
            ShowLink(Color.LimeGreen, "Connected", RasDut.IpAddress);
        }

        private void RasDisconnected()
        {
            ConnM5.CloseSocket();
            ShowLink(Color.Red, "Disconnected", "");
        }

        private void ShowLink(Color color, string stato, string ip)
        {
            Safe.Control.Run(m_Led, () => m_Led.LedColor = color);
            Safe.Control.Text(stato, m_LblRasStat);
            Safe.Control.Text(stato + (ip == "" ? "" : " " + ip), m_TxtlinkStat);
            Safe.Control.Text(ip, m_LblDeviceIp);
            Safe.Control.Run(m_ListboxConnRas, () => m_ListboxConnRas.Items.Add(DateTime.Now.ToString("HH:mm:ss") + " " + stato + " " + RasDut.Note));
        }

        /// <summary>
        /// Sends a command to the converter and waits for its reply (rx) and the round-trip time (dtms); the
        /// exchange is logged, and the reply is shown in txtRx when given.
        /// </summary>
        public bool SendAsyncWait(string cmd, ref string rx, Control txtRx, ref string dtms)
        {
            bool ok = ConnM5.SendWait(cmd, ref rx, ref dtms, TimeoutRxMs);
            Safe.Textbox.AppendText("> " + cmd + "\r\n" + (ok ? rx + "\r\n" : ""), m_TxtLogRas);
            Safe.Control.Text(ok ? "" : "No reply to " + cmd, m_LblErrorRas);
            Safe.Control.Text(ConnM5.NumBytesRx.ToString(), m_LblNumBytesRx);
            if (ok)
            {
                Safe.Control.Text(rx, txtRx);
            }
            return ok;
        }

        /// <summary>
        /// Closes the telnet session and hangs the link up, waiting up to ms; caller is the note of the request.
        /// </summary>
        public void StartDisconnectRas(int ms, string caller)
        {
            ConnM5.CloseSocket();
            RasDut[caller] = false;
            RasDut._waitDisconnectFunc(ms, false);
        }

        /// <summary>
        /// After ms, closes the telnet session, hangs the link up and dials it again.
        /// </summary>
        public void StartWaitRestartRas(int ms = 0)
        {
            Thread.Sleep(ms);
            ConnM5.CloseSocket();
            RasDut["ClassM5Dut.StartWaitRestartRas"] = true;
            RasDut._waitDisconnectFunc(6000, true);
        }
    }
}
