namespace DeployLib
{
	public class SnmpApplicationSettings
	{
		public static string CommunityNameGet;
		public static string CommunityNameSet;

		public static void Setup(SnmpSettings snmpSettings)
		{
			if (snmpSettings == null || snmpSettings.SnmpV1V2cModeSettings == null)
			{
				CommunityNameGet = "public";
				CommunityNameSet = "internal";
				return;
			}
			CommunityNameGet = snmpSettings.SnmpV1V2cModeSettings.CommunityNameGet ?? "public";
			CommunityNameSet = snmpSettings.SnmpV1V2cModeSettings.CommunityNameSet ?? "internal";
		}
	}
}
