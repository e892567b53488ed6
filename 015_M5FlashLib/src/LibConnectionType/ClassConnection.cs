namespace LibConnectionType
{
    /// <summary>
    /// How the converter is reached: the RAS entry of the plugged USB cable, a named entry of a phonebook, or an
    /// IP link.
    /// </summary>
    public class ClassConnection
    {
        public enum enumTipoConn
        {
            USB,
            Custom,
            Ip
        }

        public enumTipoConn TipoCon = enumTipoConn.USB;
        public string PhoneBookFile = "";
        public string EntryNameCustom = "";
        public string COMPortCustom = "";
    }
}
