
/*
 * Reuses the shared modem text handling with the answer-string read and set command bytes.
 */
namespace DalleRex.PrimeLogComms
{
    public class ModemAnswerString : ModemBaseCommand
    {
        public ModemAnswerString()
            : base(CommandByte.Read_Modem_Answer_String, 
            CommandByte.Set_Modem_Answer_String)
        {
        }
    }
        
}
