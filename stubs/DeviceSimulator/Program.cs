// Stand-in: the simulated devices that the program talks to over serial ports (loggers, meters, probes, boards).
// Each device is one class implementing ISimulatedDevice; socat links a pseudo-terminal pair, the program opens one
// end and the simulator the other:
//   socat -d -d pty,raw,echo=0,link=/tmp/ttyDalleRex0 pty,raw,echo=0,link=/tmp/ttyDevice0 &
//   mono DeviceSimulator.exe <DeviceClassName> /tmp/ttyDevice0 [options]
// A device reached over the network (RenrorixConverter) takes a TCP port on 127.0.0.1 instead of the tty path.
using System;
using System.Reflection;

namespace DeviceSimulator
{
	/// <summary>A simulated device: it keeps its own state and answers what it is sent on its port.</summary>
	public interface ISimulatedDevice
	{
		/// <summary>Serves the port (a tty path) until the port closes.</summary>
		void Run(string a_sPortPath, string[] a_sOptions);
	}

	public static class Program
	{
		public static int Main(string[] a_sArgs)
		{
			if (a_sArgs.Length >= 2)
			{
				foreach (Type objType in Assembly.GetExecutingAssembly().GetTypes())
				{
					if (typeof(ISimulatedDevice).IsAssignableFrom(objType) && !objType.IsInterface && string.Equals(objType.Name, a_sArgs[0], StringComparison.OrdinalIgnoreCase))
					{
						string[] sOptions = new string[a_sArgs.Length - 2];
						Array.Copy(a_sArgs, 2, sOptions, 0, sOptions.Length);
						((ISimulatedDevice)Activator.CreateInstance(objType)).Run(a_sArgs[1], sOptions);
						return 0;
					}
				}
			}
			Console.Error.WriteLine("usage: DeviceSimulator <device> <tty path> [options]; devices:");
			foreach (Type objType in Assembly.GetExecutingAssembly().GetTypes())
			{
				if (typeof(ISimulatedDevice).IsAssignableFrom(objType) && !objType.IsInterface)
				{
					Console.Error.WriteLine("  " + objType.Name);
				}
			}
			return 1;
		}
	}
}
