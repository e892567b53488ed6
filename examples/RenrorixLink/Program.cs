// Example of 015's converter link and updater: downloads the converter software that the update server's manifests
// list into a folder, then connects to the converter over its RAS link, sends the commands and prints the replies.
//   RenrorixLink.exe <download folder> [command ...]
// Without commands it sends the converter's cyclic reading and a clock query. Settings (RenrorixLink.exe.config):
// PathRenrorix, PathFTDI; the converter's telnet port is 23. Exit code 0 when the download and every command went through.
using System;
using System.Threading;
using System.Windows.Forms;
using LibConnectionType;
using LibDownloadRenrorix;
using SelreRel;

namespace RenrorixLink
{
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if ( args.Length < 1 ) {
				Console.Error.WriteLine("usage: RenrorixLink <download folder> [command ...]");
				return 2;
			}
			bool ok = Update(args[0]);
			string[] commands = new string[args.Length - 1];
			Array.Copy(args, 1, commands, 0, commands.Length);
			if ( commands.Length == 0 ) commands = new[] { new RenrorixConverter.classDataConv().cmdCiclo, "DTIME?" };
			return Link(commands) && ok ? 0 : 1;
		}

		/// <summary>
		/// Downloads the manifests, the uploader and every file of the manifests into the folder.
		/// </summary>
		private static bool Update(string folder)
		{
			ClassUpdate update = new ClassUpdate(folder);
			ClassLog.txt = new TextBox { Multiline = true };
			ManualResetEvent finished = new ManualResetEvent(false);
			int files = 0, downloaded = 0;
			update.DownLoadFilesListFinish += (n, cnt) => { files = n; downloaded = cnt; finished.Set(); };
			Label lblPerc = new Label(), lblDesc = new Label(), lblDescDownload = new Label(), lblFileDownl = new Label();
			SmoothProgressBar.SmoothProgressBar pbar = new SmoothProgressBar.SmoothProgressBar(), pbarDownload = new SmoothProgressBar.SmoothProgressBar();
			Console.WriteLine("update from " + ClassHTTP.ConnParams.FtpPath_Renrorix + " into " + folder);
			update.StartDownLoadFilesInManifestList(true, true, lblPerc, lblDesc, pbar, lblDescDownload, pbarDownload, lblFileDownl, false);
			if ( !finished.WaitOne(60000) ) {
				Console.WriteLine("update: no end in 60 s");
				return false;
			}
			Console.Write(ClassLog.txt.Text);
			Console.WriteLine("update: " + lblDesc.Text);
			return files > 0 && downloaded == files;
		}

		/// <summary>
		/// Dials the converter (the RAS stand-in reports the link up), sends each command and prints its reply, then
		/// ends the session (LTERM) and hangs up.
		/// </summary>
		private static bool Link(string[] commands)
		{
			RenrorixConsole console = new RenrorixConsole();
			ManualResetEvent connected = new ManualResetEvent(false);
			console.Connected += () => connected.Set();
			console.GetEntry(ClassConnection.enumTipoConn.Ip, "", "Renrorix");
			console.Start();
			if ( !connected.WaitOne(10000) ) {
				Console.WriteLine("link: not connected in 10 s");
				return false;
			}
			Console.WriteLine("link: connected to " + console.IpAdddress);
			bool ok = true;
			for ( int i = 0 ; i < commands.Length ; i++ ) {
				string rx = "";
				bool sent = console.SendRenrorixCmd(commands[i], ref rx);
				Console.WriteLine("> " + commands[i]);
				Console.WriteLine(sent ? rx.TrimEnd() : "(no reply)");
				ok &= sent;
			}
			console.TerminateLink();
			console.DisconnectRas();
			// the hang-up runs on a pool thread: returning before it ends aborts it at exit, into its error box
			for ( int i = 0 ; i < 100 && console.IsConnected ; i++ ) Thread.Sleep(50);
			return ok;
		}
	}
}
