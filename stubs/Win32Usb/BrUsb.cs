// Stand-in (not product code) for the Windows USB layer of the device SDK (Norvirex.Platform.Win32), which
// cannot run here. Its device list is a setting: the JSON file named by the environment variable
// WIN32USB_DEVICES (an array of UsbDeviceInfo objects), plus the devices a caller registers. Each simulated
// device is carried to the raw print port (tcp 9100) of the stand-in printer at its Address (127.0.0.x).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Norvirex.Platform.Win32
{
	/// <summary>USB vendor filter; (UsbDeviceVendor)0xffff means any vendor.</summary>
	public enum UsbDeviceVendor
	{
	}

	public class UsbDeviceInfo
	{
		public int VendorID { get; set; }
		public int ProductID { get; set; }
		public string SerialNumber { get; set; } = string.Empty;
		public string ModelName { get; set; } = string.Empty;
		public string VendorName { get; set; } = string.Empty;
		public string Location { get; set; } = string.Empty;
		public bool PrintSupport { get; set; } = true;
		public bool ScanSupport { get; set; }

		/// <summary>Stand-in setting: the loopback address of the stand-in printer this device is carried to.</summary>
		public string Address { get; set; }
	}

	public class BrUsb
	{
		public const string DeviceListVariable = "WIN32USB_DEVICES";

		private static readonly List<UsbDeviceInfo> registered = new List<UsbDeviceInfo>();

		/// <summary>Plugs a simulated device in (until Unregister).</summary>
		public static void Register(UsbDeviceInfo device)
		{
			lock (registered)
			{
				registered.Add(device);
			}
		}

		public static void Unregister(UsbDeviceInfo device)
		{
			lock (registered)
			{
				registered.Remove(device);
			}
		}

		public List<UsbDeviceInfo> EnumerateDevices(UsbDeviceVendor[] vendors)
		{
			return AllDevices().Where(d => vendors.Any(v => (int)v == 0xffff || (int)v == d.VendorID)).ToList();
		}

		internal static List<UsbDeviceInfo> AllDevices()
		{
			var devices = new List<UsbDeviceInfo>();
			var file = System.Environment.GetEnvironmentVariable(DeviceListVariable);
			if (!string.IsNullOrEmpty(file) && File.Exists(file))
			{
				devices.AddRange(JsonSerializer.Deserialize<List<UsbDeviceInfo>>(File.ReadAllText(file)));
			}
			lock (registered)
			{
				devices.AddRange(registered);
			}
			return devices;
		}

		internal static UsbDeviceInfo Find(int vendorID, int productID, string serial)
		{
			return AllDevices().FirstOrDefault(d => d.VendorID == vendorID && d.ProductID == productID
				&& string.Equals(d.SerialNumber, serial ?? string.Empty, StringComparison.OrdinalIgnoreCase));
		}
	}
}
