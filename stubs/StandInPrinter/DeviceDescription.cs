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

		// SNMP agent (udp 161): communities, the network identity, and OID values over OidTable's defaults
		public string SnmpGetCommunity { get; set; } = "public";

		public string SnmpSetCommunity { get; set; } = "internal";

		/// <summary>The MAC of the LAN interface; the WLAN and Wi-Fi Direct ones follow it (last byte + 1, + 2).</summary>
		public string MacAddress { get; set; } = "00:80:77:00:00:01";

		public string NodeName { get; set; } = "BRN008077000001";

		public string Location { get; set; } = "";

		/// <summary>OID values over the defaults of OidTable, by dotted OID (a scalar's with ".0").</summary>
		public Dictionary<string, OidValue> Oids { get; set; }

		public static DeviceDescription Load(string path)
		{
			return JsonSerializer.Deserialize<DeviceDescription>(File.ReadAllText(path));
		}
	}
}
