/*
 * Drives the converter console against a simulated converter on port 23, the update download from
 * a local HTTP server, INI reading and writing, the translation table, and the closing of the
 * converter window. Tests that change static settings (the update URLs, the current language) save
 * the old values first and restore them in finally blocks, so later tests see the defaults. The
 * simulator, the server and the temporary folders are likewise stopped or removed in finally, even
 * when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LibConnectionType;
using LibDownloadRenrorix;
using LibM5Display.Ini;
using LibM5Language;
using SelreRel;
using Xunit;
using SimulatedConverter = DeviceSimulator.RenrorixConverter;

namespace DalleRex.Tests
{
	/// <summary>
	/// 015: the converter link (telnet through the RAS stand-in to the simulated converter), the software update
	/// from the stand-in server, the INI reader and the language table.
	/// </summary>
	public class M5LinkTests
	{
		[Fact]
		public void ConverterLink_SendsCommandsAndReadsTheReplies()
		{
			SimulatedConverter sim = new SimulatedConverter();
			// The console connects to the telnet port 23, so the simulator must be listening
			// before console.Start.
			sim.Start(23);
			RenrorixConsole console = new RenrorixConsole();
			try {
				ManualResetEvent connected = new ManualResetEvent(false);
				// The test waits up to 10 s for the Connected event before sending any command.
				console.Connected += () => connected.Set();
				Assert.Equal("Renrorix", console.GetEntry(ClassConnection.enumTipoConn.Ip, "", "Renrorix"));
				console.Start();
				Assert.True(connected.WaitOne(10000));
				Assert.Equal("127.0.0.1", console.IpAdddress);

				// the console's own telnet client: the cyclic reading, decoded as the converter window does
				string rx = "";
				RenrorixConverter.classDataConv data = new RenrorixConverter.classDataConv();
				// SendRenrorixCmd fills rx by reference. DecodeRx then parses that cyclic reply
				// into the data object's fields and sets misOk.
				Assert.True(console.SendRenrorixCmd(data.cmdCiclo, ref rx));
				data.DecodeRx(rx);
				Assert.True(data.misOk);
				Assert.Equal("m3", data.umFRVTU);
				Assert.True(data.FRVTU > 1000);
				Assert.Equal(0, data.numAlarm);

				// the session of the Dut: forcing the coils off stops the flow and raises an alarm
				string dtms = "";
				Assert.True(console.M5Dut.SendAsyncWait("DIAGF=3", ref rx, null, ref dtms));
				Assert.Equal("OK", rx.Trim());
				Assert.True(console.M5Dut.SendAsyncWait("FRVPX?;ALARM?;NOSUCH?", ref rx, null, ref dtms));
				// Three queries on one line get three answers joined by semicolons. The unknown
				// query gets ERR without spoiling the other two.
				Assert.Equal("l/s,0.00;1,Diagnostic mode;ERR", rx.Trim());

				Assert.True(console.TerminateLink());
				console.DisconnectRas();
				// Disconnecting is not immediate, so IsConnected is polled for up to 5 s (100
				// tries × 50 ms).
				for ( int i = 0 ; i < 100 && console.IsConnected ; i++ ) Thread.Sleep(50);
				Assert.False(console.IsConnected);
			} finally {
				// Closes the console's TCP client even when an assertion above has failed.
				console.RenrorixTcp.Close();
				sim.Stop();
			}
		}

		[Fact]
		public void Update_DownloadsTheFilesOfBothManifestsInsideTheDestinationOnly()
		{
			TempFolder dir = new TempFolder("m5link-");
			string server = Path.Combine(dir.Folder, "server"), dest = Path.Combine(dir.Folder, "dest");
			Directory.CreateDirectory(Path.Combine(server, "lang"));
			Directory.CreateDirectory(Path.Combine(server, "FTDI"));
			// Each entry takes three lines: the path, a version and the size in bytes. The sizes
			// 11, 5 and 3 match "hello panel", "ciao!" and "out". The "..\\outside.txt" entry
			// points above the destination.
			File.WriteAllText(Path.Combine(server, "ManifestRenrorix.ini"), "---\r\n\r\n\r\nPanel.exe\r\n1.0.0.7\r\n11\r\nlang\\it.txt\r\n1.0.0.0\r\n5\r\n..\\outside.txt\r\n1.0.0.0\r\n3\r\n");
			File.WriteAllText(Path.Combine(server, "Panel.exe"), "hello panel");
			File.WriteAllText(Path.Combine(server, "lang", "it.txt"), "ciao!");
			File.WriteAllText(Path.Combine(server, "outside.txt"), "out");
			File.WriteAllText(Path.Combine(server, "UpdateRenrorix.exe"), "uploader");
			File.WriteAllText(Path.Combine(server, "FTDI", "ManifestFtdi.ini"), "ftdibus.inf\r\n2.12.36\r\n4\r\n");
			File.WriteAllText(Path.Combine(server, "FTDI", "ftdibus.inf"), "inf!");

			// Binding to port 0 lets the system pick a free port. The listener is stopped again so
			// the update server can bind that port.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			UpdateServer.Server http = new UpdateServer.Server();
			http.Start(server, port);
			string pathRenrorix = ClassHTTP.ConnParams.FtpPath_Renrorix, pathFtdi = ClassHTTP.ConnParams.FtpPath_FTDI;
			// The static download URLs are pointed at the local server and restored in finally.
			ClassHTTP.ConnParams.FtpPath_Renrorix = "http://127.0.0.1:" + port + "/";
			ClassHTTP.ConnParams.FtpPath_FTDI = "http://127.0.0.1:" + port + "/FTDI/";
			try {
				ClassUpdate update = new ClassUpdate(dest);
				ManualResetEvent finished = new ManualResetEvent(false);
				int files = -1, downloaded = -1;
				update.DownLoadFilesListFinish += (n, cnt) => { files = n; downloaded = cnt; finished.Set(); };
				Label lblDesc = new Label();
				update.StartDownLoadFilesInManifestList(true, true, new Label(), lblDesc, new SmoothProgressBar.SmoothProgressBar(), new Label(), new SmoothProgressBar.SmoothProgressBar(), new Label(), false);
				Assert.True(finished.WaitOne(30000));

				// Four files are listed across both manifests. Only three are downloaded because
				// the ".." entry is skipped. UpdateRenrorix.exe is fetched but is not in this
				// count.
				Assert.Equal(4, files);
				Assert.Equal(3, downloaded);
				Assert.Equal("Downloaded 3 of 4 files.", lblDesc.Text);
				Assert.Equal("uploader", File.ReadAllText(Path.Combine(dest, "UpdateRenrorix.exe")));
				Assert.Equal("hello panel", File.ReadAllText(Path.Combine(dest, "Panel.exe")));
				Assert.Equal("ciao!", File.ReadAllText(Path.Combine(dest, "lang", "it.txt")));
				Assert.Equal("inf!", File.ReadAllText(Path.Combine(dest, "FTDI", "ftdibus.inf")));
				// Following the ".." path would put outside.txt in the parent of dest, which is
				// the temporary root checked here.
				Assert.False(File.Exists(Path.Combine(dir.Folder, "outside.txt")));
			} finally {
				ClassHTTP.ConnParams.FtpPath_Renrorix = pathRenrorix;
				ClassHTTP.ConnParams.FtpPath_FTDI = pathFtdi;
				http.Stop();
				dir.Dispose();
			}
		}

		[Fact]
		public void IniFile_ReadsAndWritesAValue()
		{
			// GetTempFileName creates an empty file, which is then overwritten with a single
			// [Link] section.
			string file = Path.GetTempFileName();
			try {
				File.WriteAllText(file, "[Link]\r\nPort=23\r\n");
				IniFile ini = new IniFile(file);
				Assert.Equal("23", ini.IniReadValue("Link", "Port"));
				ini.IniWriteValue("Link", "Entry", "Renrorix");
				Assert.Equal("Renrorix", ini.IniReadValue("Link", "Entry"));
			} finally {
				File.Delete(file);
			}
		}

		[Fact]
		public void LanguageTable_GivesTheUpdateWindowItsTexts()
		{
			// The language is static, so it is saved here and put back in finally.
			ClassLingua.enumLingua language = ClassLingua.Language;
			try {
				Assert.True(ClassLingua.LoadTable());
				ClassLingua.Language = ClassLingua.enumLingua.Chinese;
				Assert.Equal("关闭", ClassLingua.GetTraduction("#DialogUpdate", "btnClose"));
				ClassLingua.Language = ClassLingua.enumLingua.English;
				using ( DialogUpdate dlg = new DialogUpdate(new ClassUpdate("/tmp/renrorix")) ) {
					Assert.Equal("Software update", dlg.Text);
					Assert.Equal("Download", dlg.Controls["btnDownload"].Text);
					// The title text carries the destination folder given to ClassUpdate.
					Assert.Equal("Download of the converter software into /tmp/renrorix", dlg.Controls["lblTitle"].Text);
				}
			} finally {
				ClassLingua.Language = language;
			}
		}

		[Fact]
		public void ConverterWindow_ClosesWhenNoLinkWasStarted()
		{
			using ( Form form = new Form() ) {
				// Every display argument is null and no link is ever started, yet the window must
				// still be able to close.
				RenrorixConverter conv = new RenrorixConverter(null, null, null, null, null, null, null, null, null, null, form, new ClassConnection());
				form.FormClosing += conv.FormClosing;
				form.Show();
				form.Close();
				// Pumps messages for up to 10 s (400 × 25 ms), so that a close the FormClosing
				// handler defers can still finish.
				for ( int i = 0 ; i < 400 && !form.IsDisposed ; i++ ) {
					Application.DoEvents();
					Thread.Sleep(25);
				}
				Assert.True(form.IsDisposed);
			}
		}
	}
}
