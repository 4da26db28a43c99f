using System.Collections.Generic;
using System.Threading.Tasks;
using DeployLib;
using StandInPrinter;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	/// <summary>The device password over SNMP (reference 01 §4.7) against stand-ins at 127.0.0.56-57, password "initpass".</summary>
	public class DevicePasswordTests
	{
		private static Printer Start(string address, int encryptVer, int changeVer) => DeviceSearchTests.Start(address, d => d.Oids = new Dictionary<string, OidValue>
		{
			["1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.1.0"] = new OidValue { Integer = encryptVer },
			["1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.3.0"] = new OidValue { Integer = changeVer },
		});

		[Theory]
		[InlineData(0)] // the password SET as it is
		[InlineData(1)] // a challenge and the SHA1 response
		public async Task ValidatePasswordAcceptsOnlyTheDevicePassword(int encryptVer)
		{
			using (Start("127.0.0.56", encryptVer, 0))
			{
				var device = DeploySendTests.NetworkDevice("127.0.0.56");
				Assert.False(DeviceSearcher.ValidatePassword(device, "wrong"));
				device.DevicePassword = "initpass";
				Assert.True(await device.ValidatePassword());
			}
		}

		[Theory]
		[InlineData(0, 0)] // the new password SET as it is
		[InlineData(1, 1)] // the new password AES-encrypted with the old one's SHA1 (A2_1)
		[InlineData(1, 0)] // the new password's SHA1 AES-encrypted with the old one's (A2_2)
		public async Task ChangePasswordLeavesTheDeviceAcceptingOnlyTheNewPassword(int encryptVer, int changeVer)
		{
			using (Start("127.0.0.57", encryptVer, changeVer))
			{
				var device = DeploySendTests.NetworkDevice("127.0.0.57");
				if (encryptVer > 0)
				{
					device.DevicePassword = "notinit";
					Assert.False(await device.ChangePassword("newpass7"));
				}
				device.DevicePassword = "initpass";
				Assert.True(await device.ChangePassword("newpass7"));
				Assert.Equal("newpass7", device.DevicePassword);
				Assert.False(DeviceSearcher.ValidatePassword(device, "initpass"));
				Assert.True(DeviceSearcher.ValidatePassword(device, "newpass7"));
			}
		}
	}
}
