namespace Valmebex.ATSMS.Remote.ServerProperties
{
    using System;

    /// <summary>
    /// A section of the server's configuration. Sections travel by remoting in both directions: the client asks
    /// for one by its type (GetProperties) and sends back the changed copy (SaveProperties).
    /// </summary>
    [Serializable]
    public class BaseProperties
    {
    }
}
