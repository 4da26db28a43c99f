using System;
using System.Collections.Generic;

namespace DeployLib
{
	public class ExtraSettingProfile
	{
		private static class JSONPATH
		{
			public static readonly string LANNodeName = @"$.settings.network.wired_network.node_name";
			public static readonly string WLANNodeName = @"$.settings.network.wlan_network.node_name";
			public static readonly string Location = @"$.settings.general.contact_and_location.location";
			public static readonly string Contact = @"$.settings.general.contact_and_location.contact";
		}

		public string LANNodeName { get; set; }
		public string WLANNodeName { get; set; }
		public string Location { get; set; }
		public string Contact { get; set; }

		public static readonly HashSet<string> TargetKeys = new HashSet<string>() { JSONPATH.LANNodeName, JSONPATH.WLANNodeName, JSONPATH.Location, JSONPATH.Contact };

		public string GetExtraValue(string key)
		{
			if (string.Equals(JSONPATH.LANNodeName, key, StringComparison.InvariantCultureIgnoreCase))
			{
				return LANNodeName;
			}
			else if (string.Equals(JSONPATH.WLANNodeName, key, StringComparison.InvariantCultureIgnoreCase))
			{
				return WLANNodeName;

			}
			else if (string.Equals(JSONPATH.Location, key, StringComparison.InvariantCultureIgnoreCase))
			{
				return Location;
			}
			else if (string.Equals(JSONPATH.Contact, key, StringComparison.InvariantCultureIgnoreCase))
			{
				return Contact;
			}
			return null;
		}
	}
}
