using System.ComponentModel;
using System.Diagnostics;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.Devices;

namespace LibM5Display.My
{
    /// <summary>
    /// VB "My" objects of the LibM5Display project: My.Computer (file system).
    /// </summary>
    [HideModuleName]
    internal static class MyProject
    {
        private static readonly MyComputer m_Computer = new MyComputer();

        internal static MyComputer Computer
        {
            get
            {
                return m_Computer;
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class MyComputer : Computer
    {
        [DebuggerHidden]
        public MyComputer()
        {
        }
    }
}
