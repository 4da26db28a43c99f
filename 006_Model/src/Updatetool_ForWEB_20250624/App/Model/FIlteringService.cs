using LocalFirmUpdateTool.Core.Settings;

namespace LocalFirmUpdateTool.App.Model
{
    public class SupportDeviceFilteringService
    {
        public static bool IsSupportedDevice(string modelName, SettingManager settingManager)
        {
            SupportDeviceInfo supportDeviceInfo = settingManager.GetSupportDeviceInfoWithSearchDeviceName(modelName);

            return supportDeviceInfo != null;
        }
    }
}
