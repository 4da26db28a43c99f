namespace DeployLib
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Newtonsoft.Json;

	/// <summary>
	/// Maps a flag property to the device setting it controls.
	/// </summary>
	public class SettingTypeValue : Attribute
	{
		private ItemOfSettingFileType _value;

		public SettingTypeValue(ItemOfSettingFileType value)
		{
			_value = value;
		}

		public ItemOfSettingFileType Value
		{
			get { return _value; }
		}
	}

	/// <summary>
	/// The flags for details of sending an empty string to device settings.
	/// </summary>
	public class SendingEmptyStringToDeviceSettings
  {
    /// <summary>
    /// Sending an empty string to "LAN nodename" device setting.
    /// </summary>
    [SettingTypeValue(ItemOfSettingFileType.LanNodeName)]
		[JsonProperty("lan_nodename")]
		public bool LanNodeName { get; set; }

    /// <summary>
    /// Sending an empty string to "WLAN nodename" device setting.
    /// </summary>
		[SettingTypeValue(ItemOfSettingFileType.WLanNodeName)]
		[JsonProperty("wlan_nodename")]
		public bool WLanNodeName { get; set; }

    /// <summary>
    /// Sending an empty string to "Contact" device setting.
    /// </summary>
		[SettingTypeValue(ItemOfSettingFileType.Contact)]
		[JsonProperty("contact")]
		public bool Contact { get; set; }

    /// <summary>
    /// Sending an empty string to "Location" device setting.
    /// </summary>
		[SettingTypeValue(ItemOfSettingFileType.Location)]
		[JsonProperty("location")]
		public bool Location { get; set; }

		/// <summary>
		/// Get device setting flags of sending an empty string.
		/// </summary>
		/// <returns>The flags.</returns>
		public IEnumerable<ItemOfSettingFileType> GetSendEmptyStringItems()
		{
			// Evaluated lazily, so the flags are read when the result is enumerated, not when this
			// is called. Only bool properties set to true are mapped, and any mapped to None are
			// dropped.
			return GetType().GetProperties()
				.Where(p => p.PropertyType == typeof(bool))
				.Where(p => (bool)p.GetValue(this))
				.Select(p => GetSettingType(p))
				.Where(p => p != ItemOfSettingFileType.None);
		}

    /// <summary>
    /// Get declared device setting flag attributes of <see cref="ItemOfSettingFileType"/> from a property info.
    /// </summary>
    /// <param name="pi">A property info.</param>
    /// <returns>The declared attribute value of <see cref="ItemOfSettingFileType"/>.</returns>
    public ItemOfSettingFileType GetSettingType(PropertyInfo pi)
		{
			// Every bool property must carry SettingTypeValue: with none, index 0 does not exist
			// and this throws. Passing false skips attributes declared on base-class versions of
			// the property.
			return (pi.GetCustomAttributes(typeof(SettingTypeValue), false) as SettingTypeValue[])[0].Value;
		}
	}
}
