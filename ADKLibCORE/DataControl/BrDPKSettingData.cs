using System.IO;

namespace Norvirex.DataControl
{
    public enum BrDPKSettingType
    {
        JSON,
        DPK,
        EDPK,
    }

    /// <summary>A setting package to apply, or the request template of a retrieve.</summary>
    public class BrDPKSettingData
    {
        public Stream SettingData { get; set; }
        public BrDPKSettingType SettingType { get; set; }
    }
}
