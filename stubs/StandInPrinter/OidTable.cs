// Part of the stand-in printer (not product code): the device's OID table, shared by its services
// (SNMP agent; PJL DMINFO on the raw port). Thread-safe.
using System;
using System.Collections.Generic;

namespace StandInPrinter
{
	public sealed class OidTable
	{
		private readonly Dictionary<string, OidValue> values = new Dictionary<string, OidValue>();

		/// <summary>The device's values: the defaults below, from the description's fields, then its Oids on top.</summary>
		public OidTable(DeviceDescription device)
		{
			byte[] mac = Convert.FromHexString(device.MacAddress.Replace(":", ""));
			this.Text("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.1.0", device.SerialNumber);
			this.Put("1.3.6.1.2.1.1.2.0", new OidValue { ObjectId = "1.3.6.1.4.1.2435.2.3.9.1" });
			this.Text("1.3.6.1.4.1.11.2.3.9.1.1.3.0", "");
			this.Put("1.3.6.1.2.1.2.2.1.6.1", new OidValue { Hex = Convert.ToHexString(mac) });
			this.Text("1.3.6.1.2.1.25.3.2.1.3.1", device.ModelName);
			this.Number("1.3.6.1.2.1.43.5.1.1.2.1", 1);
			this.Number("1.3.6.1.2.1.43.7.1.1.4.1.1", 106);
			this.Text("1.3.6.1.4.1.1240.2.3.4.1.1.0", device.NodeName);
			this.Put("1.3.6.1.2.1.1.6.0", new OidValue { String = device.Location, Writable = true });
			this.Put("1.3.6.1.2.1.1.4.0", new OidValue { String = "", Writable = true });
			this.Text("1.3.6.1.2.1.1.1.0", device.ModelName);
			this.Number("1.3.6.1.2.1.43.10.2.1.2.1.1", 4);
			this.Number("1.3.6.1.4.1.2435.2.3.9.2.101.3.11.1.0", 1);
			this.Number("1.3.6.1.4.1.2435.2.3.9.2.101.2.1.1.0", 1);
			this.Number("1.3.6.1.4.1.2435.2.4.3.2435.5.39.1.0", 1);
			this.Number("1.3.6.1.4.1.2435.2.4.3.2435.5.39.2.0", 1);
			for (int i = 1; i <= 3; i++)
			{
				// LAN, WLAN, Wi-Fi Direct: the MAC, and the next two
				this.Put("1.3.6.1.4.1.2435.2.4.4.1240.5.2.1.1.5." + i, new OidValue { Hex = Convert.ToHexString(mac) });
				mac[5]++;
			}
			this.Number("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.7.0", 1);
			this.Number("1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3.0", 3);
			this.Text("1.3.6.1.4.1.1240.2.3.4.6.5.0", "MAIN 1.00");
			this.Number("1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.1.0", 0);
			this.Number("1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.3.0", 0);
			string[] firmware = { "FIRMID=\"MAIN\"", "FIRMVER=\"1.00\"", "FIRMID=\"SUB1\"", "FIRMVER=\"1.23\"" };
			for (int i = 1; i <= 16; i++)
			{
				this.Text("1.3.6.1.4.1.2435.2.4.3.99.3.1.6.1.2." + i, i <= firmware.Length ? firmware[i - 1] : "FIRMID=\"NONE\"");
			}
			foreach (KeyValuePair<string, OidValue> entry in device.Oids ?? new Dictionary<string, OidValue>())
			{
				this.Put(entry.Key, entry.Value);
			}
		}

		/// <summary>The value of a dotted OID (a scalar's with ".0"), or null if the device has none.</summary>
		public OidValue Get(string oid)
		{
			lock (this.values)
			{
				this.values.TryGetValue(oid, out OidValue value);
				return value;
			}
		}

		public void Put(string oid, OidValue value)
		{
			lock (this.values)
			{
				this.values[oid] = value;
			}
		}

		private void Text(string oid, string text) => this.Put(oid, new OidValue { String = text });

		private void Number(string oid, int number) => this.Put(oid, new OidValue { Integer = number });
	}
}
