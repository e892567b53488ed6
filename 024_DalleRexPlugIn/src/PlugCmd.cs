using System;

namespace DalleRex.PlugIn
{
	/// <summary>
	/// A command sent through the host (IHostBI.Execute) to a plug-in, to the database or to every plug-in.
	/// </summary>
	public class PlugCmd
	{
		//----------------------------------------------------------------
		private object m_objSource;
		private string m_sTarget;
		private string m_sCmd;
		private object m_objArgIn;
		private object m_objArgOut;

		//----------------------------------------------------------------
		/// <param name="a_objSource">the sender</param>
		/// <param name="a_sTarget">a PlugID, "DataBase", or "" for every plug-in</param>
		/// <param name="a_sCmd">the command</param>
		/// <param name="a_objArgIn">its argument</param>
		public PlugCmd(object a_objSource, string a_sTarget, string a_sCmd, object a_objArgIn)
		{
			m_objSource = a_objSource;
			m_sTarget = a_sTarget;
			m_sCmd = a_sCmd;
			m_objArgIn = a_objArgIn;
		}

		//----------------------------------------------------------------
		public object Source { get { return m_objSource; } }
		public string Target { get { return m_sTarget; } }
		public string Cmd { get { return m_sCmd; } }
		public object ArgIn { get { return m_objArgIn; } set { m_objArgIn = value; } }
		public object ArgOut { get { return m_objArgOut; } set { m_objArgOut = value; } }
	}
}
