using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeployLib;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	public class SettingCompareValidateTests : IDisposable
	{
		private const string Schema = @"{ ""$schema"": ""http://json-schema.org/draft-07/schema#"", ""type"": ""object"",
  ""properties"": { ""settings"": { ""type"": ""object"", ""properties"": {
    ""general"": { ""type"": ""object"", ""additionalProperties"": false, ""properties"": { ""mode"": { ""type"": ""string"", ""enum"": [ ""on"", ""off"" ] } } },
    ""network"": { ""type"": ""object"", ""properties"": { ""wired_network"": { ""type"": ""object"", ""properties"": { ""node_name"": { ""type"": ""string"", ""maxLength"": 15 } } } } },
    ""administrator"": { ""type"": ""object"", ""properties"": { ""date_and_time"": { ""type"": ""object"", ""properties"": { ""date_time"": { ""type"": ""integer"" } } } } } } } } }";

		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfut_validate_" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose() => Directory.Delete(this.dir, true);

		private static List<SettingErrorInfo> Compare(Dictionary<string, object> expected, Dictionary<string, object> actual, string table = "", List<string> noVerify = null)
		{
			var errors = new List<SettingErrorInfo>();
			var result = SettingComparator.CompareSettings(expected, actual, SettingPjlConvertHelper.LoadPjlTable(new ConvertOptions { PjlTable = table }), ref errors, noVerify);
			Assert.Equal(errors.Count == 0, result.AreIdentical);
			Assert.Equal(errors.Count, result.Diffs.Count);
			Assert.All(errors, e => Assert.Equal(SettingErrorInfo.ErrorType.ComparisonError, e.Type));
			return errors;
		}

		[Fact]
		public void ComparatorReportsWhatTheDeviceDidNotTake()
		{
			const string table = "json_path,target,target_non_rtc,type,no_verify,need_reboot,check_type\n"
				+ "$.s.node,1.3.6.1.4.1.1240.2.3.4.1.1,,charstring,false,true,NodeName\n"
				+ "$.s.ip,1.3.6.1.2.1.4.20.1.1,,charstring,false,false,IPAddress\n"
				+ "$.s.skip,TIMEOUT,,pjl,true,false,AsIs\n";
			var user = "$.settings.network.wired_network.wired_8021x_authentication.user_id";
			var expected = new Dictionary<string, object>
			{
				{ "$.attributes.schema", "v1" }, { "$.s.node", "brn001" }, { "$.s.ip", "2001:db8:0:0:0:0:0:1" }, { "$.s.skip", 1 }, { "$.s.mine", "x" },
				{ user, BEManager.ConvertToOutputData("user1") }, { "$.settings.network.wlan_network.wireless.network_key", new byte[] { 1 } }, { "$.s.n", 5 },
			};
			var actual = new Dictionary<string, object> { { "$.s.node", "BRN001" }, { "$.s.ip", "2001:db8::1" }, { "$.s.skip", 2 }, { user, "user1" }, { "$.s.n", 5 } };
			Assert.Empty(Compare(expected, actual, table, new List<string> { "$.s.mine" }));

			expected = new Dictionary<string, object> { { "$.s.node", "BRN001" }, { "$.s.gone", "x" }, { "$.s.null", null }, { "$.s.none", null }, { "$.s.n", 5 } };
			actual = new Dictionary<string, object> { { "$.s.node", "BRN002" }, { "$.s.null", "set" }, { "$.s.n", "5" } };
			Assert.Equal(new[]
			{
				"comparison error: $.s.node, the value in the setting file: BRN001,  the value in the device: BRN002",
				"comparison error: $.s.gone, the value in the setting file: x,  the value in the device: none",
				"comparison error: $.s.null, the value in the setting file: ,  the value in the device: set",
				"comparison error: $.s.none, the value in the setting file: ,  the value in the device: none",
				"comparison error: $.s.n, the value in the setting file: 5,  the value in the device: 5",
			}, Compare(expected, actual, table).Select(e => e.Message));
		}

		private SettingData Setting(string json, int schemaVersion)
		{
			var path = Path.Combine(this.dir, Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(path, json);
			var errors = new List<SettingErrorInfo>();
			var data = new SettingData { DeviceForDebug = new DeviceProfile { JsonSchemaVersion = schemaVersion } };
			data.SetFilePath(path, ref errors);
			Assert.Empty(errors);
			return data;
		}

		[Fact]
		public void ValidatorChecksTheFileAgainstTheDeviceSchema()
		{
			Directory.CreateDirectory(Path.Combine(this.dir, "v1"));
			File.WriteAllText(Path.Combine(this.dir, "v1", "setting_schema.json"), Schema);
			var schemaFile = Path.Combine(this.dir, "schema.json");
			File.WriteAllText(schemaFile, Schema);

			// nulls, the objects they leave empty and the date-time are removed before validating
			var valid = @"{ ""settings"": { ""general"": { ""mode"": ""on"", ""extra"": null, ""sub"": { ""y"": null } }, ""network"": { ""wired_network"": { ""node_name"": ""BRN1"" } },
  ""administrator"": { ""date_and_time"": { ""date_time"": ""2025-01-01T00:00:00"" } } } }";
			var errors = new List<SettingErrorInfo>();
			Assert.True(SettingInputValidator.IsValid(this.Setting(valid, 1), this.dir, ref errors));
			Assert.Empty(errors);
			Assert.True(SettingInputValidator.IsValid(this.Setting(valid.Replace("\"2025-01-01T00:00:00\"", "7"), 2), schemaFile));

			var tooLong = this.Setting(@"{ ""settings"": { ""network"": { ""wired_network"": { ""node_name"": ""BRN0123456789ABC"" } } } }", 1);
			Assert.False(SettingInputValidator.IsValid(tooLong, schemaFile, ref errors));
			Assert.Equal(SettingErrorInfo.ErrorType.InvalidSettingFile, Assert.Single(errors).Type);
			Assert.Contains("StringTooLong", errors[0].Message);
			Assert.Contains("settings.network.wired_network.node_name", errors[0].Message);
			Assert.False(SettingInputValidator.IsValid(tooLong, schemaFile));

			// an empty string outside its enum is dropped for a V1 device, an error for later ones
			var empty = @"{ ""settings"": { ""general"": { ""mode"": """" } } }";
			var v1 = this.Setting(empty, 1);
			errors.Clear();
			Assert.True(SettingInputValidator.IsValid(v1, this.dir, ref errors));
			Assert.False(v1.Settings.ContainsKey("$.settings.general.mode"));
			var v2 = this.Setting(empty, 2);
			Assert.False(SettingInputValidator.IsValid(v2, schemaFile, ref errors));
			Assert.Contains("NotInEnumeration", Assert.Single(errors).Message);
			Assert.True(v2.Settings.ContainsKey("$.settings.general.mode"));

			errors.Clear();
			Assert.False(SettingInputValidator.IsValid(v2, this.dir, ref errors)); // no v2 schema in the folder
			Assert.Equal(SettingErrorInfo.ErrorType.FileNotFound, Assert.Single(errors).Type);
		}
	}
}
