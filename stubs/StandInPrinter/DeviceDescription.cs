// Part of the stand-in printer (not product code): the JSON description of the simulated device.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace StandInPrinter
{
	public class DeviceDescription
	{
		/// <summary>The device's own loopback address (127.0.0.x).</summary>
		public string Address { get; set; } = "127.0.0.2";

		public string ModelName { get; set; } = "ACME Printer 1000";

		public string SerialNumber { get; set; } = "E00000001";

		/// <summary>The device (admin) password.</summary>
		public string Password { get; set; } = "initpass";

		// Raw print port (issue 6)

		/// <summary>The bytes received on tcp 9100, one entry per connection (lock it to read while the device runs).</summary>
		public List<byte[]> RawPortReceived { get; } = new List<byte[]>();

		public static DeviceDescription Load(string path)
		{
			return JsonSerializer.Deserialize<DeviceDescription>(File.ReadAllText(path));
		}
	}
}
