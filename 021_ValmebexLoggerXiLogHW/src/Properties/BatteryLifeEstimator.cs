using System;

using Valmebex.Logger.XiLog.HW;
using Valmebex.Logger.XiLog.HW.Utilities;

namespace Valmebex.Logger.XiLog.HW.Properties
{
    /// <summary>
    /// Estimates battery life from the modem standby days and window, capped at five years.
    /// </summary>
    public class BatteryLifeEstimator
    {
        /// <summary>
        /// The battery pack capacity for the 13.2 Ah battery pack.
        /// </summary>
        private const double BatteryPackCapacity = 13.2 * 1000; // 13.2 Ah

        /// <summary>
        /// The average battery current for the logger is 120.8600006103516 mA, 
        /// which was measured using the logger test system.
        /// </summary>
        private const double LoggerCurrent = 120.8600006103516;

        /// <summary>
        /// The off mode current of the GSM modem for a GPRS logger configurations is 0 mA (zero mill amps), 
        /// which was measured using the logger test system.
        /// </summary>
        private const double ModemOffModeCurrent = 0;

        /// <summary>
        /// The standby mode current of the GSM modem for a GPRS logger configurations is 3.5 mA, 
        /// which was measured using the logger test system.
        /// </summary>
        private const double ModemStandbyModeCurrent = 3.5;

        /// <summary>
        /// The transmit mode current of the GSM modem for a GPRS logger configurations is 300 mA, 
        /// which was measured using the logger test system.
        /// </summary>
        private const double ModemTransmitModeCurrent = 300;

        /// <summary>
        /// The supply efficiency for GSM in standby mode is 78% (i.e) 0.78.
        /// </summary>
        private const double SupplyEfficiencyStandbyMode = 78;

        /// <summary>
        /// The supply efficiency for GSM in transmit mode is 85% (i.e) 0.85.
        /// </summary>
        private const double SupplyEfficiencyTransmitMode = 85;

        /// <summary>
        /// The nominal battery voltage of the battery pack is 7.2V.
        /// </summary>
        private const double BatteryVoltage = 7.2;

        /// <summary>
        /// The nominal GSM modem voltage is 4.2V.
        /// </summary>
        private const double ModemVoltage = 4.2;

        /// <summary>
        /// The battery current in off mode is calculated using the following equation:
        /// Battery Current (Off Mode) (A) = (Modem Current (mA) + Logger Current (mA)) / 1000.
        /// </summary>
        private const double BatteryCurrentOffMode = (ModemOffModeCurrent + LoggerCurrent) / 1000.0;

        /// <summary>
        /// The battery current in standby mode is calculated using the following equation:
        /// Battery Current (Standby Mode) =
        /// (Modem Current (mA) / Supply Efficiency (Standby Mode) (%)) * (Modem Voltage (V) / Battery Voltage) (V) + Battery Current (Off Mode).
        /// </summary>
        private const double BatteryCurrentStandbyMode = (ModemStandbyModeCurrent / (SupplyEfficiencyStandbyMode / 100.0)) * (ModemVoltage / BatteryVoltage) + BatteryCurrentOffMode;

        /// <summary>
        /// The battery current in transmit mode is calculated using the following equation:
        /// Battery Current (Transmit Mode) =
        /// (Modem Current (mA) / Supply Efficiency (Transmit Mode) (%)) * (Modem Voltage (V) / Battery Voltage) (V) + Battery Current (Off Mode).
        /// </summary>
        private const double BatteryCurrentTransmitMode = (ModemTransmitModeCurrent / (SupplyEfficiencyTransmitMode / 100.0)) * (ModemVoltage / BatteryVoltage) + BatteryCurrentOffMode;

        /// <summary>
        /// The transmit mode duty cycle is calculated using the following equation:
        /// Transmit Mode Duty Cycle = 1 / (Transmit Mode Duration (Minutes) * 24 * 60) =
        /// 1 / (1 * 24 * 60) (i.e) 0.0006944444444444445.
        /// </summary>
        private const double ModemTransmitModeDutyCycle = (1 / (1.0 * 24 * 60));

        /// <summary>
        /// The average GSM battery current in transmit mode is calculated using the following equation:
        /// Average GSM Current (Transmit Mode) = Battery Current (Transmit Mode) * ModemTransmitModeDutyCycle =
        /// 206.0032129417868 * 0.0006944444444444445 (i.e) 0.1430577867651297.
        /// </summary>
        private const double AverageBatteryCurrentTransmitMode = BatteryCurrentTransmitMode * ModemTransmitModeDutyCycle;

