/*
 * Declares the callback signatures used to deliver logger responses. Each takes the sender and one
 * typed argument object, such as the flow total or the current values parsed in this namespace, so
 * a subscriber gets the parsed fields without reading the raw text.
 */
using Valmebex.Logger.XiLog.HW.Args;

namespace Valmebex.Logger.XiLog.HW.Args
{
	#region Response handlers

	public delegate void BlankResponseReceivedHandler( object sender,
		BlankEventArgs e);
	public delegate void LoggerCurrentValuesResponseReceivedHandler( object sender,
		LoggerCurrentValuesArgs e);
	public delegate void DigitalChannelReceivedHandler( object sender,
		DigitalChannelArgs e);
	public delegate void AlarmResponseReceivedHandler( object sender,
		AlarmResponseEventArgs e);
	public delegate void FlashFiringReceivedHandler( object sender,
		FlashFiringEventArgs e);
	public delegate void AnalogueChannelArgsReceivedHandler( object sender,
		AnalogueChannelArgs e);
	public delegate void BatteryFailVoltsResponseReceivedHandler( object sender,
		BatteryFailVoltsResponseEventArgs e);
	public delegate void FlowTotalResponseReceivedHandler( object sender,
		FlowTotalResponseEventArgs e);
	public delegate void AnalogueCountsResponseReceivedEventHandler( object sender,
		AnalogueCountsResponseEventArgs e);
	#endregion // Response handlers
}
