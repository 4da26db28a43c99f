using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeployLib;
using FirmwareBinaryCrypt.Lib;
using LocalFirmUpdateTool.App.Model;
using LocalFirmUpdateTool.App.Presentation;
using LocalFirmUpdateTool.App.ViewModel;
using LocalFirmUpdateTool.Core.Settings;
using Norvirex.IO;
using Norvirex.Platform.Win32;
using StandInPrinter;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	/// <summary>
	/// The App's view models as the windows use them, with the `settings` file shipped beside the App (copied beside
	/// the tests): it supports "ACME Printer 1000" (USB name "ACME P1000") with the firmware files firmware/ACME1000_MAIN_e
	/// and firmware/ACME1000_SUB1_e (keys ACME1000MAIN, ACME1000SUB1).
	/// </summary>
	public class AppViewModelTests : IDisposable
	{
		private const string Sub1TableOid = "1.3.6.1.4.1.2435.2.4.3.99.3.1.6.1.2.";

		private readonly string firmwareDir = Path.Combine(AppContext.BaseDirectory, "firmware");

		private readonly string plainDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfut_app_" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(this.plainDir, true);
			if (Directory.Exists(this.firmwareDir))
			{
				Directory.Delete(this.firmwareDir, true);
			}
		}

		internal static async Task WaitFor(Func<bool> condition, int seconds = 20)
		{
			for (int i = 0; i < seconds * 20 && !condition(); i++)
			{
				await Task.Delay(50);
			}
		}

		/// <summary>Makes firmware/name_e beside the App the way its makers do: a PJL job holding DATA=key, encrypted.</summary>
		private async Task<byte[]> Firmware(string name, string key)
		{
			var bytes = new byte[20000];
			new Random(8).NextBytes(bytes);
			Encoding.ASCII.GetBytes("\u001B%-12345X@PJL\r\nDATA=" + key + "\0").CopyTo(bytes, 0);
			var path = Path.Combine(this.plainDir, name);
			File.WriteAllBytes(path, bytes);
			await FileCryptService.EncryptFile(path, Directory.CreateDirectory(this.firmwareDir).FullName);
			return bytes;
		}

		private static async Task<UpdateProcessDialogViewModel> Update(string address)
		{
			var profile = DeploySendTests.NetworkDevice(address);
			profile.ModelName = "ACME Printer 1000";
			var viewModel = new UpdateProcessDialogViewModel(new UpdateProcessDialogService(), profile);
			await WaitFor(() => viewModel.State == UpdateProgressState.Waitinig);
			Assert.Equal(UpdateProgressState.Waitinig, viewModel.State);
			Assert.Equal("ACME Printer 1000", viewModel.SupportDeviceInfo.ModelName);
			viewModel.UpdateCommand.Execute(null);
			await WaitFor(() => viewModel.State == UpdateProgressState.Finished || viewModel.State == UpdateProgressState.ErrorOccured);
			return viewModel;
		}

		[Fact]
		public async Task UpdateShowsTheSub1VersionThenSendsEveryFirmwareInOrder()
		{
			var main = await this.Firmware("ACME1000_MAIN", "ACME1000MAIN");
			var sub1 = await this.Firmware("ACME1000_SUB1", "acme1000sub1");
			using (var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.60", ModelName = "ACME Printer 1000" }))
			{
				var viewModel = await Update("127.0.0.60");
				Assert.Equal("1.23", viewModel.Sub1Version);
				Assert.Equal(UpdateProgressState.Finished, viewModel.State);
				Assert.Equal(SendProgress.StateType.Finished, viewModel.SendProgress.State);
				var received = printer.Device.RawPortReceived;
				await WaitFor(() => { lock (received) { return received.Count == 2 && received[1].Length >= sub1.Length; } });
				lock (received)
				{
					Assert.Equal(new[] { main, sub1 }, received);
				}
			}
		}

		[Fact]
		public async Task UpdateStopsAtAFirmwareTheSettingsDoNotKnow()
		{
			await this.Firmware("ACME1000_MAIN", "ACME1000MAIN9");
			await this.Firmware("ACME1000_SUB1", "ACME1000SUB1");
			using (var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.61", ModelName = "ACME Printer 1000" }))
			{
				var viewModel = await Update("127.0.0.61");
				Assert.Equal(UpdateProgressState.ErrorOccured, viewModel.State);
				Assert.Contains("UnsupportedFile", viewModel.ErrorMessage);
				Assert.Empty(printer.Device.RawPortReceived);
			}
		}

		[Fact]
		public async Task UpdateStopsWhenTheDeviceIsNotUpdatable()
		{
			await this.Firmware("ACME1000_MAIN", "ACME1000MAIN");
			await this.Firmware("ACME1000_SUB1", "ACME1000SUB1");
			var device = new DeviceDescription
			{
				Address = "127.0.0.62",
				Oids = new() { ["1.3.6.1.4.1.1240.2.3.4.6.5.0"] = new OidValue { String = "" }, [Sub1TableOid + "3"] = new OidValue { String = "FIRMID=\"SUB2\"" } },
			};
			using (var printer = Printer.Start(device))
			{
				var viewModel = await Update("127.0.0.62");
				Assert.Equal("", viewModel.Sub1Version);
				Assert.Equal(UpdateProgressState.ErrorOccured, viewModel.State);
				Assert.Empty(printer.Device.RawPortReceived);
			}
		}

		[Fact]
		public void NetworkDeviceShowsItsSettingsNameAndNodeNameElseAddress()
		{
			var profile = DeploySendTests.NetworkDevice("127.0.0.63");
			profile.ModelName = "acme printer 1000";
			profile.Interface.NodeName = "BRN63";
			var device = new DeviceInfoDispObj(profile);
			Assert.Equal("ACME Printer 1000", device.DisplayName);
			Assert.Equal("BRN63", device.ConnectionPort);
			profile.Interface.NodeName = null;
			Assert.Equal("127.0.0.63", device.ConnectionPort);
		}

		[Fact]
		public void InformationShowsTheSettingsVersion()
		{
			Assert.Equal("1.0.0", new InformationDialogViewModel(new InformationDialogService()).Version);
		}
	}

	/// <summary>The tests that plug simulated USB devices in (a process-wide list) or swap the network client factory: they run alone.</summary>
	[Collection("NetworkClientFactory")]
	public class AppUsbTests
	{
		/// <summary>The project's StubSocketFactory, telling when the search asked it for DNS: it has none, so the all-subnets search ends there, having sent nothing.</summary>
		private sealed class WatchedStubSocketFactory : StubSocket.StubSocketFactory, IBrNetworkClientFactory
		{
			public readonly ManualResetEventSlim DnsAsked = new ManualResetEventSlim();

			public new BrDns CreateDns()
			{
				this.DnsAsked.Set();
				return base.CreateDns();
			}
		}

		[Fact]
		public async Task RefreshListsTheSupportedDevicesOnly()
		{
			// enumerated in this order: when the supported device is listed, the other one has been seen
			var other = new UsbDeviceInfo { VendorID = 0x4F9, ProductID = 0x868, SerialNumber = "U868", ModelName = "ACME P2000" };
			var supported = new UsbDeviceInfo { VendorID = 0x4F9, ProductID = 0x869, SerialNumber = "U869", ModelName = "ACME P1000" };
			var factory = Norvirex.Environment.Current.NetworkClientFactory;
			var stub = new WatchedStubSocketFactory();
			Norvirex.Environment.Current.NetworkClientFactory = stub;
			BrUsb.Register(other);
			BrUsb.Register(supported);
			var viewModel = new MainViewModel();
			try
			{
				viewModel.RefreshCommand.Execute(null);
				await AppViewModelTests.WaitFor(() => viewModel.OneOrMoreDeviceFound);
				var device = Assert.Single(viewModel.DeviceInfoDispObjCollection);
				Assert.Equal("ACME Printer 1000", device.DisplayName);
				Assert.Equal("USB", device.ConnectionPort);
				Assert.Equal("U869", device.DeviceProfile.SerialNumber);
			}
			finally
			{
				// the search runs until cancelled (the USB search never ends by itself)
				((CancellationTokenSource)typeof(MainViewModel).GetField("cancellationTokenSource", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewModel)).Cancel();
				BrUsb.Unregister(other);
				BrUsb.Unregister(supported);
				Assert.True(stub.DnsAsked.Wait(TimeSpan.FromSeconds(30)));
				Norvirex.Environment.Current.NetworkClientFactory = factory;
			}
		}

		[Fact]
		public async Task Sub1VersionOverUsb()
		{
			var usb = new UsbDeviceInfo { VendorID = 0x4F9, ProductID = 0x864, SerialNumber = "U864", ModelName = "ACME P1000", Address = "127.0.0.64" };
			var profile = new DeviceProfile
			{
				ModelName = "ACME P1000",
				SerialNumber = "U864",
				Interface = new DeviceInterface { Connection = DeviceInterface.ConnectionType.USB, VendorID = 0x4F9, ProductID = 0x864 },
			};
			BrUsb.Register(usb);
			try
			{
				using (var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.64" }))
				{
					Assert.Equal("1.23", await Task.Run(() => VersionCheckService.GetSub1Version(profile)));

					// a device with MAIN only: the entries it lacks come back without a value
					for (int i = 3; i <= 16; i++)
					{
						printer.Oids.Put("1.3.6.1.4.1.2435.2.4.3.99.3.1.6.1.2." + i, null);
					}
					Assert.Equal("", await Task.Run(() => VersionCheckService.GetSub1Version(profile)));
				}
			}
			finally
			{
				BrUsb.Unregister(usb);
			}
		}
	}
}
