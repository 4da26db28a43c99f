using System;
using System.IO;
using LocalFirmUpdateTool.Core.Settings;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	public class CoreSettingsTests : IDisposable
	{
		private readonly string path = Path.Combine(Path.GetTempPath(), "lfut_settings_" + Guid.NewGuid().ToString("N"));

		public void Dispose() => File.Delete(this.path);

		[Fact]
		public void ReadsSettingsAndFindsDeviceBySearchName()
		{
			File.WriteAllText(this.path, @"{
  ""Version"": ""1.2.3"", ""EnableLog"": true,
  ""CommunityName"": { ""Get"": ""public"", ""Set"": ""internal"" },
  ""SupportDeviceInfoList"": [ {
    ""ModelName"": ""Model A"", ""NetworkSearchDeviceName"": ""NRX MFC-A"", ""USBSearchDeviceName"": ""MFC-A USB"",
    ""FirmwareInfoList"": [ { ""FirmBinaryPath"": ""firmware/main"", ""FirmwareDisplayName"": ""Main"", ""FirmwareBinaryKey"": ""KEYA"", ""BinaryTypeStr"": ""MAIN"" } ] } ]
}");
			var manager = SettingManager.GetInstance(this.path);
			var data = manager.SettingFileData;
			Assert.Equal("1.2.3", data.Version);
			Assert.True(data.EnableLog);
			Assert.Equal("internal", data.CommunityName.Set);
			var firmware = Assert.Single(data.SupportDeviceInfoList[0].FirmwareInfoList);
			Assert.Equal("KEYA", firmware.FirmwareBinaryKey);

			Assert.Equal("Model A", manager.GetSupportDeviceInfoWithSearchDeviceName("nrx mfc-a").ModelName);
			Assert.Equal("Model A", manager.GetSupportDeviceInfoWithSearchDeviceName("MFC-A usb").ModelName);
			Assert.Null(manager.GetSupportDeviceInfoWithSearchDeviceName("Other"));
		}

		[Fact]
		public void MissingOrBrokenFileGivesEmptySettings()
		{
			Assert.Empty(SettingManager.GetInstance(this.path).SettingFileData.SupportDeviceInfoList);
			File.WriteAllText(this.path, "{ not json");
			var data = SettingManager.GetInstance(this.path).SettingFileData;
			Assert.Empty(data.SupportDeviceInfoList);
			Assert.Null(data.Version);
		}
	}
}
