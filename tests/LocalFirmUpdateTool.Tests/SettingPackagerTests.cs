using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DeployLib;
using Xunit;

#pragma warning disable CS0618 // DeploySettingPackager is marked obsolete
namespace LocalFirmUpdateTool.Tests
{
	[Collection("DeployLib globals")]
	public class SettingPackagerTests : IDisposable
	{
		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfut_package_" + Guid.NewGuid().ToString("N"))).FullName;
		private readonly DirectoryInfo workingFolder = DeploySettingPackager.WorkingFolder;

		public SettingPackagerTests()
		{
			DeploySettingPackager.WorkingFolder = new DirectoryInfo(Path.Combine(this.dir, "work"));
		}

		public void Dispose()
		{
			DeploySettingPackager.WorkingFolder = this.workingFolder;
			Directory.Delete(this.dir, true);
		}

		private SettingProfile Profile(string name, string content, DeviceInterface deviceInterface, string password)
		{
			var file = Path.Combine(this.dir, name);
			File.WriteAllText(file, content);
			return new SettingProfile
			{
				SettingFile = new FileInfo(file),
				SettingPassword = password,
				DeviceInformation = new DeviceProfile { ModelName = "ACME " + name, SerialNumber = "E9" + name, DevicePassword = "dev-" + name, JsonSchemaVersion = 2, Interface = deviceInterface },
			};
		}

		[Fact]
		public async Task ExportThenImportGivesTheSameProfilesAndFiles()
		{
			var profiles = new List<SettingProfile>
			{
				this.Profile("a.json", SettingConvertTests.Sample, new DeviceInterface { Connection = DeviceInterface.ConnectionType.Network_IPv4, MACAddress = "00:80:77:00:00:09", NodeName = "BRN9" }, ""),
				this.Profile("b.edpk", "not json, \"quoted\"", new DeviceInterface { Connection = DeviceInterface.ConnectionType.USB, VendorID = 0x04F9, ProductID = 0x0099 }, "pkg,9"),
			};
			foreach (var (file, encrypt) in new[] { ("profiles.dpk", (FilePackager.EncryptInfo)null), ("bundle.edpk", new FilePackager.EncryptInfo { Password = "bundle9" }) })
			{
				var path = Path.Combine(this.dir, file);
				Assert.Equal(DeploySettingPackager.PackagerResult.Success, await DeploySettingPackager.ExportSettingPackage(profiles, path, encrypt));
				var (result, imported) = await DeploySettingPackager.ImportSettingPackage(path, encrypt);
				Assert.Equal(DeploySettingPackager.PackagerResult.Success, result);
				Assert.Equal(2, imported.Count);
				foreach (var (expected, actual) in profiles.Zip(imported))
				{
					var (e, a) = (expected.DeviceInformation, actual.DeviceInformation);
					Assert.Equal((e.ModelName, e.SerialNumber, e.DevicePassword, e.JsonSchemaVersion, expected.SettingPassword),
						(a.ModelName, a.SerialNumber, a.DevicePassword, a.JsonSchemaVersion, actual.SettingPassword));
					Assert.Equal(e.Interface.ToString(), a.Interface.ToString());
					Assert.EndsWith("_" + expected.SettingFile.Name, actual.SettingFile.Name);
					Assert.Equal(File.ReadAllBytes(expected.SettingFile.FullName), File.ReadAllBytes(actual.SettingFile.FullName));
				}
			}

			Assert.Equal(DeploySettingPackager.PackagerResult.ErrorDecryptFailure,
				(await DeploySettingPackager.ImportSettingPackage(Path.Combine(this.dir, "bundle.edpk"), new FilePackager.EncryptInfo { Password = "wrong" })).Item1);
		}
	}
}
