// Shows the M5Flash panel and flashes a firmware file (.m5f/.m5t) into the board on a serial port.
//   M5FlashPanel.exe <serial port> <firmware.m5f> [--close]
// --close ends the program when the run is over; the exit code is 0 on success.
using System;
using System.Windows.Forms;
using LibM5FlashUsr;
using M5FlashLib;

namespace M5FlashPanel
{
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if ( args.Length < 2 ) {
				Console.Error.WriteLine("usage: M5FlashPanel <serial port> <firmware.m5f> [--close]");
				return 2;
			}
			bool close = args.Length > 2 && args[2] == "--close";
			// Mono's WinForms now and then fails to paint a double-buffered control (a GDI+ Region error); report it
			// rather than stop the run in its error dialog.
			Application.ThreadException += (s, e) => Console.Error.WriteLine(e.Exception.Message);
			bool ok = false;
			Form form = new Form { Text = "M5 Flash", Width = 560, Height = 520 };
			M5Flash panel = new M5Flash { Dock = DockStyle.Fill };
			form.Controls.Add(panel);
			form.Shown += (s, e) => {
				panel.Init(args[0], args[1], M5Flash.enumTypeFlash.Auto);
				panel.StartFlash(FSMFlash.EnumProgramCaller.TESTBENCH);
				Timer timer = new Timer { Interval = 200 };
				timer.Tick += (s2, e2) => {
					if ( panel.IsFlashing ) return;
					timer.Stop();
					ok = panel.Controls.Find("UploadLabel", true)[0].Text.EndsWith("SUCCESS");
					Console.WriteLine(ok ? "flash: SUCCESS" : "flash: ERROR");
					if ( close ) form.Close();
				};
				timer.Start();
			};
			Application.Run(form);
			panel.sKillThread();
			return ok ? 0 : 1;
		}
	}
}
