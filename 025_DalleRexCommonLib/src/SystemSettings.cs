using System;
using Valmebex.Utilities;

namespace DalleRex.CommonLib
{
	/// <summary>
	/// Settings of the whole program: which application the program runs as (settings file DalleRex/Application).
	/// </summary>
	public class SystemSettings
	{
		//----------------------------------------------------------------
		/// <summary>The applications the program can run as.</summary>
		public enum AppType
		{
			/// <summary>The desktop program.</summary>
			DalleRex,
			/// <summary>The server that keeps the XiLog sites for its clients.</summary>
			XiLogServer,
			/// <summary>The monitor that sends and takes the XiLog SMS.</summary>
			XiLogMonitor
		}

		//----------------------------------------------------------------
		private static readonly SystemSettings m_objInstance = new SystemSettings();

		//----------------------------------------------------------------
		public static SystemSettings Instance
		{
			get { return m_objInstance; }
		}

		//----------------------------------------------------------------
		/// <summary>The application set in the settings file; the desktop program when none (or an unknown one) is set.</summary>
		public AppType Application
		{
			get
			{
				string sApplication = new ConfigFile().GetString("DalleRex", "Application", AppType.DalleRex.ToString());
				foreach (AppType eType in Enum.GetValues(typeof(AppType)))
				{
					if (string.Equals(eType.ToString(), sApplication, StringComparison.OrdinalIgnoreCase))
					{
						return eType;
					}
				}
				return AppType.DalleRex;
			}
		}
	}
}
