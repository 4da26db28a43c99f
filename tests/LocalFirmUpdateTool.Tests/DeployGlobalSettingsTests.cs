using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DeployLib;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	[CollectionDefinition("DeployLib globals", DisableParallelization = true)]
	public class DeployGlobalsCollection
	{
	}

	/// <summary>SettingDebugger and SnmpApplicationSettings are process-wide: these tests run alone.</summary>
	[Collection("DeployLib globals")]
	public class DeployGlobalSettingsTests : IDisposable
	{
		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfut_debug_" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose() => Directory.Delete(this.dir, true);

		[Fact]
		public async Task DebuggerLogsFromTheSetLevelAndDumpsRawData()
		{
			SettingDebugger.Setup(new DebugOption { LogLevel = 1, DumpRawData = true, Output = this.dir });
			try
			{
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Trace, "trace-line");
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Debug, "debug-line");
				await SettingDebugger.Instance.WriteLine(SettingLogger.LogLevel.Error, "error-line");
				SettingDebugger.Instance.DumpBytesArray("raw.bin", new byte[] { 1, 2, 3 });
				var appLog = Directory.GetDirectories(Path.Combine(this.dir, "AppLog")).Single();
				var log = File.ReadAllText(Path.Combine(appLog, "debug.log"));
				Assert.DoesNotContain("trace-line", log);
				Assert.Contains("debug-line", log);
				Assert.Contains("error-line", log);
				Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(appLog, "raw.bin")));

				var device = DeploySendTests.NetworkDevice("127.0.0.45");
				device.ModelName = "ACME MFC-6";
				device.Manufacturer = "acme";
				SettingDebugger.Instance.RegisterDebuggerForDevice(device);
				await SettingDebugger.Instance[device].WriteLine(SettingLogger.LogLevel.Information, "device-line");
				var deviceLog = Directory.GetDirectories(Path.Combine(this.dir, "MFC-6_127.0.0.45_E6127.0.0.45")).Single();
				Assert.Contains("device-line", File.ReadAllText(Path.Combine(deviceLog, "debug.log")));
				Assert.DoesNotContain("device-line", File.ReadAllText(Path.Combine(appLog, "debug.log")));
			}
			finally
			{
				SettingDebugger.Setup(null);
			}
		}

		[Fact]
		public void SnmpSettingsSetTheCommunities()
		{
			try
			{
				SnmpApplicationSettings.Setup(new SnmpSettings { SnmpV1V2cModeSettings = new SnmpV1V2cModeSettings { CommunityNameGet = "get6" } });
				Assert.Equal("get6", SnmpApplicationSettings.CommunityNameGet);
				Assert.Equal("internal", SnmpApplicationSettings.CommunityNameSet);
			}
			finally
			{
				SnmpApplicationSettings.Setup(null);
			}
			Assert.Equal("public", SnmpApplicationSettings.CommunityNameGet);
			Assert.Equal("internal", SnmpApplicationSettings.CommunityNameSet);
		}
	}
}
