/*
 * Wraps one discovered device profile for display in the device list and derives a readable model
 * name and a connection label from it. The display name comes from the supported-device list in
 * the settings. The device's reported search name is matched against either the network or the USB
 * search name, depending on how the device was found. Both values are computed on every read
 * rather than cached, so they follow the current settings data.
 */
using LocalFirmUpdateTool.Core.Settings;
using System;
using System.Linq;

namespace LocalFirmUpdateTool.App.ViewModel
{
	/// <summary>
	/// Holds the information for one found device to be displayed in the GUI.
	/// </summary>
	public class DeviceInfoDispObj : GalaSoft.MvvmLight.ObservableObject
    {
        /// <summary>
        /// Never null, because the constructor rejects a null profile.
        /// </summary>
        public DeployLib.DeviceProfile DeviceProfile { get; }

        /// <summary>
        /// Example: a device found over IPv4 whose reported search name equals an entry's
        /// NetworkSearchDeviceName, ignoring case, shows that entry's ModelName. If nothing
        /// matches, the name is null.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return ConvertSearchNameToDisplayName(
                    this.DeviceProfile.ModelName,
                    this.DeviceProfile.Interface.Connection);
            }
        }

        public string ConnectionPort
        {
            get
            {
                // A profile without an interface yields null, as does any connection type other
                // than IPv4, IPv6 or USB.
                if (this.DeviceProfile.Interface != null)
                {
                    switch (this.DeviceProfile.Interface.Connection)
                    {
                        case DeployLib.DeviceInterface.ConnectionType.Network_IPv4:
                        case DeployLib.DeviceInterface.ConnectionType.Network_IPv6:
                            {
                                // Network devices prefer the node name and fall back to the IP
                                // address when the name is null or empty.
                                if (!string.IsNullOrEmpty(this.DeviceProfile.Interface.NodeName))
                                {
                                    return this.DeviceProfile.Interface.NodeName;
                                }
                                else
                                {
                                    return this.DeviceProfile.Interface.IPAddress;
                                }
                            }
                        case DeployLib.DeviceInterface.ConnectionType.USB:
                            {
                                return "USB";
                            }
                    }
                }

                return null;
            }
        }

        public DeviceInfoDispObj(DeployLib.DeviceProfile deviceProfile)
        {
            DeviceProfile = deviceProfile ?? throw new ArgumentNullException("deviceProfile must not be null.");
        }

        /// <summary>
        /// Convert the model name obtained from SearchDeviceName to the model name for displaying.
        /// </summary>
        private static string ConvertSearchNameToDisplayName(
            string searchName,
            DeployLib.DeviceInterface.ConnectionType connectionType)
        {
            // A null or empty search name skips the settings lookup entirely.
            if (string.IsNullOrEmpty(searchName))
            {
                return null;
            }

            SettingFileData.SupportDeviceInfo supportDeviceInfo = null;

            // Any other connection type leaves supportDeviceInfo null, so the method returns null.
            switch (connectionType)
            {
                case DeployLib.DeviceInterface.ConnectionType.Network_IPv4:
                case DeployLib.DeviceInterface.ConnectionType.Network_IPv6:
                    {
                        // FirstOrDefault takes entries in settings order, so when two entries
                        // share a search name the earlier one wins.
                        supportDeviceInfo = LocalFirmUpdateTool.Core
                            .Settings.SettingManager.Instance.SettingFileData.SupportDeviceInfoList
                            .FirstOrDefault(e =>
                                string.Equals(
                                    e.NetworkSearchDeviceName,
                                    searchName,
                                    StringComparison.OrdinalIgnoreCase));
                        break;
                    }
                case DeployLib.DeviceInterface.ConnectionType.USB:
                    {
                        supportDeviceInfo = LocalFirmUpdateTool.Core
                            .Settings.SettingManager.Instance.SettingFileData.SupportDeviceInfoList
                            .FirstOrDefault(e =>
                                string.Equals(
                                    e.USBSearchDeviceName,
                                    searchName,
                                    StringComparison.OrdinalIgnoreCase));
                        break;
                    }
            }

            // Returns null when no settings entry matched.
            return supportDeviceInfo?.ModelName;
        }
    }
}
