using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeployLib;
using SettingNativeConvertHelper;
using StandInPrinter;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	public class SettingConvertTests : IDisposable
	{
		/// <summary>The sample setting file of the reference, with a PJL variable and an enumerated value added.</summary>
		internal const string Sample = @"{ ""attributes"": { ""schema"": ""v1/setting_schema.json"", ""software_id"": ""SAMPLE-0001"" },
  ""settings"": {
    ""general"": { ""contact_and_location"": { ""location"": ""3F Room 301"", ""contact"": ""it-admin"" }, ""timeout"": 30, ""sleep_mode"": ""deep"" },
    ""network"": {
      ""wired_network"": { ""node_name"": ""BRN000000000001"",
        ""tcp_ip"": { ""ip_address"": ""192.0.2.10"", ""subnet_mask"": ""255.255.255.0"", ""gateway"": ""192.0.2.1"" },
        ""wired_8021x_authentication"": { ""user_id"": ""user1"", ""password"": ""secret1"" } },
      ""wlan_network"": { ""node_name"": ""BRW000000000001"",
        ""tcp_ip"": { ""ip_address"": ""192.0.2.11"", ""subnet_mask"": ""255.255.255.0"", ""gateway"": ""192.0.2.1"" },
        ""wireless"": { ""user_id"": ""user2"", ""password"": ""secret2"", ""network_key"": ""key123"" } } },
    ""administrator"": { ""administrator_password"": ""NewAdminPass1"", ""date_and_time"": { ""date_time"": ""2025-01-01T00:00:00"" } } } }";

		internal const string PjlTable = @"json_path,target,target_non_rtc,type,no_verify,need_reboot,check_type
