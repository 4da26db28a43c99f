using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using DeployLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	public class DeploySettingsTests : IDisposable
	{
		private const string Sample = @"{ ""attributes"": { ""schema"": ""v1/setting_schema.json"" },
  ""settings"": {
    ""general"": { ""contact_and_location"": { ""location"": ""3F Room 301"", ""contact"": ""it-admin"" }, ""sleep_time"": 5, ""eco"": true },
    ""network"": { ""wired_network"": { ""node_name"": ""BRN1"", ""wired_8021x_authentication"": { ""user_id"": ""user1"" } },
                 ""wlan_network"": { ""node_name"": ""BRW1"" } },
    ""administrator"": { ""date_and_time"": { ""date_time"": ""2025-01-01T00:00:00"" }, ""note"": null } } }";

		private const string UserId = "$.settings.network.wired_network.wired_8021x_authentication.user_id";

		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfut_settings_" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose() => Directory.Delete(this.dir, true);

		private string Json()
		{
			var path = Path.Combine(this.dir, "setting.json");
			File.WriteAllText(path, Sample);
			return path;
		}

		private string Dpk()
		{
			var path = Path.Combine(this.dir, "setting.dpk");
			using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				zip.CreateEntryFromFile(this.Json(), "setting.json");
			}
			return path;
		}

		private static SettingData Load(string path, string password, List<SettingErrorInfo> errors)
		{
			var data = new SettingData();
			data.SetFilePath(path, ref errors, password);
			return data;
		}

		[Fact]
		public async Task SettingDataLoadsJsonDpkAndEdpk()
		{
			var edpk = Path.Combine(this.dir, "setting.edpk");
			var dpk = this.Dpk();
			Assert.True(await FilePackager.EncryptFile(new FileInfo(dpk), new FileInfo(edpk), new FilePackager.EncryptInfo { Password = "pkg6" }));
			Assert.NotEqual(File.ReadAllBytes(dpk).Take(16), File.ReadAllBytes(edpk).Take(16));

			foreach (var (path, password) in new[] { (this.Json(), (string)null), (dpk, null), (edpk, "pkg6") })
			{
				var errors = new List<SettingErrorInfo>();
				var data = Load(path, password, errors);
				Assert.Empty(errors);
				Assert.Equal(5, data.Settings["$.settings.general.sleep_time"]);
				Assert.Equal(true, data.Settings["$.settings.general.eco"]);
				Assert.Equal("3F Room 301", data.Settings["$.settings.general.contact_and_location.location"]);
				Assert.Equal("2025-01-01T00:00:00", data.Settings["$.settings.administrator.date_and_time.date_time"]);
				Assert.Null(data.Settings["$.settings.administrator.note"]);
				Assert.IsType<byte[]>(data.Settings[UserId]); // BEManager's output form
				Assert.True(JToken.DeepEquals(JObject.Parse(Sample), JObject.Parse(data.ToJson())));
			}

			var wrong = new List<SettingErrorInfo>();
			Load(edpk, "wrong", wrong);
			Assert.Equal(SettingErrorInfo.ErrorType.InvalidSettingFile, Assert.Single(wrong).Type);

			// an EDPK goes as it is without a password to encrypt it with, or when it could not be opened
			var unopened = Load(edpk, null, new List<SettingErrorInfo>());
			unopened.PackageEncryptPassword = "dev6";
			foreach (var data in new[] { Load(edpk, "pkg6", new List<SettingErrorInfo>()), unopened })
			{
				var errors = new List<SettingErrorInfo>();
				Assert.Equal(File.ReadAllBytes(edpk), data.GetEncryptedPackage(ref errors));
				Assert.Empty(errors);
			}

			// formatting an EDPK whose JSON is broken leaves no decrypted package behind
			File.WriteAllText(dpk + ".json", "{ broken");
			File.Delete(dpk);
			using (var zip = ZipFile.Open(dpk, ZipArchiveMode.Create))
			{
				zip.CreateEntryFromFile(dpk + ".json", "setting.json");
			}
			Assert.True(await FilePackager.EncryptFile(new FileInfo(dpk), new FileInfo(edpk), new FilePackager.EncryptInfo { Password = "pkg6" }));
			Assert.ThrowsAny<Exception>(() => SettingUtils.FormatJsonInEdpk(edpk, edpk, "pkg6", Newtonsoft.Json.Formatting.None));
			Assert.False(File.Exists(edpk + ".dpk"));
		}

		[Fact]
		public void BEManagerCodesTheSecretItems()
		{
			Assert.True(BEManager.NeedConvert(UserId));
			Assert.True(BEManager.IsNoReturnProperty("$.settings.network.wlan_network.wireless.network_key"));
			Assert.False(BEManager.NeedConvert("$.settings.general.contact_and_location.location"));
			var secret = "päss-word-longer-than-16-bytes";
			Assert.Equal(secret, BEManager.ConvertToInputData(BEManager.ConvertToOutputData(secret)));
		}

		[Fact]
		public async Task EditorWritesExtraInformationIntoJsonAndDpk()
		{
			var extra = new ExtraSettingProfile { LANNodeName = "BRN-NEW", WLANNodeName = "BRW-NEW", Location = "Lab 6", Contact = "me" };
			foreach (var path in new[] { this.Json(), this.Dpk() })
			{
				var original = File.ReadAllBytes(path);
				var edited = await SettingFileEditor.ApplyExtraInformation(new FileInfo(path), extra);
				var settings = Load(edited.FullName, null, new List<SettingErrorInfo>()).Settings;
				Assert.Equal("BRN-NEW", settings["$.settings.network.wired_network.node_name"]);
				Assert.Equal("BRW-NEW", settings["$.settings.network.wlan_network.node_name"]);
				Assert.Equal("Lab 6", settings["$.settings.general.contact_and_location.location"]);
				Assert.Equal("me", settings["$.settings.general.contact_and_location.contact"]);
				Assert.Equal(5, settings["$.settings.general.sleep_time"]);
				Assert.Equal(original, File.ReadAllBytes(path));
			}

			// one editor run twice on a plain JSON of the same name
			var file = new SettingFileEditor.SettingFile();
			foreach (var name in new[] { "BRN-A", "BRN-B" })
			{
				Assert.True(await file.Initialize(new FileInfo(this.Json())));
				file.Json = file.Json.Replace("BRN1", name);
				Assert.Contains(name, File.ReadAllText((await file.RetrieveResult()).FullName));
			}

			var json = SettingFileEditor.EditJson(@"{ ""a"": { ""b"": 1 }, ""c"": 2 }", new Dictionary<string, SettingFileEditor.EditValue>
			{
				{ "$.a.b", new SettingFileEditor.EditValue(SettingFileEditor.EditType.Remove, null) },
				{ "$.x.y", new SettingFileEditor.EditValue(SettingFileEditor.EditType.AddOrReplace, 7) },
			});
			Assert.True(JToken.DeepEquals(JObject.Parse(@"{ ""c"": 2, ""x"": { ""y"": 7 } }"), JObject.Parse(json)));
		}

		[Fact]
		public void DmInfoParamEncodesAndDecodesPml()
		{
			const string rtc = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.7.0", schema = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3", location = "1.3.6.1.2.1.1.6";
			Assert.Equal("00000B00020003000900040002000100050008000100070000", new DmInfoParam { Command = SettingConverter.CommandType.Get, Oid = rtc }.ToAsciiHex());
			Assert.Equal("0401020001000614023346", new DmInfoParam { Command = SettingConverter.CommandType.Set, Oid = location, TypeName = PjlConversionTableItem.TYPE_CHARSTRING, Value = "3F" }.ToAsciiHex());
			Assert.EndsWith("1402C3A9", new DmInfoParam { Command = SettingConverter.CommandType.Set, Oid = location, TypeName = PjlConversionTableItem.TYPE_CHARSTRING, Value = "é" }.ToAsciiHex());

			var types = new Dictionary<string, string> { { rtc, PjlConversionTableItem.TYPE_BOOL }, { schema, PjlConversionTableItem.TYPE_INTSTRING }, { location, PjlConversionTableItem.TYPE_CHARSTRING } };
			Assert.Equal(true, DmInfoParam.FromAsciiHex("8000000B00020003000900040002000100050008000100070000140131", types).Value);
			Assert.Equal(3, DmInfoParam.FromAsciiHex("8000000A0002000300090004000200010005000500030003140133", types).Value);
			Assert.Equal("é", DmInfoParam.FromAsciiHex("80000102000100061402C3A9", types).Value);
			var failed = DmInfoParam.FromAsciiHex("8083000A0002000300090004000200010005000500030003", types);
			Assert.Equal((DmInfoParam.ErrorType.UnknownOid, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3", null), (failed.Error, failed.Oid, failed.Value));
			var untyped = DmInfoParam.FromAsciiHex("80000102000100061402C3A9", new Dictionary<string, string>());
			Assert.Equal((DmInfoParam.ErrorType.None, location, null), (untyped.Error, untyped.Oid, untyped.Value));
		}

		[Fact]
		public async Task AppSettingsSaveThenLoadRoundTrips()
		{
			var path = Path.Combine(this.dir, "appsettings.json");
			var manager = new AppSettingsManager();
			manager.AppSettings.Debug = new DebugOption { LogLevel = 1, DumpRawData = true, Output = new string('d', 300) };
			Assert.True(await manager.Save(path));
			manager.AppSettings = new AppSettingsManager.AppSettingsData { SearchTimeout = 6000, SkipVerify = true };
			Assert.True(await manager.Save(path));

			var loaded = new AppSettingsManager();
			Assert.True(await loaded.Load(path));
			Assert.Equal(6000, loaded.AppSettings.SearchTimeout);
			Assert.True(loaded.AppSettings.SkipVerify);
			Assert.Null(loaded.AppSettings.Debug);
			Assert.False(await loaded.Load(Path.Combine(this.dir, "none.json")));
		}

		[Fact]
		public async Task AppSettingsGiveTheEmptyStringItems()
		{
			var path = Path.Combine(this.dir, "appsettings.json");
			File.WriteAllText(path, @"{""app_settings"":{""debug"":{""log_level"":2,""dump_raw_data"":false,""output_path"":""debug""},""skip_verify"":false,
  ""apply_empty_string"":{""lan_nodename"":true,""wlan_nodename"":false,""contact"":true,""location"":true},""search_timeout"":30000,
  ""snmp_settings"":{""snmp_v1_v2c_mode_settings"":{""community_name_get"":""public6"",""community_name_set"":""internal6""}},""use_legacy_connection"":false}}");
			var manager = new AppSettingsManager();
			Assert.True(await manager.Load(path));
			Assert.Equal(new[] { ItemOfSettingFileType.LanNodeName, ItemOfSettingFileType.Contact, ItemOfSettingFileType.Location },
				manager.AppSettings.SendStringEmptySettings.GetSendEmptyStringItems());
			Assert.Equal(2, manager.AppSettings.Debug.LogLevel);
			Assert.Equal("internal6", manager.AppSettings.SnmpSettings.SnmpV1V2cModeSettings.CommunityNameSet);
		}
	}
}
