using System;
using Valmebex.SerialComms;

namespace Valmebex.ModemComms
{
	/// <summary>
	/// A serial port with a Hayes/GSM modem on it, through which a logger is called.
	/// </summary>
	public class ModemPort : SerialPort
	{
		public ModemPort()
		{
		}

		/// <summary>
		/// Whether a call is up: the port is open and the modem holds carrier detect (RLSD) on.
		/// </summary>
		public bool Connected
		{
			get
			{
				return IsConnected && (GetCommModemStatus() & ModemStatusFlags.RLSDOn) != 0;
			}
		}
	}
}
