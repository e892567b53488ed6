namespace Valmebex.ATSMS.Remote.Props
{
    using System;
    using System.Reflection;

    /// <summary>
    /// The version information of one assembly of the server (ServerBase.AddVersion, GetVersionInfo).
    /// </summary>
    [Serializable]
    public class AssemblyProps
    {
        /// <summary>
        /// Takes the name and version of the assembly.
        /// </summary>
        public AssemblyProps(Assembly assembly)
        {
            AssemblyName name = assembly.GetName();
            Name = name.Name;
            Version = name.Version.ToString();
        }

        public string Name { get; private set; }

        public string Version { get; private set; }
    }
}
