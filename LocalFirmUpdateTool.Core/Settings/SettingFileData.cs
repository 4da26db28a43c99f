/*
 * Holds the settings that are read from and written to a JSON file through
 * DataContractJsonSerializer. These are the supported devices, each with its search names and
 * firmware entries, plus the version, logging and community name values. Deserialize builds the
 * object tree that SettingManager keeps and that the firmware check searches for binary keys, and
 * Serialize writes the whole tree back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace LocalFirmUpdateTool.Core.Settings
{
    [System.Runtime.Serialization.DataContract]
    public class SettingFileData
    {
        /// <summary>
        /// The initializer applies only to objects made with new; DataContract deserialization runs
        /// no constructors or initializers, so a file without this member leaves the list null.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<SupportDeviceInfo> SupportDeviceInfoList { get; set; } = new List<SupportDeviceInfo>();

        [System.Runtime.Serialization.DataMember]
        public string Version { get; set; }

        [System.Runtime.Serialization.DataMember]
        public bool EnableLog { get; set; }

        [System.Runtime.Serialization.DataMember]
        public CommunityNameInfo CommunityName { get; set; }

        public class SupportDeviceInfo
        {
            [System.Runtime.Serialization.DataMember]
            public string ModelName { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string NetworkSearchDeviceName { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string USBSearchDeviceName { get; set; }

            [System.Runtime.Serialization.DataMember]
            public List<FirmwareInfo> FirmwareInfoList { get; set; }

            public class FirmwareInfo
            {
                [System.Runtime.Serialization.DataMember]
                public string FirmBinaryPath { get; set; }

                [System.Runtime.Serialization.DataMember]
                public string FirmwareDisplayName { get; set; }

                /// <summary>
                /// Compared case-insensitively with the DATA= value in a firmware file's header to
                /// decide whether that file is supported.
                /// </summary>
                [System.Runtime.Serialization.DataMember]
                public string FirmwareBinaryKey { get; set; }

                /// <summary>
                /// Parsed into FirmBinaryType by name or by number; text that does not parse yields
                /// Undefined.
                /// </summary>
                [System.Runtime.Serialization.DataMember]
                public string BinaryTypeStr { get; set; }
            }
        }

        public class CommunityNameInfo
        {
            [System.Runtime.Serialization.DataMember]
            public string Get { get; set; }

            [System.Runtime.Serialization.DataMember]
            public string Set { get; set; }
        }

        public void Serialize(string filePath)
        {
            var dcjs = new DataContractJsonSerializer(typeof(SettingFileData));
            // FileMode.Create replaces any existing file at this path.
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                dcjs.WriteObject(fs, this);
            }
        }

        public static SettingFileData Deserialize(string filePath)
        {
            var dcjs = new DataContractJsonSerializer(typeof(SettingFileData));
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // A missing file makes the FileStream throw, and malformed JSON makes ReadObject
                // throw; the SettingManager constructor catches both.
                return dcjs.ReadObject(fs) as SettingFileData;
            }
        }
    }
}
