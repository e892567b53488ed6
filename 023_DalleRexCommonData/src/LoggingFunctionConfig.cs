using System;

namespace DalleRex.CommonData
{
	/// <summary>
	/// A logging function a channel of the logger at a site declares: what its readings are, in which units, and how
	/// often they come.
	/// </summary>
	public class LoggingFunctionConfig
	{
		//----------------------------------------------------------------
		public ReadingsType ReadingsType = new ReadingsType(ReadingsTypeEnum.None);
		public DataUnitsType DataUnits = new DataUnitsType();
		public TimeSpan DataInterval = TimeSpan.Zero;
		private ChannelConfig m_objChannel;

		//----------------------------------------------------------------
		public LoggingFunctionConfig(ChannelConfig a_objChannel)
		{
			m_objChannel = a_objChannel;
		}

		//----------------------------------------------------------------
		/// <summary>The channel that declares the logging function.</summary>
		public ChannelConfig Channel
		{
			get { return m_objChannel; }
		}
	}
}
