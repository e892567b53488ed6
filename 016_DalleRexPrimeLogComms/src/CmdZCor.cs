/*
 * A read-only command with no set command byte, whose good read reply yields one signed 16-bit
 * analogue reading.
 */
using System;

namespace DalleRex.PrimeLogComms
{
    public class CmdZCor : Command
    {
        short m_intAnalogReading;
        public short AnalogReading
        {
            get { return m_intAnalogReading; }

            set { m_intAnalogReading = value; }
        }

        public CmdZCor()
            : base(CommandByte.Read_Analogue_Pressure_And_Zero_Correction,
            CommandByte.No_Command)
        {
        }
        public override RxTx.LoggerResponse Decode(byte[] receivebuffer,
            bool blnRead)
        {
			RxTx.LoggerResponse resp = base.Decode(receivebuffer, blnRead);
            if (resp == RxTx.LoggerResponse.SER_GOOD_REPLY & blnRead)
            {
                // Takes bytes 3 and 4 of the reply in the host byte order, so the reply needs at
                // least 5 bytes.
                m_intAnalogReading = BitConverter.ToInt16(receivebuffer, 3);
            }
            return (resp);
        }
    }
}
