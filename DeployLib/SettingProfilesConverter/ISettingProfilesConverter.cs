using System.Collections.Generic;

namespace DeployLib.SettingProfilesConverter
{
    /// <summary>One format of setting profile files.</summary>
    public interface ISettingProfilesConverter
    {
        bool IsAbleToConvert(string text);

        /// <summary>The profiles of the text; file paths are relative to filePath's folder.</summary>
        IEnumerable<SettingProfile> ConvertToObject(string text, string filePath);

        string ConvertToText(List<SettingProfile> profiles, string filePath);
    }
}
