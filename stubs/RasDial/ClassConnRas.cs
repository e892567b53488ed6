// Stand-in for LibM5.ClassConnRas, the Windows RAS dial-up link to the converter (through the converter's USB
// modem or a phonebook entry). Here no modem is dialled: when asked to connect, the link reports itself up after
// half a second, at the address of the setting RENRORIX_RAS_IP (default 127.0.0.1), and down again when hung up.
using System;
using System.Threading;
using System.Windows.Forms;

namespace LibM5
{
	/// <summary>
	/// The dial-up link of the converter: its state, its address, connect / hang-up requests and their events.
	/// </summary>
	public class ClassConnRas
	{
		public enum Stati { Disconnected, Connecting, Connected, Disconnecting }

		public delegate void ConnectedEventHandler();
		public event ConnectedEventHandler Connected;
		public delegate void DisconnectedEventHandler();
		public event DisconnectedEventHandler Disconnected;
		/// <summary>Raised by DisconnectUdpeCicloComm: the users of the link stop their communication cycle.</summary>
		public event DisconnectedEventHandler CicloCommDisconnected;

		/// <summary>Parameters of disposeTh: the window that is closing and the longest wait.</summary>
		public class dataDispose
		{
			public Form form;
			public int timeoutms;
		}

		/// <summary>The dial session of the link; disposing it hangs up.</summary>
		public IDisposable dialer;
		/// <summary>False stops every (re)connection; set through the indexer or directly.</summary>
		public bool AbilitaConnessione;

		private const int DIAL_MS = 500;

		private readonly object m_Lock = new object();
		private Stati m_Stato = Stati.Disconnected;
		private string m_Entry;
		private string m_IpAddress = "";
		private string m_Note = "";

		public ClassConnRas(string entryName)
		{
			m_Entry = entryName;
		}

		public bool IsConnected { get { return m_Stato == Stati.Connected; } }

		public string IpAddress { get { return m_IpAddress; } }

		/// <summary>Note of the last request (its caller, or the note given to CambiaStato).</summary>
		public string Note { get { return m_Note; } }

		/// <summary>The phonebook entry dialled at the next connection.</summary>
		public void SetEntry(string entryName)
		{
			m_Entry = entryName;
		}

		/// <summary>
		/// Enables (true: a restart may follow) or disables (false: stop) the connection; the caller's name is
		/// kept as the note of the request.
		/// </summary>
		public bool this[string caller]
		{
			set
			{
				AbilitaConnessione = value;
				m_Note = caller + (value ? ": enable" : ": disable");
			}
		}

		/// <summary>
		/// Asks for a state: Connecting dials (when the connection is enabled and an entry is set) and raises
		/// Connected, Disconnecting hangs up and raises Disconnected.
		/// </summary>
		public void CambiaStato(Stati s, string note = "")
		{
			m_Note = note;
			if (s == Stati.Connecting)
			{
				lock (m_Lock)
				{
					if (!AbilitaConnessione || string.IsNullOrEmpty(m_Entry) || m_Stato == Stati.Connected || m_Stato == Stati.Connecting)
					{
						return;
					}
					m_Stato = Stati.Connecting;
				}
				ThreadPool.QueueUserWorkItem(Dial);
			}
			else if (s == Stati.Disconnecting || s == Stati.Disconnected)
			{
				HangUp();
			}
		}

		private void Dial(object o)
		{
			// a dial-up link takes a moment to come up; the callers attach their events meanwhile
			Thread.Sleep(DIAL_MS);
			lock (m_Lock)
			{
				if (m_Stato != Stati.Connecting)
				{
					return;
				}
				string ip = Environment.GetEnvironmentVariable("RENRORIX_RAS_IP");
				m_IpAddress = string.IsNullOrEmpty(ip) ? "127.0.0.1" : ip;
				dialer = new DialSession(this);
				m_Stato = Stati.Connected;
			}
			ConnectedEventHandler ev = Connected;
			if (ev != null)
			{
				ev();
			}
		}

		private void HangUp()
		{
			lock (m_Lock)
			{
				if (m_Stato == Stati.Disconnected)
				{
					return;
				}
				m_Stato = Stati.Disconnected;
				m_IpAddress = "";
				dialer = null;
			}
			DisconnectedEventHandler ev = Disconnected;
			if (ev != null)
			{
				ev();
			}
		}

		/// <summary>
		/// Hangs up and waits up to ms for the link to be down; with riconnetti it dials again afterwards.
		/// Returns whether the link went down in time.
		/// </summary>
		public bool _waitDisconnectFunc(int ms, bool riconnetti)
		{
			CambiaStato(Stati.Disconnecting);
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (m_Stato != Stati.Disconnected && DateTime.Now < end)
			{
				Thread.Sleep(20);
			}
			bool down = m_Stato == Stati.Disconnected;
			if (riconnetti)
			{
				CambiaStato(Stati.Connecting);
			}
			return down;
		}

		/// <summary>
		/// Waits up to data.timeoutms for a dial in progress to end, then hangs up.
		/// </summary>
		public void disposeTh(dataDispose data)
		{
			DateTime end = DateTime.Now.AddMilliseconds(data.timeoutms);
			while (m_Stato == Stati.Connecting && DateTime.Now < end)
			{
				Thread.Sleep(20);
			}
			HangUp();
		}

		/// <summary>Drops every subscriber of the link's events.</summary>
		public void ReleaseHandles()
		{
			Connected = null;
			Disconnected = null;
			CicloCommDisconnected = null;
		}

		/// <summary>Tells the users of the link to stop their communication cycle over it.</summary>
		public void DisconnectUdpeCicloComm()
		{
			DisconnectedEventHandler ev = CicloCommDisconnected;
			if (ev != null)
			{
				ev();
			}
		}

		/// <summary>The dial session: disposing it hangs the link up.</summary>
		private sealed class DialSession : IDisposable
		{
			private readonly ClassConnRas m_Owner;

			public DialSession(ClassConnRas owner)
			{
				m_Owner = owner;
			}

			public void Dispose()
			{
				if (m_Owner.dialer == this)
				{
					m_Owner.HangUp();
				}
			}
		}
	}
}
