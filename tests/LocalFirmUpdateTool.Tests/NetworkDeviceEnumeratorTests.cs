using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.Connection.Network;
using StandInPrinter;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	public class NetworkDeviceEnumeratorTests
	{
		private static Printer StartPrinter(string address) => Printer.Start(new DeviceDescription
		{
			Address = address,
			SerialNumber = "E12345678",
			MacAddress = "00:80:77:12:34:56",
			NodeName = "BRN008077123456",
			Location = "Lab",
			Oids = new Dictionary<string, OidValue> { ["1.3.6.1.4.1.2435.2.3.9.2.101.2.1.1.0"] = new OidValue { Integer = 0 } },
		});

		/// <summary>The one device found (a machine with several interfaces may report it once per interface).</summary>
		private static BrNetworkDeviceInfo Single(ConcurrentQueue<BrNetworkDeviceInfo> found, string address)
		{
			Assert.Equal(address, Assert.Single(found.Select(d => d.IPAddress).Distinct()));
			return found.First();
		}

		[Fact]
		public async Task UnicastSearchFindsTheDeviceWithItsDetailsAndNothingAtAnEmptyAddress()
		{
			using var printer = StartPrinter("127.0.0.12");
			var found = new ConcurrentQueue<BrNetworkDeviceInfo>();
			using var cancel = new CancellationTokenSource(3000);
			var watch = Stopwatch.StartNew();
			await new BrNetworkDeviceEnumerator(new List<string> { "127.0.0.12", "127.0.0.15" }, found.Enqueue).EnumerateDevicesUnicastAddress(cancel.Token, 500, 1);
			Assert.InRange(watch.ElapsedMilliseconds, 0, 6000);

			var info = Single(found, "127.0.0.12");
			Assert.Equal("ACME Printer 1000", info.ModelName);
			Assert.Equal("E12345678", info.SerialNumber);
			Assert.Equal("00:80:77:12:34:56", info.MACAddress);
			Assert.Equal("BRN008077123456", info.NodeName);
			Assert.Equal("Lab", info.Location);
			Assert.Equal("ACME", info.VendorName);
			Assert.True(info.PrintSupport);
			Assert.True(info.ScanSupport);
			Assert.False(info.FaxSupport);
			Assert.True(info.DataControlSupport);
			Assert.Equal(new[] { "00:80:77:12:34:56", "00:80:77:12:34:57", "00:80:77:12:34:58" }, info.AllNICMacAddresses);
		}

		[Fact]
		public async Task BroadcastSearchToAnExplicitAddressFindsTheDevice()
		{
			using var printer = StartPrinter("127.0.0.13");
			var found = new ConcurrentQueue<BrNetworkDeviceInfo>();
			// DeviceSearcher's 3000 ms: the search blocks a pool thread while its receive task waits for one
			await new BrNetworkDeviceEnumerator(new List<string> { "127.0.0.13" }, found.Enqueue).EnumerateDevicesBroadcastAddress(CancellationToken.None, 3000, 1, 500, 1);
			Assert.Equal("BRN008077123456", Single(found, "127.0.0.13").NodeName);
		}

		[Fact]
		public async Task ContinuousSearchFindsTheDeviceUntilCancelled()
		{
			using var printer = StartPrinter("127.0.0.14");
			var found = new ConcurrentQueue<BrNetworkDeviceInfo>();
			using var cancel = new CancellationTokenSource(5000);
			await new BrNetworkDeviceEnumerator(new List<string> { "127.0.0.14" }, d => { found.Enqueue(d); cancel.Cancel(); }).EnumerateDevices(cancel.Token);
			Assert.Equal("E12345678", Single(found, "127.0.0.14").SerialNumber);
		}

		[Fact]
		public void ValidateDeviceConnectionGivesTheAddressOrTheNodeNamesAddress()
		{
			Assert.True(BrNetworkDeviceEnumerator.ValidateDeviceConnection("127.0.0.12", "BRN008077123456", out string current));
			Assert.Equal("127.0.0.12", current);
			Assert.True(BrNetworkDeviceEnumerator.ValidateDeviceConnection("", "localhost", out current));
			Assert.Equal("127.0.0.1", current);
			Assert.False(BrNetworkDeviceEnumerator.ValidateDeviceConnection(null, "", out current));
			Assert.Null(current);
		}
	}
}
