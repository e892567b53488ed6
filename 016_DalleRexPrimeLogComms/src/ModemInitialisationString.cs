
/*
 * Applies the shared zero-terminated modem text handling to the initialisation-string read and set
 * command bytes.
 */
namespace DalleRex.PrimeLogComms
{
     public class ModemInitialisationString : ModemBaseCommand
    {

        public ModemInitialisationString()
            : base(
            CommandByte.Read_Modem_Initialisation_String, 
            CommandByte.Set_Modem_Initialisation_String)
        {
        }
        
        

    }
}
