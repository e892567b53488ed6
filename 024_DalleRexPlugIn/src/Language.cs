using System;
using System.Resources;

namespace DalleRex.PlugIn
{
	/// <summary>
	/// The strings that the host and its plug-ins share (DalleRex.PlugIn.Language resources).
	/// </summary>
	public class Language
	{
		//----------------------------------------------------------------
		private static readonly ResourceManager m_objResourceManager = new ResourceManager("DalleRex.PlugIn.Language", typeof(Language).Assembly);

		//----------------------------------------------------------------
		public static string srValmebexDataManager { get { return m_objResourceManager.GetString("srValmebexDataManager"); } }
		public static string srSettings { get { return m_objResourceManager.GetString("srSettings"); } }
	}
}
