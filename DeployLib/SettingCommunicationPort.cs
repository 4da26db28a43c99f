namespace DeployLib
{
    /// <summary>The port a converter builds its data for.</summary>
    public enum SettingCommunicationPort
    {
        PrintPort,
        LprDefault,
        PhoenixSettingPort
    }
}
