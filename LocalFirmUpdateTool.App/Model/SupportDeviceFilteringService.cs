/*
 * Decides whether a discovered model name is supported by asking the settings manager for a
 * matching device entry.
 */
using LocalFirmUpdateTool.App;
using LocalFirmUpdateTool.Core.Settings;

namespace LocalFirmUpdateTool.App.Model
{
	public class SupportDeviceFilteringService
	{
		public static bool IsSupportedDevice(string modelName, SettingManager settingManager)
		{
			return (settingManager.GetSupportDeviceInfoWithSearchDeviceName(modelName) != null);
		}
	}
}
