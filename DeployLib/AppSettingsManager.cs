using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DeployLib
{
	public class AppSettingsManager
	{
		public class AppSettingsData
		{
			[JsonProperty("debug")]
			public DebugOption Debug { get; set; }

			/// <summary>
			/// 検証をSkipするかどうか
			/// </summary>
			[JsonProperty("skip_verify")]
			public bool SkipVerify { get; set; }

			[JsonProperty("apply_empty_string")]
			public SendingEmptyStringToDeviceSettings SendStringEmptySettings { get; set; }

			[JsonProperty("search_timeout")]
			public int SearchTimeout { get; set; } = 30 * 1000;
			[JsonProperty("snmp_settings")]
			public SnmpSettings SnmpSettings { get; set; }
			[JsonProperty("use_legacy_connection")]
			public bool UseLegacyConnection { get; set; }
		}
		[JsonProperty("app_settings")]
		public AppSettingsData AppSettings { get; set; }

		public AppSettingsManager()
		{
			AppSettings = new AppSettingsData();
		}

		public async Task<bool> Load(string jsonFilePath)
		{
			return await Task<bool>.Run(() => {
				try
				{
					var fInfo = new FileInfo(jsonFilePath);
					if (fInfo.Exists)
					{
						using (FileStream fs = fInfo.Open(FileMode.Open))
						using (TextReader sr = new StreamReader(fs))
						{
							var json = JObject.Parse(sr.ReadToEnd()).ToObject<AppSettingsManager>();
							AppSettings = json.AppSettings;

							return true;
						}
					}
				}
				catch (Exception)
				{
				}
				return false;
			}).ConfigureAwait(false);
		}
		public async Task<bool> Save(string jsonFilePath)
		{
			return await Task<bool>.Run(() => {
				try
				{
					var fInfo = new FileInfo(jsonFilePath);
					using (FileStream fs = fInfo.Open(FileMode.Create, FileAccess.Write))
					using (StreamWriter sw = new StreamWriter(fs))
					using (JsonWriter jsonWriter = new JsonTextWriter(sw))
					{
						JObject o = JObject.FromObject(this);
						o.WriteTo(jsonWriter);
						return true;
					}
				}
				catch (Exception)
				{
				}
				return false;
			}).ConfigureAwait(false);
		}
	}
}
