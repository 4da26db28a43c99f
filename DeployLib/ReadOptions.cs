/*
 * Options for one read: a communication mode and an ID that defaults to a new GUID string.
 */
using System;

namespace DeployLib
{
    public class ReadOptions
    {
        public SettingCommunicationMode CommunicationMode { get; set; }
        public string ReadID { get; set; } = Guid.NewGuid().ToString();
    }
}
