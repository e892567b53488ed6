
/*
 * Reuses the shared modem text handling with the offline-string read and set command bytes.
 */
namespace DalleRex.PrimeLogComms
{
    public class ModemOfflineString : ModemBaseCommand
    {
        public ModemOfflineString()
            : base(CommandByte.Read_Modem_Offline_String,
            CommandByte.Set_Modem_Offline_String)
        {
        }
    }

   
}
