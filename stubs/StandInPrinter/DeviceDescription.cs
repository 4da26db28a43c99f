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

		// Phoenix HTTP API (issue 4): capabilities, kept DPK settings and status, data port, action, received faxes

		/// <summary>Phoenix capabilities: element (dpk, data_port, action) to supported.</summary>
		public Dictionary<string, bool> PhoenixCapabilities { get; set; } = new Dictionary<string, bool> { ["dpk"] = true, ["data_port"] = true, ["action"] = true };

		/// <summary>The constrained attribute of a capability element ("capabilities" for the root), where it has one.</summary>
		public Dictionary<string, string> PhoenixConstrained { get; set; } = new Dictionary<string, string>();

		/// <summary>The kept DPK settings: the last package applied without error, as sent (null: none yet).</summary>
		public byte[] DpkSettings { get; set; }

		/// <summary>The kind of DpkSettings: JSON, DPK (a ZIP holding the .json) or EDPK.</summary>
		public string DpkSettingsType { get; set; } = "JSON";

		/// <summary>The code dpk/status answers, set by each apply: the DPK error codes (0 Success, 7 DataError, 8 UnpackError, ...).</summary>
		public int DpkStatus { get; set; }

		/// <summary>Received faxes: image id to TIFF bytes (base64 in the JSON); confirmed ones leave.</summary>
		public Dictionary<string, byte[]> Faxes { get; set; } = new Dictionary<string, byte[]>();

		/// <summary>Reboots done (Phoenix action).</summary>
		public int RebootCount { get; set; }

		/// <summary>The bytes posted to the Phoenix data port, one entry per post.</summary>
		public List<byte[]> DataPortReceived { get; } = new List<byte[]>();

		// LPD (issue 5): the print jobs received on tcp 515

		/// <summary>Each job received whole: its queue, control file and data file.</summary>
		public List<(string Queue, string ControlFile, byte[] DataFile)> LpdJobs { get; } = new List<(string, string, byte[])>();

		// SNMP agent (udp 161): communities, the network identity, and OID values over OidTable's defaults
		public string SnmpGetCommunity { get; set; } = "public";

		public string SnmpSetCommunity { get; set; } = "internal";

		/// <summary>The MAC of the LAN interface; the WLAN and Wi-Fi Direct ones follow it (last byte + 1, + 2).</summary>
		public string MacAddress { get; set; } = "00:80:77:00:00:01";

		public string NodeName { get; set; } = "BRN008077000001";

		public string Location { get; set; } = "";

		/// <summary>OID values over the defaults of OidTable, by dotted OID (a scalar's with ".0").</summary>
		public Dictionary<string, OidValue> Oids { get; set; }

		// Raw print port (issue 6)

		/// <summary>The bytes received on tcp 9100, one entry per connection (lock it to read while the device runs).</summary>
		public List<byte[]> RawPortReceived { get; } = new List<byte[]>();

		// PJL defaults on the raw port (issue 9); the native DPK package there keeps its settings in DpkSettings above

		/// <summary>PJL variables set by @PJL DEFAULT NAME=VALUE: name to value as sent (quotes kept); @PJL DINQUIRE answers them.</summary>
		public Dictionary<string, string> PjlDefaults { get; set; } = new Dictionary<string, string>();

		public static DeviceDescription Load(string path)
		{
			return JsonSerializer.Deserialize<DeviceDescription>(File.ReadAllText(path));
		}
	}
}
