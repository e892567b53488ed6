// Stand-in part: the line handling shared by the simulated devices of the text loggers' protocol (XiLog, PrimeProbe 2).
using System;
using System.IO;
using System.Text;

namespace DeviceSimulator
{
	/// <summary>
	/// A device of the text protocol: a line "##" wakes it (answer "!"), a line "#CMD..." gets the answer of Command
	/// while it is awake; it sleeps after SleepAfter without commands. Silent devices answer nothing.
	/// </summary>
	public abstract class TextDevice
	{
		public bool Silent;
		public bool Awake;
		public TimeSpan SleepAfter = TimeSpan.FromSeconds(30);
		public Action<string> Log = s => { };
		private DateTime m_LastCommand = DateTime.MinValue;
		private Stream m_Output;

		/// <summary>The answer to a command (the line without its '#'); null for none.</summary>
		public abstract string Command(string cmd);

		/// <summary>The character of a byte of the line, and back (plain ASCII unless the device says otherwise).</summary>
		protected virtual char Decode(byte b) { return (char)b; }
		protected virtual byte Encode(char c) { return (byte)c; }

		/// <summary>Answers what arrives on input until it closes.</summary>
		public void Serve(Stream input, Stream output)
		{
			m_Output = output;
			StringBuilder line = new StringBuilder();
			byte[] buf = new byte[1024];
			try {
				int n;
				while ((n = input.Read(buf, 0, buf.Length)) > 0) {
					for (int i = 0; i < n; i++) {
						char c = Decode(buf[i]);
						if (c == '\r' || c == '\n') {
							if (line.Length > 0) Receive(line.ToString());
							line.Length = 0;
						} else {
							line.Append(c);
						}
					}
				}
			} catch (IOException) {
			} catch (ObjectDisposedException) {
			}
		}

		private void Send(string reply)
		{
			Log("<- " + reply);
			byte[] b = new byte[reply.Length + 2];
			for (int i = 0; i < reply.Length; i++) b[i] = Encode(reply[i]);
			b[reply.Length] = (byte)'\r';
			b[reply.Length + 1] = (byte)'\n';
			m_Output.Write(b, 0, b.Length);
			m_Output.Flush();
		}

		/// <summary>One line from the PC: a wake-up ("##") or a command ("#CMD...").</summary>
		public void Receive(string line)
		{
			Log("-> " + line);
			if (Silent) return;
			if (Awake && DateTime.Now - m_LastCommand > SleepAfter) Awake = false;
			if (line.StartsWith("##")) {
				Awake = true;
				m_LastCommand = DateTime.Now;
				Send("!");
				return;
			}
			if (!Awake || !line.StartsWith("#")) return;
			m_LastCommand = DateTime.Now;
			string reply = Command(line.Substring(1));
			if (reply != null) Send(reply);
		}
	}
}
