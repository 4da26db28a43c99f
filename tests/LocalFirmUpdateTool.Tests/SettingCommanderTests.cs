using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeployLib;
using StandInPrinter;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	/// <summary>Batches of three profiles: the stand-ins at 127.0.0.86 and .87, and nothing at .88.</summary>
	public class SettingCommanderTests : IDisposable
	{
		private static readonly string[] Addresses = { "127.0.0.86", "127.0.0.87", "127.0.0.88" };

		private readonly DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfut_commander_" + Guid.NewGuid().ToString("N")));

		private readonly Dictionary<SettingProfile, List<object>> events = new Dictionary<SettingProfile, List<object>>();

		public void Dispose() => this.dir.Delete(true);

		private string LogFile => Path.Combine(this.dir.FullName, "log", "batch.log");

		private void Record(SettingProfile profile, object item)
		{
			lock (this.events)
			{
				this.events[profile].Add(item);
			}
		}

		private List<T> Profiles<T>(Func<DeviceProfile, T> create) where T : SettingProfile
		{
			var profiles = Addresses.Select(a => create(SettingApplyTests.Device(a))).ToList();
			profiles.ForEach(p => this.events[p] = new List<object>());
			return profiles;
		}

		/// <summary>The log has one block per device: its line, then its result.</summary>
		private void AssertLogBlocks(List<DeviceProfile> devices, params string[] results)
		{
			var log = File.ReadAllText(this.LogFile);
			foreach (var device in devices)
			{
				Assert.Single(log.Split('\n'), l => l.Contains(SettingUtils.MakeDeviceProfileString(device)));
			}
			Assert.DoesNotContain("initpass", log);
			Assert.Equal(results.OrderBy(r => r), log.Split('\n').Where(l => l.Contains("Result: ")).Select(l => l.Substring(l.IndexOf("Result: ") + 8).Trim()).OrderBy(r => r));
		}

		[Fact]
		public async Task ApplyCommanderAppliesEveryProfileWithEventsAndLog()
		{
			var file = new FileInfo(Path.Combine(this.dir.FullName, "setting.json"));
			File.WriteAllText(file.FullName, SettingApplyTests.Settings);
			var descriptions = Addresses.Take(2).Select(a => new DeviceDescription { Address = a }).ToList();
			using (Printer.Start(descriptions[0]))
			using (Printer.Start(descriptions[1]))
			{
				var commander = new SettingApplyCommander { ParallelExecutionCounts = 3 };
				commander.ApplyProcessing += (s, e) => this.Record(e.Profile, e.State);
				commander.ApplyProcessed += (s, e) => this.Record(e.Profile, e.Success);
				var profiles = this.Profiles(d => new SettingProfile { DeviceInformation = d, SettingFile = file });
				await commander.Execute(profiles, CancellationToken.None, this.LogFile, true);

				var applied = new object[] { ApplyProgress.ApplyState.Started, ApplyProgress.ApplyState.Validating, ApplyProgress.ApplyState.Converting, ApplyProgress.ApplyState.Transmitting };
				Assert.Equal(applied.Append(ApplyProgress.ApplyState.Applying).Append(ApplyProgress.ApplyState.Finished).Append(true), this.events[profiles[0]]);
				Assert.Equal(this.events[profiles[0]], this.events[profiles[1]]);
				Assert.Equal(applied.Append(false), this.events[profiles[2]]);
				Assert.All(descriptions, d => Assert.True(SpinWait.SpinUntil(() => d.RebootCount == 1 && d.DpkSettings != null, 3000)));
				this.AssertLogBlocks(profiles.Select(p => p.DeviceInformation).ToList(), "Done", "Done", "Error");

				// a cancelled batch applies nothing
				var canceled = this.Profiles(d => new SettingProfile { DeviceInformation = d, SettingFile = file });
				descriptions[0].DpkSettings = null;
				await commander.Execute(canceled, new CancellationToken(true), this.LogFile);
				Assert.All(canceled, p => Assert.Equal(new object[] { false }, this.events[p]));
				Assert.Null(descriptions[0].DpkSettings);
			}
		}

		[Fact]
		public async Task RetrieveCommanderBacksUpEveryProfileWithEventsAndLog()
		{
			var kept = Encoding.UTF8.GetBytes(SettingApplyTests.Settings);
			using (Printer.Start(new DeviceDescription { Address = Addresses[0], DpkSettings = kept }))
			using (Printer.Start(new DeviceDescription { Address = Addresses[1], DpkSettings = kept }))
			{
				var commander = new SettingRetrieveCommander { ParallelExecutionCounts = 3 };
				commander.RetrieveProcessing += (s, e) => this.Record(e.Profile, e.State);
				commander.RetrieveProcessed += (s, e) => this.Record(e.Profile, e.Success);
				var output = new FileInfo(Path.Combine(this.dir.FullName, "backup.json"));
				// the second profile has no output file: its settings are only read
				var profiles = this.Profiles(d => new SettingRetrieveProfile { DeviceInformation = d, OutputFile = d.Interface.IPAddress == Addresses[1] ? null : output });
				await commander.Execute(profiles, CancellationToken.None, this.LogFile);

				var started = new object[] { RetrieveProgress.RetrieveState.Started, RetrieveProgress.RetrieveState.Converting, RetrieveProgress.RetrieveState.Retrieving };
				Assert.Equal(started.Append(RetrieveProgress.RetrieveState.Finished).Append(true), this.events[profiles[0]]);
				Assert.Equal(this.events[profiles[0]], this.events[profiles[1]]);
				Assert.Equal(started.Append(false), this.events[profiles[2]]);
				Assert.Equal("3F Room 301", SettingUtils.ParseSettings(output.FullName)[SettingApplyTests.Location]);
				this.AssertLogBlocks(profiles.Select(p => p.DeviceInformation).ToList(), "Done", "Done", "Error");

				var canceled = this.Profiles(d => new SettingRetrieveProfile { DeviceInformation = d });
				await commander.Execute(canceled, new CancellationToken(true), this.LogFile);
				Assert.All(canceled, p => Assert.Equal(new object[] { false }, this.events[p]));
			}
		}
	}
}
