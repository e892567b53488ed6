// Stand-in: the SMS service (the program that owns the GSM modem, stores the SMS queues and serves the remoting
// contract of 001 through ServerBase/ServerPortal). Messages are kept in memory; the GSM modem is simulated: what
// it sends is encoded as an SMS-SUBMIT PDU and marked Sent, and what it receives is typed on standard input:
//   mono SMSService.exe [PORT]          (else the setting InternetSMS/SMSServicePort, else 8082)
//   sms <phone> <text>   an incoming text SMS        pdu <hex>   an incoming SMS-DELIVER PDU
//   signal <0-31>        the modem's signal strength  archive     moves the handled messages to archive files
//   list                 prints the queues            quit
using System;
using System.Threading;
using Valmebex.Utilities;

namespace SMSService
{
	public static class Program
	{
		public static int Main(string[] a_sArgs)
		{
			int nPort = a_sArgs.Length > 0 ? int.Parse(a_sArgs[0]) : new ConfigFile().GetInteger("InternetSMS", "SMSServicePort", 8082);
			SMSService objService = new SMSService(nPort);
			objService.Start();
			Console.WriteLine("SMS service on port " + nPort);
			string sLine;
			while ((sLine = Console.ReadLine()) != null)
			{
				if (sLine.Trim() == "quit")
				{
					objService.Stop();
					return 0;
				}
				objService.Modem(sLine);
			}
			// Without input (started in the background) it serves until it is stopped.
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
