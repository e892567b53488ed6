namespace SelreRel.My
{
    /// <summary>
    /// VB "My" objects of the SelreRel project: its own My.Application (culture); the rest shared in global::My.MyProject.
    /// </summary>
    internal sealed class MyProject : global::My.MyProject
    {
        private static readonly MyApplication m_Application = new MyApplication();

        internal static new MyApplication Application
        {
            get
            {
                return m_Application;
            }
        }
    }

    /// <summary>
    /// My.Settings of the SelreRel project.
    /// </summary>
    internal sealed class MySettings : global::My.MySettings<MySettings>
    {
    }
}
