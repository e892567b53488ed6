namespace M5FlashLib.My
{
    /// <summary>
    /// VB "My" objects of the M5FlashLib project: My.Computer (file system, clock), shared in global::My.MyProject.
    /// </summary>
    internal sealed class MyProject : global::My.MyProject
    {
    }

    /// <summary>
    /// My.Settings of the M5FlashLib project: Path_Firmware.
    /// </summary>
    internal sealed class MySettings : global::My.MyFirmwareSettings<MySettings>
    {
    }

    internal sealed class MySettingsProperty : global::My.MySettingsProperty<MySettings>
    {
    }
}
