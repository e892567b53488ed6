/*
 * Supplies the commands sent to the meter: starting slave mode is a text line, while ending it,
 * fetching stored data and clearing it are single bytes taken from the Command enum.
 */
using System;

namespace Valmebex.Meters.PrimeFlo
{
    public static class PrimeFloCommands
    {
        #region Enums

        public enum Command : byte { FLUXV3 = 0, ReceiveStoredData = 141, ClearStoredData = 199, EndSlaveMode = 100 }

        #endregion

        public static string StartSlaveMode()
        {
            // Formats the enum name rather than its value, so the result is "FLUXV3" followed by
            // CR LF.
            return string.Format("{0}\r\n", Command.FLUXV3);
        }

        public static Byte EndSlaveMode()
        {
            return (byte)Command.EndSlaveMode;
        }

        public static Byte ReceiveStoredData()
        {
            return (byte)Command.ReceiveStoredData;
        }

        public static Byte ClearStoredData()
        {
            return (byte)Command.ClearStoredData;
        }

    }
}
