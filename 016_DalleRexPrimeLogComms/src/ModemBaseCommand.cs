/*
 * Shared handling for commands that carry one zero-terminated modem text of up to 80 bytes.
 * SetCommand sends the text through its terminator, and Decode copies a reply's text back into the
 * same buffer.
 */
using System;

namespace DalleRex.PrimeLogComms
{
    public class ModemBaseCommand : Command
    {
        internal const int m_intCmdModemStringMax = 80;
        internal byte[] textbuffer = new byte[m_intCmdModemStringMax];

        public byte[] Text
        {
            get { return textbuffer; }
        }

public ModemBaseCommand(CommandByte read, CommandByte set):
            base(read, set)
        {
            for (int i = 0; i < m_intCmdModemStringMax; ++i)
            {
                this.textbuffer[i] = 0;
            }
        }
        internal override byte[] SetCommand(CmdAddress commandAdd)
        {
            int inx = 4;
            int index=0;
            while (index < textbuffer.Length && textbuffer[index++] != 0);
            byte[] tmptxt = new byte[index];
            Array.Copy(textbuffer, tmptxt, index);
            CopyTo(tmptxt, inx);
            setcommandLength = inx + tmptxt.Length;
            return base.SetCommand(commandAdd);
        }
        public override RxTx.LoggerResponse Decode(byte[] receivebuffer, bool blnRead)
        {
			RxTx.LoggerResponse resp = base.Decode(receivebuffer, blnRead);
            if (resp == RxTx.LoggerResponse.SER_GOOD_REPLY & blnRead)
            {
                int inx = 3;
                int index = 0;
                byte t;
                do
                {
                    t = (inx < receivebuffer.Length) ? receivebuffer[inx++] : (byte)0;
                    // Position 79 is always forced to zero, so the buffer stays terminated and a
                    // long reply cannot overrun it. Bytes past the reply's end read as zero.
                    if (index == textbuffer.Length - 1)
                    {
                        t = 0;
                    }
                    textbuffer[index++] = t;
                } while (t != 0);
            }
            return (resp);
        }


    }
}
