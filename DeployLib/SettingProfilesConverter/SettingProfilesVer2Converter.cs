using System.Collections.Generic;
using System.IO;
using System.Linq;

using DeployLib.SettingProfilesFile;

namespace DeployLib.SettingProfilesConverter
{
    /// <summary>Profiles CSV with the 9 columns of SettingProfilesManager.sCSVLabels.</summary>
    public class SettingProfilesVer2Converter : ISettingProfilesConverter
    {
        protected virtual int ColumnCount => 9;

        private string[] Labels => SettingProfilesManager.sCSVLabels.Take(ColumnCount).ToArray();

        public bool IsAbleToConvert(string text)
        {
            var rows = SettingProfilesCsv.Read(text);
            return rows.Count > 0 && rows[0].SequenceEqual(Labels);
        }

        public IEnumerable<SettingProfile> ConvertToObject(string text, string filePath)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            foreach (var row in SettingProfilesCsv.Read(text).Skip(1).Where(r => r.Length >= ColumnCount))
            {
                var connection = SettingProfilesManager.sInterfaceTypeDictionary.FirstOrDefault(e => e.Value == row[2]);
                var device = new DeviceProfile
                {
                    ModelName = row[0],
                    SerialNumber = row[1],
                    DevicePassword = row[6],
                    JsonSchemaVersion = int.TryParse(row[7], out int schema) ? schema : -1,
                    Interface = new DeviceInterface { Connection = connection.Value == null ? DeviceInterface.ConnectionType.Unknown : connection.Key },
                };
                if (device.Interface.Connection == DeviceInterface.ConnectionType.USB)
                {
                    device.Interface.VendorID = int.TryParse(row[3], out int vendorID) ? vendorID : 0;
                    device.Interface.ProductID = int.TryParse(row[4], out int productID) ? productID : 0;
                }
                else
                {
                    device.Interface.MACAddress = row[3];
                    device.Interface.NodeName = row[4];
                }
                yield return new SettingProfile
                {
                    DeviceInformation = device,
                    SettingFile = string.IsNullOrEmpty(row[5]) ? null : new FileInfo(Path.Combine(folder, row[5])),
                    SettingPassword = ColumnCount > 8 ? row[8] : string.Empty,
                };
            }
        }

        public string ConvertToText(List<SettingProfile> profiles, string filePath)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            var rows = new List<string[]> { Labels };
            foreach (var profile in profiles)
            {
                var device = profile.DeviceInformation;
                var usb = device.Interface?.Connection == DeviceInterface.ConnectionType.USB;
                SettingProfilesManager.sInterfaceTypeDictionary.TryGetValue(device.Interface?.Connection ?? DeviceInterface.ConnectionType.Unknown, out string connection);
                var row = new[]
                {
                    device.ModelName,
                    device.SerialNumber,
                    connection,
                    usb ? device.Interface.VendorID.ToString() : device.Interface?.MACAddress,
                    usb ? device.Interface.ProductID.ToString() : device.Interface?.NodeName,
                    profile.SettingFile == null ? string.Empty : Path.GetRelativePath(folder, profile.SettingFile.FullName),
                    device.DevicePassword,
                    device.JsonSchemaVersion.ToString(),
                    profile.SettingPassword,
                };
                rows.Add(row.Take(ColumnCount).ToArray());
            }
            return SettingProfilesCsv.Write(rows);
        }
    }
}
