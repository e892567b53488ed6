

/*
 * Reuses the shared modem text handling with the dial-string read and set command bytes.
 */
namespace DalleRex.PrimeLogComms
{
    public class ModemDialString : ModemBaseCommand
    {
             

        public ModemDialString()
            : base(CommandByte.Read_Modem_Dial_String, 
            CommandByte.Set_Modem_Dial_String)
        {
        }

       

    }
}
