using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeployLib;
using Norvirex.Platform.Win32;
using StandInPrinter;
using Xunit;
using Target = DeployLib.DeviceSearcher.SearchTargetType;

namespace LocalFirmUpdateTool.Tests
{
	/// <summary>
	/// Searches on the network (explicit loopback targets only) and on USB, against stand-in printers at 127.0.0.50-53
	/// and 127.0.0.160-161 (127.0.0.59 and 127.0.0.162 have no device). A DeviceSearcher takes the communities of SnmpApplicationSettings, and an unfiltered
	/// USB search sees every device plugged in the process: these tests run alone.
	/// </summary>
	[Collection("DeployLib globals")]
	public class DeviceSearchTests
	{
		internal const string Rtc = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.7.0";
		internal const string Schema = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3.0";
		internal const string Firmware = "1.3.6.1.4.1.1240.2.3.4.6.5.0";

		// as the program does before it searches (MainViewModel)
		public DeviceSearchTests() => SnmpApplicationSettings.Setup(null);

		/// <summary>A stand-in at 127.0.0.NN with serial E7NN, MAC 00:80:77:07:00:NN and node name BRN0080770700NN.</summary>
		internal static Printer Start(string address, Action<DeviceDescription> change = null)
		{
			string nn = address.Substring(8);
			var device = new DeviceDescription { Address = address, SerialNumber = "E7" + nn, MacAddress = "00:80:77:07:00:" + nn, NodeName = "BRN0080770700" + nn };
			change?.Invoke(device);
			return Printer.Start(device);
		}

		internal static Dictionary<string, OidValue> Values(int? rtc, int? schema, string firmware) => new Dictionary<string, OidValue>
		{
			[Rtc] = rtc == null ? null : new OidValue { Integer = rtc },
			[Schema] = schema == null ? null : new OidValue { Integer = schema },
			[Firmware] = firmware == null ? null : new OidValue { String = firmware },
		};

		internal static UsbDeviceInfo Plug(string address) => Plug(new UsbDeviceInfo { VendorID = 7, ProductID = int.Parse(address.Substring(8)), SerialNumber = "U7" + address.Substring(8), ModelName = "ACME USB 7", VendorName = "ACME", Address = address });

		private static UsbDeviceInfo Plug(UsbDeviceInfo usb)
		{
			BrUsb.Register(usb);
			return usb;
		}

		internal static DeviceProfile Usb(UsbDeviceInfo usb) => new DeviceProfile
		{
			SerialNumber = usb.SerialNumber,
			Interface = new DeviceInterface { Connection = DeviceInterface.ConnectionType.USB, VendorID = usb.VendorID, ProductID = usb.ProductID },
		};

		private static async Task<List<DeviceProfile>> Search(CancellationToken token, int broadcastTimeout, params (string, Target)[] targets)
		{
			var found = new ConcurrentQueue<DeviceProfile>();
			await new DeviceSearcher().SearchNetwork(found.Enqueue, token, targets.Select(t => new KeyValuePair<string, Target>(t.Item1, t.Item2)).ToList(), broadcastTimeout);
			return found.ToList();
		}

		private static Task<List<DeviceProfile>> Search(params (string, Target)[] targets) => Search(CancellationToken.None, 3000, targets);

		/// <summary>The one device found (both halves of a search, or each interface of a machine, may report it).</summary>
		private static DeviceProfile Only(List<DeviceProfile> found, string address)
		{
			Assert.Equal(address, Assert.Single(found.Select(d => d.Interface.IPAddress).Distinct()));
			return found[0];
		}

		[Fact]
		public async Task SearchByAddressGivesTheWholeProfileAndEnds()
		{
			using (Start("127.0.0.50", d => d.Oids = Values(0, 5, "MAIN 1.05")))
			{
				var watch = Stopwatch.StartNew();
				var device = Only(await Search(("127.0.0.50", Target.IPAddress)), "127.0.0.50");
				Assert.InRange(watch.ElapsedMilliseconds, 0, 2900);
				Assert.Equal("ACME Printer 1000", device.ModelName);
				Assert.Equal("E750", device.SerialNumber);
				Assert.Equal("00:80:77:07:00:50", device.Interface.MACAddress);
				Assert.Equal("BRN008077070050", device.Interface.NodeName);
				Assert.Equal(DeviceInterface.ConnectionType.Network_IPv4, device.Interface.Connection);
				Assert.False(device.HasRtc);
				Assert.Equal(5, device.JsonSchemaVersion);
				Assert.Equal("MAIN 1.05", device.FirmwareInformation);
				Assert.True(device.Interface.PhoenixAvailable);
				Assert.True(device.PasswordProtected);
			}
		}

		[Fact]
		public async Task SearchByMacSerialOrNodeNameGivesOnlyTheMatchingDevice()
		{
			// a node name is looked up (DNS) for the unicast half: this one resolves without traffic
			using (Start("127.0.0.51"))
			using (Start("127.0.0.52", d => d.NodeName = "127.0.0.52"))
			{
				var broadcast51 = ("127.0.0.51", Target.BroadcastAddress);
				var broadcast52 = ("127.0.0.52", Target.BroadcastAddress);
				Only(await Search(broadcast51, broadcast52, ("00:80:77:07:00:52", Target.MACAddress)), "127.0.0.52");
				Only(await Search(broadcast52, ("e752", Target.SerialNumber)), "127.0.0.52");
				var watch = Stopwatch.StartNew();
				Only(await Search(broadcast51, broadcast52, ("127.0.0.52", Target.NodeName)), "127.0.0.52");
				Assert.InRange(watch.ElapsedMilliseconds, 0, 2900); // the unicast half found it: the whole search ends
			}

			// an address and a MAC: the address found first must not stop the MAC search (127.0.0.162, without device, is asked first)
			using (Start("127.0.0.160", d => d.MacAddress = "00:80:77:07:01:60"))
			using (Start("127.0.0.161", d => d.MacAddress = "00:80:77:07:01:61"))
			{
				var found = await Search(CancellationToken.None, 1000, ("127.0.0.160", Target.IPAddress), ("127.0.0.162", Target.BroadcastAddress),
					("127.0.0.161", Target.BroadcastAddress), ("00:80:77:07:01:61", Target.MACAddress));
				Assert.Equal(new[] { "127.0.0.160", "127.0.0.161" }, found.Select(d => d.Interface.IPAddress).Distinct().OrderBy(a => a));
			}
		}