$.settings.general.contact_and_location.location,1.3.6.1.2.1.1.6,,charstring,false,false,AsIs
$.settings.general.contact_and_location.contact,1.3.6.1.2.1.1.4,1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.60,charstring,false,false,AsIs
$.settings.general.timeout,TIMEOUT,,pjl,false,false,AsIs
$.settings.general.sleep_mode,1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.61,,intstring,false,false,AsIs
$.settings.network.wired_network.node_name,1.3.6.1.4.1.1240.2.3.4.1.1,,charstring,false,true,NodeName
";

		private const string Location = "$.settings.general.contact_and_location.location";
		private const string NodeName = "$.settings.network.wired_network.node_name";
		private const string SleepOid = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.61.0";

		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfut_convert_" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose() => Directory.Delete(this.dir, true);

		private static ConvertOptions Options(bool rtc = true, bool ignore = true) => new ConvertOptions
		{
			PjlTable = PjlTable,
			EnumTable = "$.settings.general.sleep_mode,1=light,2=deep",
			ForDeviceWithRtc = rtc,
			IgnorePjlError = ignore,
		};

		/// <summary>A new file of that kind (json, dpk, or edpk with the password) holding the sample.</summary>
		private string File(string kind, string password = null)
		{
			var path = Path.Combine(this.dir, Guid.NewGuid().ToString("N") + ".json");
			System.IO.File.WriteAllText(path, Sample);
			if (kind == "json")
			{
				return path;
			}
			var dpk = Path.ChangeExtension(path, ".dpk");
			using (var zip = ZipFile.Open(dpk, ZipArchiveMode.Create))
			{
				zip.CreateEntryFromFile(path, "setting.json");
			}
			var edpk = Path.ChangeExtension(path, ".edpk");
			return kind == "dpk" ? dpk : FilePackager.EncryptFile(new FileInfo(dpk), new FileInfo(edpk), new FilePackager.EncryptInfo { Password = password }).Result ? edpk : null;
		}

		internal static SettingData Load(SettingConverter converter, string path, string password = null, string devicePassword = null)
		{
			var errors = new List<SettingErrorInfo>();
			var data = new SettingData(converter) { PackageEncryptPassword = devicePassword };
			data.SetFilePath(path, ref errors, password);
			Assert.Empty(errors);
			return data;
		}

		private static string Text(byte[] bytes) => Encoding.UTF8.GetString(bytes);

		[Fact]
		public void PjlConverterWritesTheTableSettingsAsPjl()
		{
			var errors = new List<SettingErrorInfo>();
			var data = Load(new SettingPjlConverter(Options()), this.File("json"));
			Assert.Equal("\u001B%-12345X@PJL\r\n"
				+ "@PJL DMINFO ASCIIHEX=\"04010200010006140B334620526F6F6D20333031\"\r\n"
				+ "@PJL DMINFO ASCIIHEX=\"04010200010004140869742D61646D696E\"\r\n"
				+ "@PJL DEFAULT TIMEOUT=30\r\n"
				+ "@PJL DMINFO ASCIIHEX=\"04000900020003000900040002000100050005003D140132\"\r\n"
				+ "@PJL DMINFO ASCIIHEX=\"04020500020003000400010001140F42524E303030303030303030303031\"\r\n"
				+ "\u001B%-12345X", Text(data.GenerateApplyData(SettingCommunicationPort.PrintPort, ref errors)));
			Assert.Empty(errors);

			var nonRtc = Load(new SettingPjlConverter(Options(rtc: false, ignore: false)), this.File("json"));
			var pjl = Text(nonRtc.GenerateApplyData(SettingCommunicationPort.PrintPort, ref errors));
			Assert.Contains("@PJL DMINFO ASCIIHEX=\"04000900020003000900040002000100050005003C140869742D61646D696E\"", pjl);
			Assert.Contains("ASCIIHEX=\"04010200010006140B", pjl);
			Assert.Equal(14, errors.Count);
			Assert.All(errors, e => Assert.Equal(SettingErrorInfo.ErrorType.CannotConvertToPjl, e.Type));
			Assert.Contains(errors, e => e.Message.Contains("$.settings.network.wlan_network.node_name"));

			errors.Clear();
			Assert.Equal("\u001B%-12345X@PJL\r\n"
				+ "@PJL DMINFO ASCIIHEX=\"00010200010006\"\r\n"
				+ "@PJL DMINFO ASCIIHEX=\"00010200010004\"\r\n"
				+ "@PJL DINQUIRE TIMEOUT\r\n"
				+ "@PJL DMINFO ASCIIHEX=\"00000900020003000900040002000100050005003D\"\r\n"
				+ "@PJL DMINFO ASCIIHEX=\"00020500020003000400010001\"\r\n"
				+ "\u001B%-12345X", Text(data.GenerateRetrieveRequestData(SettingCommunicationPort.PrintPort, ref errors)));
		}

		[Fact]
		public void PjlConverterReadsTheDeviceReplyIntoSettings()
		{
			var converter = new SettingPjlConverter(Options());
			var reply = Encoding.UTF8.GetBytes("800001020001000614023346\r\n\f"
				+ "@PJL DINQUIRE TIMEOUT\r\n30\r\n\f"
				+ "8000000900020003000900040002000100050005003D140132\r\n\f"
				+ "8000020500020003000400010001140F62726E303030303030303030303031\r\n\f"
				+ "8083010200010004\r\n\f");
			var errors = new List<SettingErrorInfo>();
			var data = new SettingData(converter);
			data.LoadRetrievedData(reply, SettingCommunicationPort.PrintPort, ref errors);
			Assert.Equal(new Dictionary<string, object>
			{
				{ Location, "3F" }, { "$.settings.general.timeout", 30 }, { "$.settings.general.sleep_mode", "deep" }, { NodeName, "brn000000000001" },
			}, data.Settings);
			Assert.Equal(SettingErrorInfo.ErrorType.CannotConvertFromPjl, Assert.Single(errors).Type);
			Assert.True(converter.AnalyzeAcquiredData(reply, SettingCommunicationPort.PrintPort, ref errors).IsRebootRequired);
			Assert.Equal(reply, converter.GetContentDataFromRetrievedData(reply, SettingCommunicationPort.PrintPort, ref errors));

			var request = Encoding.UTF8.GetBytes("\u001B%-12345X@PJL\r\n@PJL DMINFO ASCIIHEX=\"00010200010006\"\r\n@PJL DINQUIRE TIMEOUT\r\n\u001B%-12345X");
			var isEnd = converter.ReadDataEndCheckFunc();
			Assert.False(isEnd(Encoding.UTF8.GetBytes("@PJL DINQUIRE TIMEOUT\r\n30\r\n\f"), request));
			Assert.True(isEnd(Encoding.UTF8.GetBytes("800001020001000614023346\r\n\f@PJL DINQUIRE TIMEOUT\r\n30\r\n\f"), request));
		}

		[Fact]
		public async Task PjlSettingsGoToTheDeviceAndComeBack()
		{
			var description = new DeviceDescription { Address = "127.0.0.70", Oids = new Dictionary<string, OidValue> { { SleepOid, new OidValue { Integer = 1, Writable = true } } } };
			using (var printer = Printer.Start(description))
			{
				var device = DeploySendTests.NetworkDevice("127.0.0.70");
				var converter = new SettingPjlConverter(Options());
				var data = Load(converter, this.File("json"));
				var errors = new List<SettingErrorInfo>();
				var communicator = new SettingCommunicator();
				Assert.Equal(0, await communicator.Send(device, data.GenerateApplyData(SettingCommunicationPort.PrintPort, ref errors), CancellationToken.None));
				Assert.True(SpinWait.SpinUntil(() => { lock (description.PjlDefaults) return description.PjlDefaults.ContainsKey("TIMEOUT"); }, 5000));

				var reply = await communicator.Retrieve(device, data.GenerateRetrieveRequestData(SettingCommunicationPort.PrintPort, ref errors), CancellationToken.None, converter.ReadDataEndCheckFunc());
				var retrieved = new SettingData(converter);
				retrieved.LoadRetrievedData(reply.Bytes, SettingCommunicationPort.PrintPort, ref errors);
				Assert.Empty(errors);
				var table = SettingPjlConvertHelper.LoadPjlTable(Options());
				var expected = data.Settings.Where(s => table.Any(i => i.JsonPath == s.Key)).ToDictionary(s => s.Key, s => s.Value);
				var result = SettingComparator.CompareSettings(expected, retrieved.Settings, table, ref errors);
				Assert.Equal(new[] { NodeName }, result.Diffs.Select(d => d.JsonPath)); // the device's node name is read-only
				Assert.Equal("BRN008077000001", result.Diffs[0].Actual);
				Assert.Equal(5, retrieved.Settings.Count);
			}
		}

		[Fact]
		public async Task NativePackagesGoToTheDeviceAndComeBack()
		{
			var cases = new[] { ("json", (string)null, (string)null), ("dpk", null, null), ("edpk", "pkg9", "initpass"), ("json", null, "wrongpass") };
			await Task.WhenAll(cases.Select((c, i) => Task.Run(async () =>
			{
				var address = "127.0.0." + (72 + i);
				using (var printer = Printer.Start(new DeviceDescription { Address = address }))
				{
					var device = DeploySendTests.NetworkDevice(address);
					var converter = new SettingNativeConverter(new ConvertOptions());
					var data = Load(converter, this.File(c.Item1, c.Item2), c.Item2, c.Item3);
					var errors = new List<SettingErrorInfo>();
					var communicator = new SettingCommunicator();
					var written = await communicator.Retrieve(device, data.GenerateApplyData(SettingCommunicationPort.PrintPort, ref errors), CancellationToken.None, converter.ReadDataEndCheckFunc());
					var content = converter.GetContentDataFromRetrievedData(written.Bytes, SettingCommunicationPort.PrintPort, ref errors);
					if (c.Item3 == "wrongpass")
					{
						Assert.Null(content);
						Assert.Equal(SettingErrorInfo.ErrorType.AuthenticationError, Assert.Single(errors).Type);
						Assert.Null(printer.Device.DpkSettings);
						return;
					}
					Assert.Empty(content);
					Assert.Empty(errors);
					Assert.Equal(c.Item1 == "json" ? "JSON" : "DPK", printer.Device.DpkSettingsType);

					var read = await communicator.Retrieve(device, data.GenerateRetrieveRequestData(SettingCommunicationPort.PrintPort, ref errors), CancellationToken.None, converter.ReadDataEndCheckFunc());
					var wrapper = PJLWrapper.FromByteArray(read.Bytes);
					Assert.Equal((c.Item1 != "json", c.Item3 != null), (wrapper.IsArchived, wrapper.IsEncrypted));
					var retrieved = converter.AnalyzeAcquiredData(read.Bytes, SettingCommunicationPort.PrintPort, ref errors, c.Item3);
					Assert.Empty(errors);
					Assert.True(SettingComparator.CompareSettings(data.Settings, retrieved.Settings, new List<PjlConversionTableItem>(), ref errors).AreIdentical);
					Assert.True(retrieved.IsRebootRequired);
				}
			})));
		}

		[Fact]
		public async Task NativeWrapperFramesThePackageAndMapsTheDeviceErrors()
		{
			var wrapper = new PJLWrapper { Command = PJLWrapper.PackageCommand.Write, IsArchived = true, Reboot = PJLWrapper.RebootSetting.Off, ContentBody = new byte[] { 0x50, 0x4B, 0x0A, 0x00 } };
			Assert.Equal("\u001B%-12345X@PJL\r\n@PJL DPK WRITE ARCHIVED=ON ENCRYPTED=OFF REBOOT=OFF SIZE=4\r\nPK\n\0\u001B%-12345X", Encoding.Latin1.GetString(await wrapper.WrapPackageToByteArray()));

			var reply = Encoding.Latin1.GetBytes("@PJL DPK READ ERROR=1 ARCHIVED=OFF ENCRYPTED=OFF REBOOT=OFF SIZE=3\r\n{\f}\f");
			Assert.False(PJLWrapper.IsEndOfData(reply.Take(reply.Length - 1).ToArray()));
			Assert.True(PJLWrapper.IsEndOfData(reply));
			var parsed = PJLWrapper.FromByteArray(reply);
			Assert.Equal((PJLWrapper.PackageCommand.Read, PJLWrapper.ErrorType.DoneWithSomeUnsupportedItems, PJLWrapper.RebootSetting.Off, "{\f}"),
				(parsed.Command, parsed.Error, parsed.Reboot, Encoding.Latin1.GetString(parsed.ContentBody)));
			Assert.Equal(PJLWrapper.ErrorType.InvalidDataSize, PJLWrapper.FromByteArray(reply.Take(reply.Length - 2).ToArray()).Error);

			var converter = new SettingNativeConverter(new ConvertOptions());
			var expected = new[] { SettingErrorInfo.ErrorType.AuthenticationError, SettingErrorInfo.ErrorType.AuthenticationError, SettingErrorInfo.ErrorType.InvalidParameter }
				.Concat(Enumerable.Repeat(SettingErrorInfo.ErrorType.InvalidParameter, 5)).Concat(Enumerable.Repeat(SettingErrorInfo.ErrorType.DeviceError, 3)).ToArray();
			for (int code = 0; code <= 12; code++)
			{
				var errors = new List<SettingErrorInfo>();
				var content = converter.GetContentDataFromRetrievedData(Encoding.Latin1.GetBytes($"@PJL DPK READ ERROR={code} ARCHIVED=OFF ENCRYPTED=OFF REBOOT=AUTO SIZE=2\r\n{{}}\f"), SettingCommunicationPort.PrintPort, ref errors);
				Assert.Equal(code < 2 ? new SettingErrorInfo.ErrorType[0] : new[] { expected[code - 2] }, errors.Select(e => e.Type));
				Assert.Equal(code < 2 ? "{}" : null, content == null ? null : Encoding.ASCII.GetString(content));
			}
			var noHeader = new List<SettingErrorInfo>();
			Assert.Null(converter.GetContentDataFromRetrievedData(Encoding.ASCII.GetBytes("?"), SettingCommunicationPort.PrintPort, ref noHeader));
			Assert.Equal("HeaderError", Assert.Single(noHeader).Message);
		}

		[Fact]
		public void NativeConverterSendsThePackageAsIsToPhoenixAndBypassSendsTheFile()
		{
			var errors = new List<SettingErrorInfo>();
			var dpk = this.File("dpk");
			var native = Load(new SettingNativeConverter(new ConvertOptions()), dpk);
			var body = native.GenerateApplyData(SettingCommunicationPort.PhoenixSettingPort, ref errors);
			Assert.Equal(System.IO.File.ReadAllBytes(dpk), body);
			using (var zip = new ZipArchive(new MemoryStream(body)))
			using (var json = new StreamReader(zip.GetEntry("setting.json").Open()))
			{
				Assert.DoesNotContain("\n", json.ReadToEnd()); // minified before sending
			}

			var other = Path.Combine(this.dir, "raw.bin");
			System.IO.File.WriteAllBytes(other, new byte[] { 1, 2, 0x1B, 0xFF });
			var bypass = new SettingBypassConverter(new ConvertOptions());
			var data = new SettingData(bypass);
			data.SetFilePath(other, ref errors);
			Assert.Equal(SettingData.DataType.Other, data.Type);
			Assert.Equal(new byte[] { 1, 2, 0x1B, 0xFF }, data.GenerateApplyData(SettingCommunicationPort.PrintPort, ref errors));
			Assert.Null(data.GenerateRetrieveRequestData(SettingCommunicationPort.PrintPort, ref errors));
			Assert.Empty(errors);
		}
	}
}
