using System;
using System.Collections.Generic;

namespace DeployLib.SettingProfilesConverter
{
    /// <summary>The BraleNix profiles format; its layout is not known here, so it recognises no file.</summary>
    public class BraleNixProfilesConverter : ISettingProfilesConverter
    {
        public bool IsAbleToConvert(string text)
        {
            return false;
        }

        public IEnumerable<SettingProfile> ConvertToObject(string text, string filePath)
        {
            throw new NotSupportedException();
        }

        public string ConvertToText(List<SettingProfile> profiles, string filePath)
        {
            throw new NotSupportedException();
        }
    }
}
