namespace DeployLib.SettingProfilesConverter
{
    /// <summary>Profiles CSV of the first version: the Ver2 columns without "Package Password".</summary>
    public class SettingProfilesVer1Converter : SettingProfilesVer2Converter
    {
        protected override int ColumnCount => 8;
    }
}
