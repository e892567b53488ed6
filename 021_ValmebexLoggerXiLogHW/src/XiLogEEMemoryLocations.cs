/*
 * Names fixed addresses in the logger's EEPROM, from the serial number to battery thresholds,
 * input gains and offsets, and internal transducer settings. Each member's numeric value is the
 * address where that data is kept.
 */
namespace Valmebex.Logger.XiLog.HW
{
	/// <summary>
	/// Locations of data in the Logger EEPROM
	/// </summary>
	public enum XiLogEEMemoryLocations
	{
		LoggerSerialNumber = 0x160,
		HardwareBuildOptions = 0x21,
		ClockCorrectionCoefficientLocation = 0x12,
		MainBatteryDisconnected = 0x25,
		NineVBattAdAlarm = 0x1a0,
		NineVBattAdFull = 0x1a2,
		ThreePoint6VBattAdAlarm = 0x19c,
		ThreePoint6VBattAdFull = 0x1a4,
		InstrumentationAmpSensitivity = 0x1aa,
		VoltageInputGain = 0x1ac,
		VoltageInputImpedance = 0x1ae,
		VoltageInputOffset = 0x1b0,
		CurrentInputGain = 0x1b2,
		CurrentInputOffset = 0x1b6,
		InternalTransducerSpan = 0x1bb,
		InternalTransducerSensitivity = 0x1bd,
		InternalTransducerNonLinearity = 0x1c4
	}
}
