/*
 * Immutable pair that links a firmware entry from the settings file to the path of its decrypted
 * binary file. Both values are set once in the constructor.
 */
namespace LocalFirmUpdateTool.App.Model
{
	public class DecryptedFirmBinInfo
	{
		public Core.Settings.SettingFileData.SupportDeviceInfo.FirmwareInfo SettingFirmInfo { get; }

		public string DecryptedFilePath { get; }

		public DecryptedFirmBinInfo(
			Core.Settings.SettingFileData.SupportDeviceInfo.FirmwareInfo firmwareInfo,
			string decryptedFilePath)
		{
			this.SettingFirmInfo = firmwareInfo;
			this.DecryptedFilePath = decryptedFilePath;
		}
	}
}
