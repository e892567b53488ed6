namespace LibM5
{
    /// <summary>
    /// Access code of the converter, shared by every converter link of the program.
    /// </summary>
    public static class ClassAcode
    {
        public static string Pwd = "";
    }
}
