namespace LibM5Display.My
{
    /// <summary>
    /// VB "My" objects of the LibM5Display project: My.Computer (file system), shared in global::My.MyProject.
    /// </summary>
    internal sealed class MyProject : global::My.MyProject
    {
    }
}
