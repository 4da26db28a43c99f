namespace DeployLib
{
    /// <summary>The per-device items of a setting file (<see cref="ExtraSettingProfile"/>).</summary>
    public enum ItemOfSettingFileType
    {
        None,
        LanNodeName,
        WLanNodeName,
        Contact,
        Location
    }
}