		[Fact]
		public async Task BroadcastTargetFindsTheDeviceAndATargetWithoutDeviceNothing()
		{
			using (Start("127.0.0.51"))
			{
				Assert.Equal("E751", Only(await Search(("127.0.0.51", Target.BroadcastAddress)), "127.0.0.51").SerialNumber);
				Assert.Empty(await Search(CancellationToken.None, 1000, ("127.0.0.59", Target.BroadcastAddress)));
			}
		}

		[Fact]
		public async Task UsbSearchListsTheDeviceWithItsPmlValuesAndFiltersIt()
		{
			var usb = Plug("127.0.0.53");
			UsbDeviceInfo second = null;
			try
			{
				using (var printer = Start("127.0.0.53", d => d.Oids = Values(0, 4, "USB 2.00")))
				{
					var listed = new ConcurrentQueue<DeviceProfile>();
					using (var cancel = new CancellationTokenSource())
					{
						// without a filter the search goes on until cancelled
						await new DeviceSearcher().SearchUSB(d => { listed.Enqueue(d); cancel.Cancel(); }, cancel.Token);
					}
					var device = Assert.Single(listed);
					Assert.Equal(DeviceInterface.ConnectionType.USB, device.Interface.Connection);
					Assert.Equal((7, 53, "U753", "ACME USB 7", "ACME"), (device.Interface.VendorID, device.Interface.ProductID, device.SerialNumber, device.ModelName, device.Manufacturer));
					Assert.False(device.HasRtc);
					Assert.Equal(4, device.JsonSchemaVersion);
					Assert.Equal("USB 2.00", device.FirmwareInformation);

					// a second device, after the first: the filters must not report it
					second = Plug(new UsbDeviceInfo { VendorID = 7, ProductID = 90, SerialNumber = "U790", ModelName = "ACME USB 9", VendorName = "ACME", Address = "127.0.0.90" });
					var filtered = new ConcurrentQueue<DeviceProfile>();
					using (var guard = new CancellationTokenSource(10000))
					{
						await new DeviceSearcher().SearchUSB(filtered.Enqueue, guard.Token, new List<KeyValuePair<string, Target>> { new KeyValuePair<string, Target>("u753", Target.SerialNumber) });
						Assert.False(guard.IsCancellationRequested);
					}
					Assert.Equal("U753", Assert.Single(filtered).SerialNumber);

					using (var cancel = new CancellationTokenSource())
					{
						var search = new DeviceSearcher().SearchUSB(filtered.Enqueue, cancel.Token, new List<KeyValuePair<string, Target>> { new KeyValuePair<string, Target>("ACME Scanner 9", Target.ModelName) });
						await Task.Delay(3000); // the device's PML check takes 2 s
						Assert.Equal(3, printer.Device.RawPortReceived.Count);
						Assert.False(search.IsCompleted);
						cancel.Cancel();
						await search;
					}
					Assert.Single(filtered);
				}
			}
			finally
			{
				BrUsb.Unregister(usb);
				BrUsb.Unregister(second);
			}
		}

		[Fact]
		public async Task ContinuousSearchEndsOnceItsTargetIsFound()
		{
			using (Start("127.0.0.50"))
			using (var guard = new CancellationTokenSource(10000))
			{
				var found = new ConcurrentQueue<DeviceProfile>();
				await new DeviceSearcher().SearchNetworkForUpdateWithCli(found.Enqueue, guard.Token, new List<KeyValuePair<string, Target>> { new KeyValuePair<string, Target>("127.0.0.50", Target.IPAddress) });
				Assert.False(guard.IsCancellationRequested);
				Assert.Equal("E750", Only(found.ToList(), "127.0.0.50").SerialNumber);
			}
		}

		[Fact]
		public async Task UpdateRefindsTheDeviceAndRefreshesItsProfile()
		{
			var usb = Plug("127.0.0.53");
			try
			{
				using (Start("127.0.0.50"))
				using (Start("127.0.0.53"))
				{
					var network = new DeviceProfile { Interface = new DeviceInterface { Connection = DeviceInterface.ConnectionType.Network_IPv4, IPAddress = "127.0.0.50" } };
					Assert.True(await network.Update());
					Assert.Equal(("E750", "ACME Printer 1000", "BRN008077070050"), (network.SerialNumber, network.ModelName, network.Interface.NodeName));

					var device = new DeviceProfile { SerialNumber = "U753", Interface = new DeviceInterface { Connection = DeviceInterface.ConnectionType.USB } };
					Assert.True(await device.Update());
					Assert.Equal((7, 53, "ACME USB 7", "MAIN 1.00"), (device.Interface.VendorID, device.Interface.ProductID, device.ModelName, device.FirmwareInformation));
				}
			}
			finally
			{
				BrUsb.Unregister(usb);
			}
		}
	}
}
