// Stand-in for the HTTP update server of the converter software (015's LibDownloadRenrorix): serves the files of a
// folder (ManifestRenrorix.ini, UpdateRenrorix.exe, FTDI/ManifestFtdi.ini and the files the manifests list) at
// http://127.0.0.1:<port>/<path>; a missing file is 404. The program's settings PathRenrorix / PathFTDI point at it.
//   mono UpdateServer.exe <folder> <port>
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace UpdateServer
{
	public class Server
	{
		private readonly HttpListener m_objListener = new HttpListener();
		private string m_sFolder;

		/// <summary>Starts serving the folder on 127.0.0.1:port and returns at once.</summary>
		public void Start(string a_sFolder, int a_iPort)
		{
			m_sFolder = Path.GetFullPath(a_sFolder);
			m_objListener.Prefixes.Add("http://127.0.0.1:" + a_iPort + "/");
			m_objListener.Start();
			new Thread(Serve) { IsBackground = true, Name = "UpdateServer" }.Start();
		}

		public void Stop()
		{
			m_objListener.Close();
		}

		private void Serve()
		{
			while (true)
			{
				HttpListenerContext objContext;
				try
				{
					objContext = m_objListener.GetContext();
				}
				catch (Exception)
				{
					return;		// stopped
				}
				try
				{
					Answer(objContext);
				}
				catch (Exception)
				{
					// the client went away
				}
			}
		}

		/// <summary>Sends the file the path names (only inside the folder), else 404.</summary>
		private void Answer(HttpListenerContext a_objContext)
		{
			string sRelative = Uri.UnescapeDataString(a_objContext.Request.Url.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
			string sFile = Path.GetFullPath(Path.Combine(m_sFolder, sRelative));
			HttpListenerResponse objResponse = a_objContext.Response;
			if (!sFile.StartsWith(m_sFolder + Path.DirectorySeparatorChar) || !File.Exists(sFile) || a_objContext.Request.HttpMethod != "GET")
			{
				objResponse.StatusCode = 404;
				objResponse.Close();
				return;
			}
			byte[] byData = File.ReadAllBytes(sFile);
			objResponse.ContentType = "application/octet-stream";
			objResponse.ContentLength64 = byData.Length;
			objResponse.OutputStream.Write(byData, 0, byData.Length);
			objResponse.Close();
		}
	}

	public static class Program
	{
		public static int Main(string[] a_sArgs)
		{
			int iPort;
			if (a_sArgs.Length < 2 || !Directory.Exists(a_sArgs[0]) || !int.TryParse(a_sArgs[1], out iPort))
			{
				Console.Error.WriteLine("usage: UpdateServer <folder> <port>");
				return 2;
			}
			Server objServer = new Server();
			objServer.Start(a_sArgs[0], iPort);
			Console.WriteLine("UpdateServer: " + a_sArgs[0] + " at http://127.0.0.1:" + iPort + "/");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