        /// <summary>
        /// The maximum life (i.e) 5 years (un-used, standby and disconnected) in number of days.
        /// </summary>
        private const int MaxLifeDays = 365 * 5; // 5 years

        /// <summary>
        /// The maximum life (i.e) 5 years (un-used, standby and disconnected) in number of seconds.
        /// </summary>
        private const long MaxLife = (MaxLifeDays * 24L * 60) * 60;

        /// <summary>
        /// Creates an instance of the BatteryLifeEstimator class.
        /// </summary>
        public BatteryLifeEstimator()
        {
        }

        /// <summary>
        /// Calculates the estimated battery life for the specified logger properties.
        /// </summary>
        /// <param name="props">The logger properties.</param>
        /// <returns>A time span containing the battery life.</returns>
        public TimeSpan CalculateBatteryLife(XiLogProperties props)
        {
            // With no standby days the modem is treated as always off, so the five-year maximum is
            // returned.
            int standbyModeDaysCount = GetStandbyModeDaysCount(props);
            if (standbyModeDaysCount == 0)
                return new TimeSpan(MaxLifeDays, 0, 0, 0, 0); // 5 years (un-used, standby and disconnected).

            double batteryCurrent = 0.0;
            double numberOfWeeks = 0.0;

            TimeSpan start = new TimeSpan(0, props.Standby.Start.Hour, props.Standby.Start.Minute, props.Standby.Start.Second, 0);
            TimeSpan end = new TimeSpan(0, props.Standby.End.Hour, props.Standby.End.Minute, props.Standby.End.Second, 0);

            long transmissionModeDurationInSeconds = 0;

            // The window runs from start to end, so 22:00 to 02:00 counts as the 4 hours across
            // midnight.
            if (start < end)
                transmissionModeDurationInSeconds = (long)end.Subtract(start).TotalSeconds;
            else if (end < start)
                transmissionModeDurationInSeconds = (long)TimeSpan.FromDays(1).Subtract(start.Subtract(end)).TotalSeconds;

            // Days per week as a fraction, for example 5 days gives 5 / 7, about 0.714.
            numberOfWeeks = standbyModeDaysCount / 7f;
            // Battery Life = Battery Pack Capacity (mAH) / (Battery Current (Off Mode) (A) + (No. of Standby Mode Days in Week) * (Standby Duration in Seconds) * (die) + Average GSM Current (Transmit Mode) (A))
            batteryCurrent = BatteryCurrentOffMode;
            const int HoursPerDay = 24;
            // Adds the extra standby current, weighted by the fraction of the day in the window
            // and by numberOfWeeks; for example 5 days with a 12-hour window adds 0.714 * 0.5 *
            // (standby - off).
            batteryCurrent += (numberOfWeeks * (transmissionModeDurationInSeconds / (HoursPerDay * 60f * 60f)) * (BatteryCurrentStandbyMode - BatteryCurrentOffMode));
            // Adds the daily one-minute transmit burst and subtracts standby plus off current for
            // that same minute.
            batteryCurrent += AverageBatteryCurrentTransmitMode - (BatteryCurrentStandbyMode + BatteryCurrentOffMode) * ModemTransmitModeDutyCycle;

            // Capacity is in mAh, so multiplying by 3600 gives mA seconds, and dividing by the
            // current gives seconds.
            long lifeSeconds = (long)(BatteryPackCapacity * 60 * 60 / batteryCurrent);
            // Results above five years are capped at the same value returned when there are no
            // standby days.
            if (lifeSeconds > MaxLife)
                return new TimeSpan(MaxLifeDays, 0, 0, 0, 0);

            // Truncates to whole minutes; TimeSpan normalises minutes above 59 into hours and
            // days.
            int lifeMinutesRounded = (int)(lifeSeconds / 60.0);

            return new TimeSpan(0, 0, lifeMinutesRounded, 0, 0);
        }

        /// <summary>
        /// Counts the standby days that are set, from 0 to 7.
        /// </summary>
        private int GetStandbyModeDaysCount(XiLogProperties props)
        {
            int count = 0;

            if (props.Standby.Days.Monday)
                count++;

            if (props.Standby.Days.Tuesday)
                count++;

            if (props.Standby.Days.Wednesday)
                count++;

            if (props.Standby.Days.Thursday)
                count++;

            if (props.Standby.Days.Friday)
                count++;

            if (props.Standby.Days.Saturday)
                count++;

            if (props.Standby.Days.Sunday)
                count++;

            return count;
        }
    }
}
