/*
 * Loads the settings file once for the shared Instance, or anew on each GetInstance call, and
 * finds device entries by search name. Without a path, it reads a file named "settings" next to
 * the executing assembly. If reading fails, it falls back to empty settings, so device lookups
 * return null and every firmware file is rejected.
 */
using System.IO;
using System.Linq;
using System.Reflection;

namespace LocalFirmUpdateTool.Core.Settings
{
    public class SettingManager
    {
        private const string settingFileName = "settings";

        private static SettingManager instance;

        public static SettingManager Instance
        {
            get
            {
                // Created with the default path on first access and reused afterwards.
                return instance ?? (instance = new SettingManager());
            }
        }

        public SettingFileData SettingFileData { get; }


        private SettingManager(string settingFilePath = null)
        {
            settingFilePath = settingFilePath
                ?? Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), settingFileName);

            try
            {
                this.SettingFileData = SettingFileData.Deserialize(settingFilePath);
            }
            catch
            {
                this.SettingFileData = new SettingFileData();
            }
        }

        /// <summary>
        /// Returns a fresh instance that is not cached, so Instance is unaffected.
        /// </summary>
        public static SettingManager GetInstance(string settingFilePath = null)
        {
            return new SettingManager(settingFilePath);
        }

        public SettingFileData.SupportDeviceInfo GetSupportDeviceInfoWithSearchDeviceName(string searchDeviceName)
        {
            // Either the network or the USB search name may match, ignoring case; the first
            // matching entry wins.
            return this.SettingFileData.SupportDeviceInfoList.FirstOrDefault(_ => string.Equals(_.NetworkSearchDeviceName, searchDeviceName, System.StringComparison.OrdinalIgnoreCase) || string.Equals(_.USBSearchDeviceName, searchDeviceName, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}
