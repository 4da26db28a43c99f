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
	public class SettingApplyTests : IDisposable
	{
		internal const string Settings = @"{ ""attributes"": { ""schema"": ""v1/setting_schema.json"" },
  ""settings"": { ""general"": { ""contact_and_location"": { ""location"": ""3F Room 301"", ""contact"": ""it-admin"" }, ""timeout"": 30 } } }";

		private const string Schema = @"{ ""type"": ""object"", ""properties"": { ""settings"": { ""type"": ""object"", ""properties"": { ""general"": { ""type"": ""object"", ""properties"": {
  ""contact_and_location"": { ""type"": ""object"", ""properties"": { ""location"": { ""type"": ""string"", ""maxLength"": 32 }, ""contact"": { ""type"": ""string"" } } },
  ""timeout"": { ""type"": ""integer"" } } } } } } }";

		internal const string Location = "$.settings.general.contact_and_location.location";

		private static readonly ApplyProgress.ApplyState[] AllStates = (ApplyProgress.ApplyState[])Enum.GetValues(typeof(ApplyProgress.ApplyState));

		private readonly DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfut_apply_" + Guid.NewGuid().ToString("N")));

		private readonly string schemaFile;

		public SettingApplyTests()
		{
			this.schemaFile = this.Write("schema.json", Schema);
		}

		public void Dispose() => this.dir.Delete(true);

		/// <summary>A network device with the stand-in's password; native devices have JSON schema revision V1.</summary>
		internal static DeviceProfile Device(string address, bool native = true, string password = "initpass")
		{
			var device = DeploySendTests.NetworkDevice(address);
			device.DevicePassword = password;
			device.JsonSchemaVersion = native ? 1 : 0;
			return device;
		}

		internal string Write(string name, string text)
		{
			var path = Path.Combine(this.dir.FullName, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>A new setting file of that kind (json; dpk; edpk with the password "pkg").</summary>
		internal string SettingFile(string kind, string text = Settings)
		{
			var json = new FileInfo(this.Write(Guid.NewGuid().ToString("N") + ".json", text));
			if (kind == "json")
			{
				return json.FullName;
			}
			var encryptInfo = kind == "edpk" ? new FilePackager.EncryptInfo { Password = "pkg" } : null;
			return new FilePackager(this.dir).DPKArchive(new List<FileInfo> { json }, this.dir, Path.ChangeExtension(json.Name, kind), encryptInfo).Result.FullName;
		}

		private ApplyOptions Options(bool pjl = false) => new ApplyOptions
		{
			WaitMsec = 0,
			ForcePjl = pjl,
			SourcePackagePassword = "pkg",
			ConvertOptions = new ConvertOptions { PjlTable = SettingConvertTests.PjlTable, Schema = this.schemaFile },
		};

		private static async Task<(ApplyResult result, List<ApplyProgress.ApplyState> states)> Apply(DeviceProfile device, string file, ApplyOptions options, CancellationToken token = default)
		{
			var states = new List<ApplyProgress.ApplyState>();
			var result = await new SettingApplyController(device, file, options).Execute(p => states.Add(p.State), token);
			return (result, states);
		}

		/// <summary>The location among the settings the stand-in keeps (JSON, DPK, or EDPK of the device password).</summary>
		private string KeptLocation(Printer printer)
		{
			Assert.True(SpinWait.SpinUntil(() => printer.Device.DpkSettings != null, 3000));
			var path = Path.Combine(this.dir.FullName, Guid.NewGuid().ToString("N") + "." + printer.Device.DpkSettingsType.ToLowerInvariant());
			File.WriteAllBytes(path, printer.Device.DpkSettings);
			return SettingConvertTests.Load(new SettingNativeConverter(new ConvertOptions()), path, "initpass").Settings[Location] as string;
		}

		private static bool NothingOnThePrintPort(Printer printer)
		{
			lock (printer.Device.RawPortReceived)
			{
				return printer.Device.RawPortReceived.All(b => b.Length == 0);
			}
		}

		[Fact]
		public async Task ApplyWritesTheSettingsAndVerifiesThemOnTheDevice()
		{
			var cases = new[] { ("json", true), ("json", false), ("dpk", false), ("edpk", false), ("phoenix", false) };
			await Task.WhenAll(cases.Select((c, i) => Task.Run(async () =>
			{
				string address = "127.0.0." + (80 + i);
				var file = this.SettingFile(c.Item1 == "phoenix" ? "json" : c.Item1);
				var original = File.ReadAllBytes(file);
				using (var printer = Printer.Start(new DeviceDescription { Address = address }))
				{
					var device = Device(address, !c.Item2);
					var options = this.Options(c.Item2);
					if (c.Item1 == "phoenix")
					{
						device.Interface.PhoenixAvailable = DeviceSearcher.CheckPhoenixAvailability(device);
						options.CommunicationMode = SettingCommunicationMode.Phoenix;
					}
					var (result, states) = await Apply(device, file, options);
					Assert.Equal(ApplyResult.ResultType.Done, result.Result);
					Assert.Empty(result.Errors);
					Assert.Equal(AllStates, states);
					Assert.Equal(original, File.ReadAllBytes(file));
					if (c.Item2)
					{
						Assert.Equal("3F Room 301", Encoding.UTF8.GetString(printer.Oids.Get("1.3.6.1.2.1.1.6.0").GetBytes()));
						Assert.Equal("30", printer.Device.PjlDefaults["TIMEOUT"]);
						Assert.Equal(0, printer.Device.RebootCount); // no setting of the PJL table needs it
						return;
					}
					Assert.Equal("3F Room 301", this.KeptLocation(printer));
					Assert.True(SpinWait.SpinUntil(() => printer.Device.RebootCount == 1, 3000));
					Assert.Equal(c.Item1 == "phoenix", NothingOnThePrintPort(printer));
				}
			})));
		}

		[Fact]
		public async Task ApplyReportsWhatTheDeviceDidNotTakeAndStopsWhenAsked()
		{
			var notTaken = this.SettingFile("json", Settings.Replace("\"timeout\": 30", "\"timeout\": 30 }, \"network\": { \"wired_network\": { \"node_name\": \"BRN000000000001\" }"));
			var cases = new[] { "node name", "wrong password", "skip verify", "canceled" };
			await Task.WhenAll(cases.Select((c, i) => Task.Run(async () =>
			{
				string address = "127.0.0." + (80 + i);
				using (var printer = Printer.Start(new DeviceDescription { Address = address }))
				{
					var options = this.Options(c == "node name");
					options.SkipVerify = c == "skip verify";
					var (result, states) = await Apply(Device(address, c != "node name", c == "wrong password" ? "wrongpass" : "initpass"),
						c == "node name" ? notTaken : this.SettingFile("json"), options, new CancellationToken(c == "canceled"));
					switch (c)
					{
						case "node name":
							Assert.Equal(ApplyResult.ResultType.Error, result.Result);
							Assert.Equal("comparison error: $.settings.network.wired_network.node_name, the value in the setting file: BRN000000000001,  the value in the device: BRN008077000001",
								Assert.Single(result.Errors, e => e.Type == SettingErrorInfo.ErrorType.ComparisonError).Message);
							break;
						case "wrong password":
							Assert.Equal(ApplyResult.ResultType.Error, result.Result);
							Assert.Equal(SettingErrorInfo.ErrorType.AuthenticationError, Assert.Single(result.Errors).Type);
							Assert.Null(printer.Device.DpkSettings);
							break;
						case "skip verify":
							Assert.Equal(ApplyResult.ResultType.Done, result.Result);
							Assert.Equal(AllStates.Where(s => s != ApplyProgress.ApplyState.Comparing), states);
							Assert.Equal("3F Room 301", this.KeptLocation(printer));
							break;
						default:
							Assert.Equal(ApplyResult.ResultType.Canceled, result.Result);
							Assert.Empty(states);
							Assert.True(NothingOnThePrintPort(printer));
							break;
					}
				}
			})));

			// the verification cannot read the setting file again: that is reported, and the node name's reboot is still asked for
			var options = this.Options(true);
			var data = new SettingData(new SettingPjlConverter(options.ConvertOptions));
			data.SetFilePath(notTaken);
			File.Delete(notTaken);
			var finalize = new FinalizeApplyTask(Device("127.0.0.140", false), data, 0, false, SettingCommunicationPort.PrintPort, options, p => { });
			await finalize.CreateAwaitableTask(CancellationToken.None);
			Assert.Equal(new[] { SettingErrorInfo.ErrorType.FileNotFound, SettingErrorInfo.ErrorType.TransferError }, finalize.Result.Errors.Select(e => e.Type).Distinct());
		}

		[Fact]
		public async Task RetrieveReadsTheDeviceSettingsIntoAnOutputFile()
		{
			var kept = Settings.Replace("3F Room 301", "Lab 2");
			var native = new DeviceDescription { Address = "127.0.0.80", DpkSettings = Encoding.UTF8.GetBytes(kept) };
			var pjl = new DeviceDescription
			{
				Address = "127.0.0.81",
				Location = "Lab 3",
				Oids = new Dictionary<string, OidValue> { ["1.3.6.1.2.1.1.4.0"] = new OidValue { String = "ops", Writable = true } },
				PjlDefaults = new Dictionary<string, string> { ["TIMEOUT"] = "45" },
			};
			using (Printer.Start(native))
			using (Printer.Start(pjl))
			{
				var toEdpk = new RetrieveOptions { RetrievedPackagePassword = "initpass", OutputFile = Path.Combine(this.dir.FullName, "backup.edpk") };
				var fromSchema = new RetrieveOptions
				{
					ConvertOptions = new ConvertOptions { PjlTable = SettingConvertTests.PjlTable, Schema = this.schemaFile },
					OutputFile = Path.Combine(this.dir.FullName, "backup.json"),
				};
				var statesOfQuery = new List<RetrieveProgress.RetrieveState>();
				var results = await Task.WhenAll(
					new SettingRetrieveController(Device("127.0.0.80"), this.SettingFile("json"), toEdpk).Execute(p => statesOfQuery.Add(p.State), CancellationToken.None),
					new SettingRetrieveController(Device("127.0.0.81", false), null, fromSchema).Execute(p => { }, CancellationToken.None));

				Assert.All(results, r => Assert.Equal(RetrieveResult.ResultType.Done, r.Result));
				Assert.Equal((RetrieveProgress.RetrieveState[])Enum.GetValues(typeof(RetrieveProgress.RetrieveState)), statesOfQuery);
				Assert.Equal("Lab 2", results[0].Setting.Settings[Location]);
				Assert.Equal("Lab 2", SettingConvertTests.Load(new SettingNativeConverter(new ConvertOptions()), toEdpk.OutputFile, "initpass").Settings[Location]);

				var expected = new Dictionary<string, object> { [Location] = "Lab 3", ["$.settings.general.contact_and_location.contact"] = "ops", ["$.settings.general.timeout"] = 45 };
				Assert.Equal(expected, results[1].Setting.Settings);
				Assert.Equal(expected, SettingUtils.ParseSettings(fromSchema.OutputFile));
			}
		}
	}
}
