using System;
using DalleRex.CommonData;

namespace Valmebex.Logger.XiLog.Wmr.DB
{
	/// <summary>
	/// The configuration of a WMR logger: its sensor type (<see cref="WmrSensorType.SensorEnum"/>) and its two
	/// channels, A and B (<see cref="XiLogWMRChannelConfig"/>), in <see cref="LoggerConfig.Channels"/>.
	/// </summary>
	public class XiLogWMRLoggerConfig : LoggerConfig
	{
		/// <summary> The sensor type, a <see cref="WmrSensorType.SensorEnum"/> value </summary>
		public int SensorType = (int)WmrSensorType.SensorEnum.SingleChannel;

		/// <summary>
		/// Creates a configuration with channels A and B
		/// </summary>
		public XiLogWMRLoggerConfig()
		{
			Channels.Add(new XiLogWMRChannelConfig(this));
			Channels.Add(new XiLogWMRChannelConfig(this));
		}
	}

	/// <summary>
	/// The configuration of one channel of a WMR logger
	/// </summary>
	public class XiLogWMRChannelConfig : ChannelConfig
	{
		/// <summary> 1 when the channel is flash fired, else 0 </summary>
		public int FlashFire;

		/// <summary>
		/// Creates the configuration of a channel of the logger
		/// </summary>
		public XiLogWMRChannelConfig(XiLogWMRLoggerConfig a_objLogger)
			: base(a_objLogger)
		{
		}
	}
}
