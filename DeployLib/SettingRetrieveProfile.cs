using System.IO;
using System.Linq;

namespace DeployLib
{
    /// <summary>
    /// The copy constructor leaves copying to the base class, so OutputFile starts null and must be
    /// set separately.
    /// </summary>
    public class SettingRetrieveProfile : SettingProfile
    {
        /// <summary>
        /// Gets or sets output file. If this value is not null, the retrieve setting will be expanded to specified path.
        /// </summary>
        public FileInfo OutputFile { get; set; }

        /// <summary>
        /// Initialize new instance of the <see cref="SettingRetrieveProfile"/> class.
        /// </summary>
        public SettingRetrieveProfile() : base() { }

        /// <summary>
        /// Copy and Initialize new instance of the <see cref="SettingRetrieveProfile"/> class from <see cref="SettingProfile"/>.
        /// </summary>
        public SettingRetrieveProfile(SettingProfile profile) : base(profile) { }
    }

}
