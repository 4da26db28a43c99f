using Newtonsoft.Json;

namespace DeployLib
{
	public class SnmpSettings
	{
		[JsonProperty("snmp_v1_v2c_mode_settings")]
		public SnmpV1V2cModeSettings SnmpV1V2cModeSettings { get; set; }
	}

	public class SnmpV1V2cModeSettings
	{
		[JsonProperty("community_name_get")]
		public string CommunityNameGet { get; set; }
		[JsonProperty("community_name_set")]
		public string CommunityNameSet { get; set; }
	}
}
