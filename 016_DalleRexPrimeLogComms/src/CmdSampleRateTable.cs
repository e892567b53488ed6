/*
 * Sends the logger a flow sample-rate table made of three eight-entry arrays: the rates first,
 * then the other two tables, with each value written as a 16-bit number.
 */
using System;

namespace DalleRex.PrimeLogComms
{
    public class CmdSampleRateTable:Command
    {
         uint[] m_untRate = {64, 128, 256, 512, 768, 1024, 2048, 4096};
         uint[] m_untMaxf = {8, 16, 32, 64, 128, 256, 32767,32767};
         uint[] m_untMinf = {0, 7, 15, 31, 62, 125, 250,32767};

        /// <summary>
        /// An array shorter than eight entries makes SetCommand throw IndexOutOfRangeException, and
        /// entries beyond eight are ignored.
        /// </summary>
        public uint[] SampleRate
        {
            get { return m_untRate; }
            set { m_untRate = value; }
        }

        

        public CmdSampleRateTable()
            : base(CommandByte.Read_Flow_Sample_Rate_Table,CommandByte.Set_Flow_Sample_Rate_Table)
        {
            setcommandLength = 51;
        }
        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            int i;
            int inx = 4;
            for (i = 0; i < 8; i++)
            {
                // Convert.ToUInt16 throws OverflowException for any entry above 65535.
                UIntToByte(ref inx, Convert.ToUInt16(m_untRate[i]));

            }
             for (i = 0; i < 8; i++)
            {
                UIntToByte(ref inx, Convert.ToUInt16(m_untMaxf[i]));

            }
             for (i = 0; i < 8; i++)
            {
                UIntToByte(ref inx, Convert.ToUInt16(m_untMinf[i]));

            }
            return base.SetCommand(commandAdd);

        }

        
    }
}
