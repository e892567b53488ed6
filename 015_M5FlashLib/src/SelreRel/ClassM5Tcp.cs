/*
 * Talks to a device over a TCP text console that ends every reply with the prompt MCPI>. Send
 * opens the connection on first use, reads and discards everything up to the first prompt, then
 * hands each command to ClientCmd1. ClientCmd1 writes the command with CRLF and collects bytes
 * until the next prompt. The shared client field is the connection state: null means not
 * connected, and Close or a timeout resets it to null so the following Send reconnects. Both read
 * loops treat 5 s without new bytes, or a closed peer, as failure.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using LibM5;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SelreRel
{
    public class ClassM5Tcp : IDisposable
    {
        /// <summary>
        /// Must be set before Send; an empty value makes Send return false without connecting.
        /// </summary>
        public string AddrIP = "";
        /// <summary>
        /// Port 23 is the standard Telnet port, and nothing in this class changes it.
        /// </summary>
        int _port = 23;
        public TcpClient client;
        /// <summary>
        /// Stops Dispose from closing the client a second time.
        /// </summary>
        private bool disposedValue;


        public void Close()
        {
            try
            {
                if (client != null)
                {
                    client.Close();
                    client = null;
                }
            }
            catch (Exception)
            {
            }
        }

        public bool Send(string cmd, ref string rx, ref string dtms)
        {
            try
            {
                if (string.IsNullOrEmpty(AddrIP))
                {
                    return false;
                }

                if (client == null)
                {
                    // The TcpClient constructor connects synchronously and throws on failure,
                    // which lands in the catch below and shows a message box.
                    client = new TcpClient(AddrIP, _port);

                    var stream = client.GetStream();
                    if (!client.Connected)
                    {
                        return false;
                    }

                    // ВАЖНО: читаем до "MCPI>" БЕЗ записи (чтобы не сносить локальные стримы)
                    var sb = new StringBuilder();

                    // ждём появления данных (до 1 c)
                    var swWait = new Stopwatch();
                    swWait.Reset();
                    swWait.Start();
                    // Polls every 16 ms for up to 1 s for the first bytes. If none arrive, the
                    // prompt loop below still gets its own 5 s idle limit.
                    while (client.Available <= 0)
                    {
                        if (swWait.Elapsed.TotalMilliseconds >= 1000.0d)
                            break;
                        System.Threading.Thread.Sleep(16);
                    }

                    swWait.Stop();
                    string tWait = Strings.Format(swWait.Elapsed.TotalMilliseconds, "0.0") + " ms";
                    swWait.Reset();
                    swWait.Start();

                    bool promptFound = false;
                    // This loop returns once the five characters "MCPI>" have arrived, and gives up
                    // when the connection closes or no data comes for 5 s.
                    while (!promptFound)
                    {
                        while (client.Available > 0)
                        {
                            int b = stream.ReadByte();
                            if (b == -1)
                                break;
                            // ChrW maps each byte to the char with the same code, so replies are
                            // read as single-byte text with no multibyte decoding.
                            sb.Append(Strings.ChrW(b));
                            // Restarting on each byte makes the 5 s limit an idle timeout rather
                            // than a cap on how long the whole banner may take.
                            swWait.Restart();
                            if (sb.Length >= 5)
                            {
                                if (sb[sb.Length - 5] == 'M' &&
                                    sb[sb.Length - 4] == 'C' &&
                                    sb[sb.Length - 3] == 'P' &&
                                    sb[sb.Length - 2] == 'I' &&
                                    sb[sb.Length - 1] == '>')
                                {
                                    promptFound = true;
                                    break;
                                }
                            }
                        }

                        if (!promptFound)
                        {
                            // Poll with SelectRead returns true when data is readable or the peer
                            // has closed. With nothing available, that means the connection has
                            // ended.
                            if ((client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0) ||
                                swWait.Elapsed.TotalMilliseconds >= 5000.0d)
                            {
                                Close();
                                return false;
                            }
                            System.Threading.Thread.Sleep(16);
                        }
                    }

                    swWait.Stop();
                    tWait = Strings.Format(swWait.Elapsed.TotalMilliseconds, "0.0") + " ms";
                    swWait.Reset();
                    swWait.Start();

                    string initText = sb.ToString(); // это баннер RENRORIX — просто сбрасываем
                }

                // Reached on every call, so a reused client that has dropped fails here before
                // anything is written.
                if (!client.Connected)
                {
                    return false;
                }

                // A new NetworkStream over the existing socket is created for each command, while
                // the connection itself is reused.
                var stream2 = new NetworkStream(client.Client, ownsSocket: true);

                return ClientCmd1(cmd, stream2, ref rx, ref dtms);
            }
            catch (Exception ex)
            {
                // Any exception, including a refused connection, is shown in a top-most message
                // box, and Send then returns false.
                TopMostMessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "Send", MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }

            return false;
        }


        /// <summary>
        /// When client is null, it returns true without sending anything and leaves responseData as
        /// it was.
        /// </summary>
        public bool ClientCmd1(string cmd, NetworkStream stream, ref string responseData, ref string dtms)
        {
            var sw = new Stopwatch();
            sw.Reset();
            sw.Start();
            try
            {
                if (client != null)
                {
                    if (!client.Connected)
                    {
                        return false;
                    }

                    // отправка команды
                    byte[] data = Encoding.ASCII.GetBytes(cmd + "\r\n");
                    // Commands go out as ASCII with CRLF appended, so characters outside ASCII are
                    // replaced before sending.
                    stream.Write(data, 0, data.Length);

                    // чтение по ReadByte до "MCPI>" (история/префикс НЕ включаются)
                    var sb = new StringBuilder();
                    bool promptFound = false;
                    // Polls client.Available and gives up when the connection closes or no data
                    // comes for 5 s.
                    var swIdle = Stopwatch.StartNew();
                    while (!promptFound)
                    {
                        while (client.Available > 0)
                        {
                            int b = stream.ReadByte();
                            if (b == -1)
                                break;
                            sb.Append(Strings.ChrW(b));
                            swIdle.Restart();
                            if (sb.Length >= 5)
                            {
                                if (sb[sb.Length - 5] == 'M' &&
                                    sb[sb.Length - 4] == 'C' &&
                                    sb[sb.Length - 3] == 'P' &&
                                    sb[sb.Length - 2] == 'I' &&
                                    sb[sb.Length - 1] == '>')
                                {
                                    // The trailing prompt is cut off, so responseData holds only
                                    // the text before it.
                                    sb.Remove(sb.Length - 5, 5);
                                    promptFound = true;
                                    break;
                                }
                            }
                        }

                        if (!promptFound)
                        {
                            if ((client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0) ||
                                swIdle.Elapsed.TotalMilliseconds >= 5000.0d)
                            {
                                // Close sets client to null, so the next Send opens a fresh
                                // connection and waits for the banner again.
                                Close();
                                return false;
                            }
                            System.Threading.Thread.Sleep(16);
                        }
                    }

                    sw.Stop();
                    dtms = Strings.Format(sw.Elapsed.TotalMilliseconds, "0.0") + " ms";
                    responseData = sb.ToString();
                }

                return true;
            }
            catch (ArgumentNullException ex)
            {
                // All three handlers show the message and then fall through to return false.
                MessageBox.Show(ex.Message);
            }
            catch (SocketException ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // The finally block runs after every exit, including the successful return, so
                // dtms always ends in whole-millisecond form '0', replacing the '0.0' text set
                // above.
                sw.Stop();
                dtms = Strings.Format(sw.Elapsed.TotalMilliseconds, "0") + " ms";
            }

            return false;
        }

        /// <summary>
        /// Unlike ClientCmd1, it makes one Read of up to 1025 bytes and does not wait for the
        /// prompt. A reply split across packets or longer than the buffer therefore arrives only in
        /// part.
        /// </summary>
        public bool ClientCmd(string cmd, NetworkStream stream, ref string responseData, ref string dtms)
        {
            var sw = new Stopwatch();
            try
            {
                byte[] data = new byte[0];
                responseData = string.Empty;
                sw.Reset();
                sw.Start();

                data = Encoding.ASCII.GetBytes(cmd + "\r\n");
                stream.Write(data, 0, data.Length);

                data = new byte[1025];
                int valores = stream.Read(data, 0, data.Length);
                if (valores > 0)
                {
                    // Trims the buffer to the bytes actually read, so the decoded string has no
                    // trailing zero bytes.
                    Array.Resize(ref data, valores);
                }

                responseData = Encoding.ASCII.GetString(data, 0, data.Length);
                return true;
            }
            catch (ArgumentNullException ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (SocketException ex)
            {
                MessageBox.Show(ex.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                sw.Stop();
                dtms = Strings.Format(sw.Elapsed.TotalMilliseconds, "0") + " ms";
            }

            return false;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (client != null)
                    {
                        client.Close();
                    }
                }
            }

            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
