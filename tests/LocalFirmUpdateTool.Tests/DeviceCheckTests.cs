using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeployLib;
using LocalFirmUpdateTool.Core.FirmUpdate;
using Norvirex.Platform.Win32;
using Xunit;
using static LocalFirmUpdateTool.Tests.DeviceSearchTests;

namespace LocalFirmUpdateTool.Tests
{
	/// <summary>DeviceSearcher's checks over SNMP and PML against stand-ins at 127.0.0.54-55 (127.0.0.58 has no device).</summary>
	public class DeviceCheckTests
	{
		private static DeviceProfile Network(string address) => DeploySendTests.NetworkDevice(address);

		[Fact]
		public async Task ChecksGiveTheDevicesValuesOverSnmpAndPml()
		{
			UsbDeviceInfo usb = Plug("127.0.0.54");
			try
			{
				using (Start("127.0.0.54", d => d.Oids = Values(0, 5, "MAIN 1.05")))
				{
					var network = Network("127.0.0.54");
					Assert.False(DeviceSearcher.CheckRTC(network));
					Assert.Equal(5, await network.CheckJsonSchemaVersion());
					Assert.Equal("MAIN 1.05", await network.CheckFirmwareInformation());
					Assert.Equal((5, "MAIN 1.05"), (network.JsonSchemaVersion, network.FirmwareInformation));
					Assert.True(DeviceSearcher.CheckPhoenixAvailability(network));

					// each PML exchange takes 2 s: they run at once
					var device = Usb(usb);
					var rtc = Task.Run(() => DeviceSearcher.CheckRTC(device));
					var schema = Task.Run(() => DeviceSearcher.CheckJsonSchemaVersion(device));
					var firmware = Task.Run(() => DeviceSearcher.CheckFirmwareInformation(device));
					var echo = device.CheckUsbPmlResponse();
					Assert.Equal((false, 5, "MAIN 1.05", true), (await rtc, await schema, await firmware, await echo));
				}
			}
			finally
			{
				BrUsb.Unregister(usb);
			}
		}

		[Fact]
		public async Task ChecksGiveTheirDefaultsWhenTheDeviceLacksTheValueOrCannotBeOpened()
		{
			UsbDeviceInfo usb = Plug("127.0.0.55");
			try
			{
				using (Start("127.0.0.55", d => { d.Oids = Values(null, null, null); d.Oids["1.3.6.1.4.1.2435.2.4.3.2435.5.39.2.0"] = null; }))
				{
					var network = Network("127.0.0.55");
					Assert.True(DeviceSearcher.CheckRTC(network));
					Assert.Equal(-1, DeviceSearcher.CheckJsonSchemaVersion(network));
					Assert.Equal("", DeviceSearcher.CheckFirmwareInformation(network));
					Assert.False(DeviceSearcher.CheckPhoenixAvailability(network));

					var device = Usb(usb);
					var rtc = Task.Run(() => DeviceSearcher.CheckRTC(device));
					var schema = Task.Run(() => DeviceSearcher.CheckJsonSchemaVersion(device));
					var firmware = Task.Run(() => DeviceSearcher.CheckFirmwareInformation(device));
					Assert.Equal((true, -1, ""), (await rtc, await schema, await firmware));
				}
				var unplugged = Usb(usb);
				unplugged.SerialNumber = "U7-none";
				Assert.Null(DeviceSearcher.CheckRTC(unplugged));
				Assert.Equal(-1, DeviceSearcher.CheckJsonSchemaVersion(unplugged));
				Assert.Null(DeviceSearcher.CheckFirmwareInformation(unplugged));
				Assert.False(DeviceSearcher.CheckUsbPmlResponse(unplugged));
			}
			finally
			{
				BrUsb.Unregister(usb);
			}
		}

		[Fact]
		public void PmlGetRequestsEachOidAndDecodesItsReplyByType()
		{
			Assert.Equal("\u001B%-12345X@PJL\r\n@PJL DMINFO ASCIIHEX=\"00000B00020003000900040002000100050008000100070000\"\r\n\u001B%-12345X",
				Encoding.UTF8.GetString(DeviceSearcher.MakeGetPMLString(new List<string> { Rtc })));
			using (Start("127.0.0.54"))
			{
				const string unknown = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.99.0";
				var types = new Dictionary<string, string> { [Rtc] = PjlConversionTableItem.TYPE_BOOL, [Schema] = PjlConversionTableItem.TYPE_INTSTRING, [Firmware] = PjlConversionTableItem.TYPE_CHARSTRING, [unknown] = PjlConversionTableItem.TYPE_CHARSTRING };
				var values = DeviceSearcher.PMLGetValues(Network("127.0.0.54"), new List<string> { Rtc, Schema, Firmware, unknown }, types, CancellationToken.None);
				Assert.Equal(new Dictionary<string, object> { [Rtc] = true, [Schema] = 3, [Firmware] = "MAIN 1.00", [unknown] = null }, values);
			}
		}

		[Fact]
		public void CanConnectOnlyToADeviceThatAnswers()
		{
			UsbDeviceInfo usb = Plug("127.0.0.54");
			try
			{
				using (Start("127.0.0.54"))
				{
					Assert.True(DeviceSearcher.CanConnectTo("127.0.0.54"));
					Assert.False(DeviceSearcher.CanConnectTo("127.0.0.58"));
					Assert.True(DeviceSearcher.CanConnectTo(7, 54, "u754"));
					Assert.False(DeviceSearcher.CanConnectTo(7, 54, "U7-none"));
				}
			}
			finally
			{
				BrUsb.Unregister(usb);
			}
		}

		[Fact]
		public async Task FirmUpdateIsConfirmedOnlyForADeviceReportingFirmwareInformation()
		{
			using (Start("127.0.0.54"))
			using (Start("127.0.0.55", d => d.Oids = Values(1, 3, "")))
			{
				Assert.True(await new FirmUpdateService(Network("127.0.0.54")).ConfirmFirmUpdatable());
				Assert.False(await new FirmUpdateService(Network("127.0.0.55")).ConfirmFirmUpdatable());
			}
		}
	}
}
