

namespace DalleRex.PrimeLogComms
{
    public class ModemHangupString : ModemBaseCommand
    {

        
        public ModemHangupString()
            : base(CommandByte.Read_Modem_Hangup_String,
            CommandByte.Set_Modem_Hangup_String)
        {
        }
        /// <summary>
        /// Builds the set frame under the hang-up command byte, then restores the set command byte.
        /// </summary>
        public byte[] HangUp(CmdAddress commandAdd)
        {
            this.m_SetCommand = CommandByte.Modem_HangUp;
            byte[] lrc = base.SetCommand(commandAdd);

            this.m_SetCommand = CommandByte.Set_Modem_Hangup_String;

            return (lrc);
        }

    }
}
