/*
 * Holds a fixed table of sixteen board descriptors, each flagging which of two microcontrollers
 * the board carries, and maps a board index to a microOnBoard value by reading those flags.
 */
using Microsoft.VisualBasic.CompilerServices;

namespace M5FlashLib
{
    public static class Board
    {
        /// <summary>
        /// Check_micro_board tests only the values 1 and 0 in these flags.
        /// </summary>
        public struct Board_desc
        {
            public string Product;
            public byte RX21A;
            public byte RX64M;

            public Board_desc(string aProduct, byte aRX21A, byte aRX64M)
            {
                Product = aProduct;
                RX21A   = aRX21A;
                RX64M   = aRX64M;
            }
        }

        public static byte BoardConnected = 0b1111;

        public const byte MICRO_MAX_NUM = 2;

        /// <summary>
        /// Indexed by board number 0 to 15; entries 8 to 15 have both flags 0.
        /// </summary>
        public static Board_desc[] board_connect = new Board_desc[16] {
            new Board_desc("MV110-HW00", 1, 0),
            new Board_desc("MV252-HW01", 1, 0),
            new Board_desc("MV210-HW02", 1, 1),
            new Board_desc("MV800-HW03", 1, 0),
            new Board_desc("MV801-HW04", 1, 0),
            new Board_desc("MV255-HW05", 1, 1),
            new Board_desc("MV810-HW06", 1, 0),
            new Board_desc("MV311-HW07", 0, 1),
            new Board_desc("UNKWN-HW08", 0, 0),
            new Board_desc("UNKWN-HW09", 0, 0),
            new Board_desc("UNKWN-HW10", 0, 0),
            new Board_desc("UNKWN-HW11", 0, 0),
            new Board_desc("UNKWN-HW12", 0, 0),
            new Board_desc("UNKWN-HW13", 0, 0),
            new Board_desc("UNKWN-HW14", 0, 0),
            new Board_desc("UNKWN-HW15", 0, 0)
        };

        /// <summary>
        /// Entries 0 and 1 line up with the EnumMicroType values RX21A and RX64M.
        /// </summary>
        public static string[] micro_str = { "RX21A", "RX64M", "ERROR" };

        public static microOnBoard Check_micro_board(object board)
        {
            // The board argument is converted to an index with Conversions.ToInteger each time it
            // is used, and an index outside 0 to 15 throws. For example, index 7 has RX21A 0 and
            // RX64M 1, giving RX64M_ONLY.
            if (board_connect[Conversions.ToInteger(board)].RX21A == 1 & board_connect[Conversions.ToInteger(board)].RX64M == 0)
                return microOnBoard.RX21A_ONLY;
            else if (board_connect[Conversions.ToInteger(board)].RX21A == 0 & board_connect[Conversions.ToInteger(board)].RX64M == 1)
                return microOnBoard.RX64M_ONLY;
            else if (board_connect[Conversions.ToInteger(board)].RX21A == 1 & board_connect[Conversions.ToInteger(board)].RX64M == 1)
                return microOnBoard.RX21A_AND_RX64M;

            // Reached when both flags are 0, as for entries 8 to 15, so those boards report
            // RX21A_ONLY.
            return microOnBoard.RX21A_ONLY;
        }

        public enum EnumMicroType : byte
        {
            RX21A,
            RX64M
        }

        public enum microOnBoard : byte
        {
            RX21A_ONLY,
            RX64M_ONLY,
            RX21A_AND_RX64M
        }
    }
}
