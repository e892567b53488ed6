using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DalleRex.Tests
{
	/// <summary>Waits of the tests that keep the window messages going.</summary>
	internal static class TestSupport
	{
		/// <summary>Runs the window's messages until the condition holds; fails after the time-out.</summary>
		public static void WaitFor(Func<bool> a_objCondition, string a_sWhat = "the condition", int a_nMilliseconds = 15000)
		{
			Stopwatch objWatch = Stopwatch.StartNew();
			while (!a_objCondition())
			{
				Assert.True(objWatch.ElapsedMilliseconds < a_nMilliseconds, "timed out waiting for " + a_sWhat);
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>Runs the window's messages for the time.</summary>
		public static void Pump(int a_nMilliseconds)
		{
			Stopwatch objWatch = Stopwatch.StartNew();
			WaitFor(() => objWatch.ElapsedMilliseconds >= a_nMilliseconds);
		}
	}

	/// <summary>A folder of its own under the temp folder, deleted with what it holds at Dispose.</summary>
	internal sealed class TempFolder : IDisposable
	{
		public readonly string Folder;

		public TempFolder(string a_sPrefix, bool a_bCreate = false)
		{
			Folder = Path.Combine(Path.GetTempPath(), a_sPrefix + Guid.NewGuid().ToString("N"));
			if (a_bCreate)
			{
				Directory.CreateDirectory(Folder);
			}
		}

		public void Dispose()
		{
			if (Directory.Exists(Folder))
			{
				Directory.Delete(Folder, true);
			}
		}
	}

	/// <summary>DALLEREX_CONFIG set to a settings file of the test (written if text is given); Dispose puts the old value back.</summary>
	internal sealed class TempSettings : IDisposable
	{
		private readonly string m_sPrevious = Environment.GetEnvironmentVariable("DALLEREX_CONFIG");
		public readonly string File;

		public TempSettings(string a_sFile, string a_sText = null)
		{
			File = a_sFile;
			if (a_sText != null)
			{
				System.IO.File.WriteAllText(File, a_sText);
			}
			Environment.SetEnvironmentVariable("DALLEREX_CONFIG", File);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("DALLEREX_CONFIG", m_sPrevious);
		}
	}

	/// <summary>A socat pty pair linked to two paths; Dispose ends socat, which closes both lines.</summary>
	internal sealed class PtyPair : IDisposable
	{
		public readonly string Host, Device;
		private readonly Process m_objSocat;

		public PtyPair(string a_sHost, string a_sDevice)
		{
			Host = a_sHost;
			Device = a_sDevice;
			m_objSocat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", Host, Device)) { UseShellExecute = false });
			Stopwatch objWatch = Stopwatch.StartNew();
			while (!(System.IO.File.Exists(Host) && System.IO.File.Exists(Device)) && objWatch.ElapsedMilliseconds < 5000) Thread.Sleep(20);
		}

		public void Dispose()
		{
			if (!m_objSocat.HasExited) m_objSocat.Kill();
			m_objSocat.WaitForExit(5000);
		}
	}

	/// <summary>
	/// A simulated device served in this process on the device end of a pty pair in the folder; the host end is COMn
	/// (DALLEREX_COMn, read by the kernel32 stand-in) unless the port is 0.
	/// </summary>
	internal sealed class DeviceLine : IDisposable
	{
		public readonly PtyPair Pair;
		private readonly DeviceSimulator.PtyPort m_objPort;
		private readonly Thread m_objThread;

		public DeviceLine(string a_sFolder, int a_nPort, Action<Stream, Stream> a_objServe)
		{
			Pair = new PtyPair(Path.Combine(a_sFolder, "pc"), Path.Combine(a_sFolder, "device"));
			if (a_nPort != 0)
			{
				Environment.SetEnvironmentVariable("DALLEREX_COM" + a_nPort, Pair.Host);
			}
			m_objPort = new DeviceSimulator.PtyPort(Pair.Device);
			m_objThread = new Thread(() => a_objServe(m_objPort.Input, m_objPort.Output)) { IsBackground = true };
			m_objThread.Start();
		}

		public void Dispose()
		{
			Pair.Dispose();
			m_objThread.Join(5000);
			m_objPort.Dispose();
		}
	}
}
