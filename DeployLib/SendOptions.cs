using System;

namespace DeployLib
{
    /// <summary>
    /// Represents a options of a Send process.
    /// </summary>
    public class SendOptions
    {
        #region properties

        /// <summary>
        /// Gets or sets the consistent ID of the <see cref="SendOptions"/> class instance.
        /// </summary>
        public string SendID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Gets or sets a debugger
        /// </summary>
        public SettingDebugger Debugger { get; set; }

        /// <summary>
        /// Gets or sets communication mode.
        /// </summary>
        public SettingCommunicationMode CommunicationMode { get; set; }

        #endregion properties
    }
}
