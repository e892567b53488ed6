/*
 * Delegate signatures pairing a sender object with one of the three matching event argument types.
 */
namespace DalleRex.GapFill
{
	public delegate void AutoGapSettingsEventHandler(object obj, AutoGapSettingsEventArgs args);
	public delegate void AutoGapSettingsListEventHandler(object obj, AutoGapSettingsListEventArgs args);
	public delegate void BooleanEventHandler(object obj, BooleanEventArgs args);
}
