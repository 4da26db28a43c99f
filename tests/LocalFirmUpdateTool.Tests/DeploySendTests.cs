using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeployLib;
using LocalFirmUpdateTool.Core.FirmUpdate;
using LocalFirmUpdateTool.Core.Settings;
using Norvirex.Platform.Win32;
using StandInPrinter;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	public class DeploySendTests : IDisposable
	{
		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfut_send_" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose() => Directory.Delete(this.dir, true);

		internal static DeviceProfile NetworkDevice(string address) => new DeviceProfile
		{
			SerialNumber = "E6" + address,
			Interface = new DeviceInterface { Connection = DeviceInterface.ConnectionType.Network_IPv4, IPAddress = address },
		};

		/// <summary>The bytes of the stand-in's last connection, once it holds at least length bytes.</summary>
		internal static byte[] LastReceived(Printer printer, int length)
		{
			var received = printer.Device.RawPortReceived;
			for (int i = 0; i < 100; i++)
			{
				lock (received)
				{
					if (received.Count > 0 && received[received.Count - 1].Length >= length)
					{
						return received[received.Count - 1];
					}
				}
				Thread.Sleep(50);
			}
			lock (received)
			{
				return received.LastOrDefault();
			}
		}

		private string Firmware(string name, string key)
		{
			var bytes = new byte[8000000];
			new Random(6).NextBytes(bytes);
			Encoding.ASCII.GetBytes("\u001B%-12345X@PJL\r\nDATA=" + key + "\0").CopyTo(bytes, 0);
			var path = Path.Combine(this.dir, name);
			File.WriteAllBytes(path, bytes);
			return path;
		}

		private static async Task<(SendResult result, List<SendProgress.StateType> states)> Send(DeviceProfile device, string file, CancellationToken token)
		{
			var states = new List<SendProgress.StateType>();
			var result = await new SettingSendController(device, file).Execute(p => states.Add(p.State), token);
			return (result, states);
		}

		[Fact]
		public async Task SendDeliversTheFileToANetworkDevice()
		{
			var file = this.Firmware("fw.bin", "KEY6");
			using (var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.40" }))
			{
				var (result, states) = await Send(NetworkDevice("127.0.0.40"), file, CancellationToken.None);
				Assert.Equal(SendResult.ResultType.Done, result.Result);
				Assert.Equal(new[] { SendProgress.StateType.Started, SendProgress.StateType.Sending, SendProgress.StateType.Finished }, states);
				Assert.Equal(File.ReadAllBytes(file), LastReceived(printer, 8000000));
			}
		}

		[Fact]
		public async Task SendDeliversTheFileToAUsbDevice()
		{
			var file = this.Firmware("fw.bin", "KEY6");
			var usb = new UsbDeviceInfo { VendorID = 0x4F9, ProductID = 0x641, SerialNumber = "U641", ModelName = "ACME USB", Address = "127.0.0.41" };
			BrUsb.Register(usb);
			try
			{
				using (var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.41" }))
				{
					var device = new DeviceProfile
					{
						SerialNumber = "u641",
						Interface = new DeviceInterface { Connection = DeviceInterface.ConnectionType.USB, VendorID = 0x4F9, ProductID = 0x641 },
					};
					var (result, _) = await Send(device, file, CancellationToken.None);
					Assert.Equal(SendResult.ResultType.Done, result.Result);
					Assert.Equal(File.ReadAllBytes(file), LastReceived(printer, 8000000));
				}
			}
			finally
			{
				BrUsb.Unregister(usb);
			}
		}

		[Fact]
		public async Task SendReportsMissingFileNoDeviceAndCancel()
		{
			var file = this.Firmware("fw.bin", "KEY6");
			var (missing, states) = await Send(NetworkDevice("127.0.0.42"), Path.Combine(this.dir, "none.bin"), CancellationToken.None);
			Assert.Equal(SendResult.ResultType.Error, missing.Result);
			Assert.Equal(SettingErrorInfo.ErrorType.FileNotFound, Assert.Single(missing.Errors).Type);
			Assert.Equal(new[] { SendProgress.StateType.Started }, states);

			var (noDevice, _) = await Send(NetworkDevice("127.0.0.42"), file, CancellationToken.None);
			Assert.Equal(SendResult.ResultType.Error, noDevice.Result);
			Assert.Equal(SettingErrorInfo.ErrorType.TransferError, Assert.Single(noDevice.Errors).Type);

			var (canceled, _) = await Send(NetworkDevice("127.0.0.42"), file, new CancellationToken(true));
			Assert.Equal(SendResult.ResultType.Canceled, canceled.Result);
		}

		[Fact]
		public async Task ReadReturnsTheDeviceAnswer()
		{
			var file = Path.Combine(this.dir, "echo.pjl");
			File.WriteAllText(file, "\u001B%-12345X@PJL\r\n@PJL ECHO six\r\n\u001B%-12345X");
			using (var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.43" }))
			{
				var states = new List<ReadProgress.StateType>();
				var result = await new SettingReadController(NetworkDevice("127.0.0.43"), file).Execute(p => states.Add(p.State), CancellationToken.None);
				Assert.Equal(ReadResult.ResultType.Done, result.Result);
				Assert.Equal("@PJL ECHO six\r\n\f", Encoding.ASCII.GetString(result.Data));
				Assert.Equal(3, states.Count);
			}
		}

		[Fact]
		public async Task RetrieveStopsWhenTheReplyIsComplete()
		{
			// no closing UEL: the device keeps the job open, so only the check function ends the read
			var request = Encoding.ASCII.GetBytes("\u001B%-12345X@PJL\r\n@PJL ECHO seven\r\n");
			using (var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.43" }))
			{
				var watch = Stopwatch.StartNew();
				var reply = await new SettingCommunicator().Retrieve(NetworkDevice("127.0.0.43"), request, CancellationToken.None,
					(received, sent) => received.Length > 0 && received[received.Length - 1] == '\f');
				Assert.False(reply.Timeout);
				Assert.Equal("@PJL ECHO seven\r\n\f", Encoding.ASCII.GetString(reply.Bytes));
				Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15));
			}
		}

		[Fact]
		public async Task FirmUpdateChecksTheKeyAndSendsTheFirmware()
		{
			var settingsPath = Path.Combine(this.dir, "settings");
			var firmwares = new List<SettingFileData.SupportDeviceInfo.FirmwareInfo>
			{
				new SettingFileData.SupportDeviceInfo.FirmwareInfo { FirmwareBinaryKey = "KEY6MAIN", BinaryTypeStr = "Main" },
				new SettingFileData.SupportDeviceInfo.FirmwareInfo { FirmwareBinaryKey = "KEY6SUB", BinaryTypeStr = "Sub1" },
			};
			new SettingFileData { SupportDeviceInfoList = { new SettingFileData.SupportDeviceInfo { ModelName = "ACME", FirmwareInfoList = firmwares } } }.Serialize(settingsPath);
			var settings = SettingManager.GetInstance(settingsPath);
			var main = this.Firmware("main.bin", "key6main");
			var other = this.Firmware("other.bin", "KEY6OTHER");

			Assert.Equal((true, FirmBinaryType.Main), await FirmUpdateService.CheckAvailableFirmwareBinary(main, settings));
			Assert.Equal((true, FirmBinaryType.Sub1), await FirmUpdateService.CheckAvailableFirmwareBinary(this.Firmware("sub.bin", "KEY6SUB"), settings));
			Assert.Equal((false, FirmBinaryType.Undefined), await FirmUpdateService.CheckAvailableFirmwareBinary(other, settings));

			using (var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.44" }))
			{
				var service = new FirmUpdateService(NetworkDevice("127.0.0.44"));
				Assert.Equal((true, FirmUpdateService.FirmUpdateError.None), await service.SendFirm(main, settings, p => { }, CancellationToken.None));
				Assert.Equal(File.ReadAllBytes(main), LastReceived(printer, 8000000));
				Assert.Equal((false, FirmUpdateService.FirmUpdateError.UnsupportedFile), await service.SendFirm(other, settings, p => { }, CancellationToken.None));
				Assert.Equal((false, FirmUpdateService.FirmUpdateError.Other), await service.SendFirm(Path.Combine(this.dir, "none.bin"), settings, p => { }, CancellationToken.None));
			}
		}

		private static string Describe(SettingProfile p)
		{
			var d = p.DeviceInformation;
			return string.Join("|", d.ModelName, d.SerialNumber, d.Interface.Connection, d.Interface.VendorID, d.Interface.ProductID,
				d.Interface.MACAddress, d.Interface.NodeName, p.SettingFile?.FullName, d.DevicePassword, d.JsonSchemaVersion, p.SettingPassword);
		}

		[Fact]
		public async Task ProfilesExportThenImportGiveTheSameProfiles()
		{
			var settingFile = new FileInfo(Path.Combine(Directory.CreateDirectory(Path.Combine(this.dir, "files")).FullName, "a.json"));
			var profiles = new List<SettingProfile>
			{
				new SettingProfile
				{
					SettingFile = settingFile, SettingPassword = "pk,\"1\"",
					DeviceInformation = new DeviceProfile { ModelName = "M1", SerialNumber = "S1", DevicePassword = "pw1", JsonSchemaVersion = 2,
						Interface = new DeviceInterface { Connection = DeviceInterface.ConnectionType.USB, VendorID = 1273, ProductID = 42 } },
				},
				new SettingProfile
				{
					SettingFile = settingFile,
					DeviceInformation = new DeviceProfile { ModelName = "M2", SerialNumber = "S2", DevicePassword = "pw2", JsonSchemaVersion = 3,
						Interface = new DeviceInterface { Connection = DeviceInterface.ConnectionType.Network_IPv4, MACAddress = "00:11:22:33:44:55", NodeName = "BRN2" } },
				},
			};
			foreach (var password in new[] { null, "zip6" })
			{
				var path = Path.Combine(this.dir, password == null ? "profiles.csv" : "profiles.zip");
				await SettingProfilesManager.ExportSettingProfiles(profiles, path, password);
				var read = await SettingProfilesManager.ImportSettingProfiles(path, password);
				Assert.Equal(profiles.Select(Describe), read.Select(Describe));
			}
			Assert.Contains(",files" + Path.DirectorySeparatorChar + "a.json,", File.ReadAllText(Path.Combine(this.dir, "profiles.csv")));
			// a profile as a string keeps the device password out; one without an interface is a device like any other
			Assert.DoesNotContain("pw1", profiles[0].ToString());
			Assert.DoesNotContain("pw3", new DeviceProfile { DevicePassword = "pw3" }.ToString());
			Assert.False(new DeviceProfile { SerialNumber = "S1" }.Equals(profiles[0].DeviceInformation));
			Assert.False(new DeviceProfile { SerialNumber = "S2" }.Equals(profiles[1].DeviceInformation));
			await Assert.ThrowsAnyAsync<Exception>(() => SettingProfilesManager.ImportSettingProfiles(Path.Combine(this.dir, "profiles.zip"), "wrong"));

			var ver1 = Path.Combine(this.dir, "ver1.csv");
			File.WriteAllText(ver1, string.Join(",", SettingProfilesManager.sCSVLabels.Take(8)) + "\r\nM3,S3,NETWORK_IPV4,AA:BB,BRN3,files/a.json,pw3,1\r\n");
			var profile = Assert.Single(await SettingProfilesManager.ImportSettingProfiles(ver1));
			Assert.Equal("M3|S3|Network_IPv4|0|0|AA:BB|BRN3|" + settingFile.FullName + "|pw3|1|", Describe(profile));

			var unreadable = Path.Combine(this.dir, "other.csv");
			File.WriteAllText(unreadable, "not,a,profile\r\n");
			await Assert.ThrowsAsync<ArgumentException>(() => SettingProfilesManager.ImportSettingProfiles(unreadable));
		}
	}
}
