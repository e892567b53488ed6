/*
 * Manages a dial-up (RAS) link to a converter through a ClassM5Dut and sends text commands to it
 * through a ClassM5Tcp client. GetEntry or SetEntryName picks the phonebook entry name. Start
 * creates the Dut and runs _thSTart on the thread pool, which builds the RAS objects from that
 * entry name, connType and the UI fields, then subscribes to the RAS events. RasConnected copies
 * the link IP into RenrorixTcp and re-raises Connected; RasDisconnected re-raises Disconnected.
 * Restart, disconnect and asynchronous sends run on pool threads. Most methods swallow exceptions
 * or show a message box and return a default value (null, false or "").
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;
using LibCtrl;
using LibM5;
using LibRasBook;
using LibConnectionType;
using LibM5Display;
using LibM5DriverInstall;
using LibM5.USB;
using LibM5Language;
namespace SelreRel
{
	public class RenrorixConsole
	{
		public delegate void ConnectedEventHandler();
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ConnectedEventHandler ConnectedEvent;
		public event ConnectedEventHandler Connected
		{
			add
			{
				// Adds a handler without a lock. It combines the handler with a snapshot of the
				// list, and CompareExchange stores the result only if the field still holds that
				// snapshot. If another thread changed the field in between, the returned value
				// differs from HandlerIn, so the loop retries with the newer list.
				var handler = ConnectedEvent;
				ConnectedEventHandler HandlerIn;
				do
				{
					HandlerIn = handler;
					var HandlerNow = (ConnectedEventHandler) System.Delegate.Combine(HandlerIn, value);
					handler = System.Threading.Interlocked.CompareExchange<ConnectedEventHandler>(ref ConnectedEvent, HandlerNow, HandlerIn);
				}
				while (handler != HandlerIn);
			}
			remove
			{
				// Same compare-and-retry loop as add, but uses Delegate.Remove. Removing a handler
				// that was never added leaves the list unchanged.
				var handler = ConnectedEvent;
				ConnectedEventHandler HandlerIn;
				do
				{
					HandlerIn = handler;
					var HandlerNow = (ConnectedEventHandler) System.Delegate.Remove(HandlerIn, value);
					handler = System.Threading.Interlocked.CompareExchange<ConnectedEventHandler>(ref ConnectedEvent, HandlerNow, HandlerIn);
				}
				while (handler != HandlerIn);
			}
		}
		public delegate void DisconnectedEventHandler();
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DisconnectedEventHandler DisconnectedEvent;
		public event DisconnectedEventHandler Disconnected
		{
			add
			{
				// Same lock-free combine-and-retry as Connected.add, applied to the Disconnected
				// handler list.
				var handler = DisconnectedEvent;
				DisconnectedEventHandler HandlerIn;
				do
				{
					HandlerIn = handler;
					var HandlerNow = (DisconnectedEventHandler) System.Delegate.Combine(HandlerIn, value);
					handler = System.Threading.Interlocked.CompareExchange<DisconnectedEventHandler>(ref DisconnectedEvent, HandlerNow, HandlerIn);
				}
				while (handler != HandlerIn);
			}
			remove
			{
				// Same lock-free remove-and-retry as Connected.remove.
				var handler = DisconnectedEvent;
				DisconnectedEventHandler HandlerIn;
				do
				{
					HandlerIn = handler;
					var HandlerNow = (DisconnectedEventHandler) System.Delegate.Remove(HandlerIn, value);
					handler = System.Threading.Interlocked.CompareExchange<DisconnectedEventHandler>(ref DisconnectedEvent, HandlerNow, HandlerIn);
				}
				while (handler != HandlerIn);
			}
		}
		/// <summary>
		/// Public TCP client. TerminateLink and SendRenrorixCmd send through it, RasConnected sets
		/// its AddrIP from the RAS link, and DisconnectRas closes it.
		/// </summary>
		public ClassM5Tcp RenrorixTcp;
		/// <summary>
		/// These controls and the form are handed as-is to M5Dut.CreateOjects in _thSTart, so that
		/// call gets whatever these fields hold at that moment, null included.
		/// </summary>
		private ClassLedCircle LedStatusRas;
		private Label lblRasStat;
		private ListBox listboxConnRas;
		private Control txtPhoneBook;
		private Control lblErrorRas;
		private TextBox txtLogRas;
		private TextBox txtlinkStat;
		private Label lblDeviceIp;
		private Label lblNumBytesRx;
		private usrM5Display displayM5;
		private Form formMain;
		/// <summary>
		/// Reports false while Start has not yet created the Dut or _thSTart has not yet built
		/// RasDut; otherwise it reads RasDut directly.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				bool ret = false;
				if (!((M5Dut == null)) && !((M5Dut.RasDut == null)))
				{
					ret = M5Dut.RasDut.IsConnected;
				}
				return ret;
			}
		}
		/// <summary>
		/// Returns "" under the same conditions in which IsConnected returns false.
		/// </summary>
		public string IpAdddress
		{
			get
			{
				string ret = "";
				if (!((M5Dut == null)) && !((M5Dut.RasDut == null)))
				{
					ret = M5Dut.RasDut.IpAddress;
				}
				return ret;
			}
		}
		/// <summary>
		/// Reads and writes the static ClassAcode.Pwd, so the value is shared by everything that
		/// uses ClassAcode rather than stored per instance.
		/// </summary>
		public string Acode
		{
			get
			{
				string retvar = ClassAcode.Pwd;
				return retvar;
			}
			set
			{
				ClassAcode.Pwd = value;
			}
		}
		//****************************************************************************************************
		// Se il Dut è già creato, aggiorna solo IpRas
		//****************************************************************************************************
		public void SetEntryName(string entryName)
		{
			try
			{
				// If a Dut and its RasDut already exist, the live link gets the new entry at once.
				// The name is stored afterwards, so if SetEntry throws, the exception is swallowed
				// and entryName keeps its old value.
				if (!((M5Dut == null)))
				{
					if (!((M5Dut.RasDut == null)))
					{
						M5Dut.RasDut.SetEntry(entryName);
					}
				}
				this.entryName = entryName;
				//-----------------------------------------------------
			}
			catch (Exception)
			{
			}
		}
		//****************************************************************************************************
		// Istanzia l'oggetto M5Dut
		//****************************************************************************************************
		public ClassM5Dut M5Dut = null;
		/// <summary>
		/// Each call replaces M5Dut with a new instance and returns before the worker has built
		/// RasDut. Right after Start, callers can therefore find RasDut null.
		/// </summary>
		public void Start()
		{
			try
			{
				M5Dut = new ClassM5Dut(null);
				System.Threading.ThreadPool.QueueUserWorkItem(_thSTart);
			}
			catch (Exception)
			{
			}
		}
		//****************************************************************************************************
		// Torna l'elenco della rasbook
		//****************************************************************************************************
		public List<ClassRasBook.classEntry> GetRasBookEntries(string Phonebook)
		{
			try
			{
				List<ClassRasBook.classEntry> classEntryList = new List<ClassRasBook.classEntry>();
				ClassRasBook rasbook = new ClassRasBook();
				// The list allocated above is replaced by the reader's result. Any exception makes
				// this method return null.
				classEntryList = rasbook.GetFileEntryList(Phonebook);
				return classEntryList;
			}
			catch (Exception)
			{
			}
			return default;
		}
		//****************************************************************************************************
		// Ricava la porta di rete dal nome dell'entry della rasbook c:\Windows\System32\ras\rasphone.pbk
		//****************************************************************************************************
		public string GetPortFromEntry(List<ClassRasBook.classEntry> classEntryList, string EntryName)
		{
			// Does a linear scan with a case-sensitive comparison and returns the port of the
			// first matching entry. For example, with entries (A, COM3) and (B, COM4), "B" gives
			// "COM4" while "b" gives "". A null list or no match also gives "".
			try
			{
				if (classEntryList != null)
				{
                    int loopTo = classEntryList.Count - 1;
                    for (int i = 0; i <= loopTo; i++)
					{
						if (Operators.CompareString(classEntryList[i].EntryName, EntryName, false) == 0)
						{
							return classEntryList[i].ComPort;
						}
					}
					return "";
				}
				return "";
			}
			catch (Exception)
			{
			}
			return default;
		}
		//******************************************************
		//  GetEntry ricava l'entry name della ddial rasphone a seconda del tipo di connessione selezionata
		//******************************************************
		ClassConnection connType;
		/// <summary>
		/// Reads the phonebook, fills the shared connType, and chooses an entry name by connection
		/// type. A non-empty name is stored and returned; otherwise a fixed message is returned in
		/// its place, so callers can tell the two apart only by the text.
		/// </summary>
		public string GetEntry(ClassConnection.enumTipoConn tipo, string PhoneBookFile, string EntryNameCustom)
		{
			try
			{
				List<ClassRasBook.classEntry> classEntryList = new List<ClassRasBook.classEntry>();
				classEntryList = GetRasBookEntries(PhoneBookFile);
				// Writes into the ClassConnection created in the constructor, the same object
				// _thSTart passes to CreateOjects.
				connType.TipoCon = tipo;
				connType.PhoneBookFile = PhoneBookFile;
				connType.EntryNameCustom = EntryNameCustom;
				// Derives the port from the custom entry name. It is "" when the name is not in
				// the phonebook or when reading the phonebook failed and returned a null list.
				connType.COMPortCustom = GetPortFromEntry(classEntryList, EntryNameCustom);
				string entryName = "";
				// USB ignores EntryNameCustom and chooses from the plugged ports, while Custom and
				// Ip both take EntryNameCustom unchanged. Any value without a case leaves
				// entryName as "", which leads to the message return.
				switch (connType.TipoCon)
				{
					case ClassConnection.enumTipoConn.USB:
						{
							// se la connessione richiesta è USB, cerca la entry della porta attiva
							entryName = GetEntrybyActiveConnection();
                            break;
						}
					case ClassConnection.enumTipoConn.Custom:
						{
							entryName = connType.EntryNameCustom;
                            break;
						}
					case ClassConnection.enumTipoConn.Ip:
						{
							entryName = connType.EntryNameCustom;
                            break;
						}
				}

				//-----------------------------------------------------------------------
				if (Operators.CompareString(entryName, "", false) != 0)
				{
					// Operators.CompareString treats null as "". A null returned by
					// GetEntrybyActiveConnection after an error also ends in the message branch
					// rather than here.
					SetEntryName(entryName);
				}
				else
				{
					// An empty result is turned into a readable message, which is returned; the
					// stored entry stays as it was.
					return "USB not plugged!";
				}
				// Repeats the store done inside SetEntryName, so entryName is updated even when
				// SetEntryName swallowed an exception from RasDut.SetEntry.
				this.entryName = entryName;
				return entryName;
				//-----------------------------------------------------------------------
			}
			catch (Exception)
			{
			}
			return default;
		}
		//*************************************************************************************************
		// termina la connessione
		//*************************************************************************************************
		public bool TerminateLink()
		{
            // Sends LTERM only when a Dut exists and its link reports connected, and returns true
            // only if Send succeeds. The reply and note are discarded. A null M5Dut, a
            // disconnected link, or any exception (including a null RasDut) gives false.
            try
			{
				if (!((M5Dut == null)))
				{
					if (M5Dut.RasDut.IsConnected)
					{
						string RxMdm, Note;
						RxMdm = Note = "";
						bool esito = RenrorixTcp.Send("LTERM", ref RxMdm, ref Note); if (esito)
						{
							return true;
                        }
                        return false;
                    }
                }
			}
			catch (Exception)
			{
            }
            return false;
        }
		//*************************************************************************************************
		// Ricava l'entry name tra quelle trovate nella phonebook c:\Windows\System32\ras\Rasphone.pbk
		// che combacia con il inserito dall'operatore
		//*************************************************************************************************
		public string GetEntrybyActiveConnection()
		{
			// Matches the plugged COM ports against the ports listed in the phonebook and returns
			// the entry name for the first hit. It returns "" when the phonebook has no entries or
			// no port is plugged, and null after an exception.
			try
			{
				// Entry name valido
				string EntryNameValid = "";
				// se la connessione richiesta è USB, cerca un FTDI plugged
				ClassRasBook rasbook = new ClassRasBook();
				List<ClassRasBook.classEntry> rasbookList = new List<ClassRasBook.classEntry>();
				// legge tutte le entry della rasbook e la porta
				rasbookList = rasbook.GetEntryList();
				if (rasbookList.Count == 0)
				{
					// The message does not block, and the "" returned here makes GetEntry answer
					// "USB not plugged!".
					TopMostMessageBox.ShowNoBlock("Not found any entry in " + ClassRasBook.CreaPathPhonebook() + "\r\n\r\n" + "Please, install M5 driver.", "Attention!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return "";
				}
				List<string> listComActive;
				listComActive = new List<string>();
				listComActive = GetListComActive();
				if (listComActive.Count > 0)
				{
					// verifica una alla volta le porte, fino a quando ne trova una attiva e che sia in elenco della phonebook
					string COMport = listComActive[0];
					// COMport is seeded with the first active port and passed by reference.
					// Afterwards it holds the matched phonebook port, or "" when nothing matched,
					// and that value is written back into element 0.
					EntryNameValid = GetFirstEntryActiveByComActive(rasbookList, listComActive, ref COMport);
					listComActive[0] = COMport;
				}
				return EntryNameValid;
				//-------------------------------------------------------------
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "FormRenrorix.GetValidEntryName", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return default;
		}
		//*************************************************************************************************
		// ritorna false se non ci sono porte attive
		//*************************************************************************************************
		private List<string> GetListComActive()
		{
			// Builds the list of active ports.
			try
			{
				List<string> listComActive;
				listComActive = new List<string>();
				string strError = "";
				listComActive = FTDI_ComPorts.GetComPortList(ref strError);
				// The plugged-FTDI query runs only when the first source returned nothing. For
				// example, an empty list plus plugged results (COM5, true) and (COM6, false) gives
				// ["COM5"].
				if (listComActive.Count == 0)
				{
					// se la lista è vuota ed è in modalità USB, verifica se almeno c'è un FTDI
					ClassMdmInstall mdmInstall = new ClassMdmInstall(null, null, null, null, null, null);
					List<ClassMdmInstall.classPortPlugged> classPortPlugged = new List<ClassMdmInstall.classPortPlugged>();
					classPortPlugged = mdmInstall.GetFTDIPlugged(false);
					// verifica se cè almeno un FTDI plugged
                    int loopTo = classPortPlugged.Count - 1;
                    for (int i = 0; i <= loopTo; i++)
					{
						if (classPortPlugged[i].Plugged)
						{
							listComActive.Add(classPortPlugged[i].Name);
						}
					}
				}
				return listComActive;
				//----------------------------------------------------------
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "GetListComActive", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return default;
		}
		/// <summary>
		/// The outer loop runs over active ports and the inner loop over phonebook entries, so the
		/// order of the active ports decides priority. Ports are compared case-insensitively
		/// through ToUpper. For example, active ["com4", "COM3"] with entries (X, COM3) and (Y,
		/// COM4) returns "Y" and sets COMport to "COM4", the phonebook's spelling.
		/// </summary>
		public string GetFirstEntryActiveByComActive(List<ClassRasBook.classEntry> l, List<string> _listComActive, ref string COMport)
		{
			try
			{
                int loopTo = _listComActive.Count - 1;
                for (int i = 0; i <= loopTo; i++)
				{
                    int loopTo1 = l.Count - 1;
                    for (int ii = 0; ii <= loopTo1; ii++)
					{
						// compara la COMport con quella in lista
						if (Operators.CompareString(l[ii].ComPort.ToUpper(), _listComActive[i].ToUpper(), false) == 0)
						{
							// la restituisce alla variabile classEntryList(0)
							COMport = l[ii].ComPort;
							// ritorna il nome corrispondente con la EntryName trovata
							return l[ii].EntryName;
						}
					}
				}
				// ritorna una stringa vuota
				COMport = "";
				// torna una stringa vuite
				return "";
				//-------------------------------------
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "GetFirstEntryActiveByComActive", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return default;
		}
		/// <summary>
		/// Runs on a pool thread queued by DisconnectRas or ButtonDisconnectRas. It passes 6000 and
		/// a caller label to the Dut's disconnect.
		/// </summary>
		private void _DisconnectRas(object o)
		{
			try
			{
				M5Dut.StartDisconnectRas(6000, "RenrorixConcerter._DisconnectRas");
				//-------------------
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "DisconnectRas", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		public RenrorixConsole()
		{
			// Every field a worker reads as a string starts as "", so entryName is never null
			// before SetEntryName or GetEntry runs. The language table is loaded on every
			// construction, and connType defaults to USB until GetEntry changes it.
			RenrorixTcp = new ClassM5Tcp();
			// costruttore
			entryName = "";
			_dtimeTosave = "";
			nf = "";
			ClassLingua.LoadTable(); // load file MdmLanguage.xml sempre
			connType = new ClassConnection();
			connType.TipoCon = ClassConnection.enumTipoConn.USB; // tipo connessione predefinita
		}
		//****************************************************************************************************
		// questo è il thread del Dut
		//****************************************************************************************************
		private void _thSTart(object o)
		{
			try
			{
				// This check only reports the problem; execution continues. A null M5Dut then
				// throws at CreateOjects and ends in the catch below.
				if (M5Dut == null)
				{
					MessageBox.Show("Me.M5Dut Is Nothing", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				if (displayM5 == null)
				{
					// Created once and reused by later Start calls, because the field is only
					// filled when empty.
					displayM5 = new usrM5Display();
				}
				// crea tutti gli oggetti Ras setta gli handlels dei controlli
				M5Dut.CreateOjects(entryName, LedStatusRas, lblRasStat, null, listboxConnRas, txtPhoneBook, lblErrorRas, null, displayM5, "", null, txtLogRas, null, lblDeviceIp, null, lblNumBytesRx, txtlinkStat, connType, formMain);
				M5Dut.RasDut.AbilitaConnessione = true;
				M5Dut.RasDut.CambiaStato(ClassConnRas.Stati.Connecting, "");
				// ascolta i 2 eventi
				if (M5Dut.RasDut is null)
				{
					MessageBox.Show("Me.M5Dut.RasDut Is Nothing", "", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				// Subscribing here is what lets the RAS events reach Connected and Disconnected on
				// this class.
				M5Dut.RasDut.Connected += RasConnected;
				M5Dut.RasDut.Disconnected += RasDisconnected;
				//----------------------------------------------------------
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "_thSTart", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		//****************************************************************************************************
		// RasDisconnected
		//****************************************************************************************************
		private void RasDisconnected()
		{
			// Forwards the RAS disconnect to subscribers, or does nothing when there are none.
			// Exceptions thrown by subscribers are swallowed.
			try
			{
				if (DisconnectedEvent != null)
				{
					DisconnectedEvent();
				}
			}
			catch (Exception)
			{
			}
		}
		//****************************************************************************************************
		// evento rasconnected
		//****************************************************************************************************
		private void RasConnected()
		{
			try
			{
				// The IP is copied before Connected is raised, so subscribers can send through
				// RenrorixTcp immediately. If the copy fails, Connected is still raised.
				RenrorixTcp.AddrIP = M5Dut.RasDut.IpAddress;
			}
			catch (Exception)
			{
			}
			// Unlike RasDisconnected, exceptions thrown by subscribers here are not caught in this
			// method.
			if (ConnectedEvent != null)
			{
				ConnectedEvent();
			}
		}
		public void ButtonSendCmdRenrorix(string cmdRenrorix, Button btnSendCmdRenrorix, Control txtRxRenrorix, CheckBox chkTcpCiclo)
		{
			try
			{
				// QueueUserWorkItem passes a single object, so the command and the three controls
				// travel to the worker packed in one classDataBtn.
				classDataBtn tag = new classDataBtn();
				tag.cmdRenrorix = cmdRenrorix;
				tag.btnSendCmdRenrorix = btnSendCmdRenrorix;
				tag.txtRxRenrorix = txtRxRenrorix;
				tag.chkTcpCiclo = chkTcpCiclo;
				// Only the checkbox is disabled here; _thSendRenrorixCmd re-enables both it and the
				// button when it finishes.
				Safe.Control.Enabled(false, chkTcpCiclo);
				System.Threading.ThreadPool.QueueUserWorkItem(_thSendRenrorixCmd, tag);
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Carries the data for one asynchronous send from ButtonSendCmdRenrorix to
		/// _thSendRenrorixCmd. The command defaults to "".
		/// </summary>
		private class classDataBtn
		{
			public string cmdRenrorix;
			public Button btnSendCmdRenrorix;
			public Control txtRxRenrorix;
			public CheckBox chkTcpCiclo;
			public classDataBtn()
			{
				// inizializza
				cmdRenrorix = "";
			}
		}
		/// <summary>
		/// Synchronous send on the caller's thread over RenrorixTcp, unlike the Dut async path used by
		/// ButtonSendCmdRenrorix.
		/// </summary>
		public bool SendRenrorixCmd(string RenrorixCmd, ref string Rx)
		{
			try
			{
				string Note;
				Note = "";
				// Returns true only when the link reports connected and Send succeeds, with Rx
				// filled by Send. A disconnected link shows a warning and returns false. An
				// exception, such as one from a null M5Dut, shows its message and also returns
				// false.
				if (M5Dut.RasDut.IsConnected)
				{
					bool esito = RenrorixTcp.Send(RenrorixCmd, ref Rx, ref Note);
					if (esito)
					{
						return true;
					}
					return false;
				}
				else
				{
					LibM5.TopMostMessageBox.Show("Can't send commands", "Converter disconnected", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				return false;
			}
			catch (Exception ex)
			{
				LibM5.TopMostMessageBox.Show(ex.Message, "SendRenrorixCmd", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return default;
		}
		//******************************************
		// questo è il thread per SEND RENRORIX comando asincrono
		//******************************************
		private void _thSendRenrorixCmd(object o)
		{
			// Clears the reply box, sends through the Dut's SendAsyncWait, and writes the outcome.
			// For example, Rx "OK" and Note "x" display as "OK x", while a failure displays
			// "Error! " followed by Rx.
			classDataBtn tag = null;
			try
			{
				if (!((o == null)))
				{
					tag = ((classDataBtn) o);
				}
				string Note;
				string Rx;
				Rx = Note = "";
				Safe.Control.Text("", tag.txtRxRenrorix);
				if (M5Dut.RasDut.IsConnected)
				{
					bool esito = M5Dut.SendAsyncWait(tag.cmdRenrorix, ref Rx, null, ref Note);
					if (esito)
					{
						Safe.Control.Text(Rx + " " + Note, tag.txtRxRenrorix);
					}
					else
					{
						Safe.Control.Text("Error! " + Rx, tag.txtRxRenrorix);
					}
				}
				else
				{
					LibM5.TopMostMessageBox.Show("Can't send commands", "Converter disconnected", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				//---------------------------------------
			}
			catch (Exception ex)
			{
				LibM5.TopMostMessageBox.Show(ex.Message, "_thSendRenrorixCmd", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// The finally block re-enables the checkbox and the button whatever the outcome,
				// including the disconnected-warning path.
				Safe.Control.Enabled(true, tag.chkTcpCiclo);
				Safe.Control.Enabled(true, tag.btnSendCmdRenrorix);
			}
		}
		//****************************************************************************************************
		// metodi
		//****************************************************************************************************
		public void RestartRas()
		{
			// Sets the RasDut indexer entry under this caller label to true, whereas the two
			// disconnect methods set theirs to false. The restart worker is queued even without a
			// Dut, in which case it does nothing.
			try
			{
				// restart
				if (!((M5Dut == null)))
				{
					if (!((M5Dut.RasDut == null)))
					{
						M5Dut.RasDut["RenrorixCoverter.ButtonRestartRas"] = true;
					}
				}
				System.Threading.ThreadPool.QueueUserWorkItem(thRestartRas);
				//-----------------------------
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "btnRestartRas", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// The last chosen entry name. _thSTart reads it when creating the RAS objects and
		/// thRestartRas reapplies it before restarting.
		/// </summary>
		private string entryName;
		private string _dtimeTosave;
		private DateTime _timestart;
		private string nf;
		private void thRestartRas(object o)
		{
			try
			{
				if (!((M5Dut == null)))
				{
					if (!((M5Dut.RasDut == null)))
					{
						// se esiste una sessione di Ras attiva
						M5Dut.RasDut.SetEntry(entryName);
						M5Dut.StartWaitRestartRas(0);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "FormRenrorix.RestartRas", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		public void DisconnectRas()
		{
			try
			{
				// disconnettre il link M5
				try
				{
					// Closing the TCP client has its own try block, so a failure here does not
					// stop the RAS disconnect that follows.
					if (RenrorixTcp != null)
					{
						RenrorixTcp.Close();
					}
				}
				catch (Exception)
				{
				}
				// disconnect
				if (!((M5Dut == null)) && !((M5Dut.RasDut == null)))
				{
					M5Dut.RasDut["RenrorixCoverter.DisconnectRas"] = false;
					// The disconnect itself runs on a pool thread, so this method returns before
					// the link is down.
					System.Threading.ThreadPool.QueueUserWorkItem(_DisconnectRas);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "DisconnectRas", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
		// solo disconnect
		public void ButtonDisconnectRas()
		{
			// Queues the same _DisconnectRas worker as DisconnectRas, under its own label key, and
			// returns before the disconnect completes.
			try
			{
				if (!((M5Dut == null)))
				{
					// Unlike DisconnectRas, this leaves RenrorixTcp open and only drops the Ras link.
					M5Dut.RasDut["RenrorixCoverter.ButtonDisconnectRas"] = false;
					System.Threading.ThreadPool.QueueUserWorkItem(_DisconnectRas);
				}
				//------------------
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + "\r\n" + ex.StackTrace, "btnDisconnectRas", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
