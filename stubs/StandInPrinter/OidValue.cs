// Part of the stand-in printer (not product code): one value of the device's OID table.
using System;
using System.Text;

namespace StandInPrinter
{
	/// <summary>
	/// A typed value, set by one of its properties: String (OCTET STRING of UTF-8 text), Integer (INTEGER),
	/// Hex (OCTET STRING of these bytes) or ObjectId (OBJECT IDENTIFIER). Immutable: a change stores a new value.
	/// </summary>
	public sealed class OidValue
	{
		public string String { get; init; }

		public int? Integer { get; init; }

		public string Hex { get; init; }

		public string ObjectId { get; init; }

		/// <summary>An SNMP SET may change it.</summary>
		public bool Writable { get; init; }

		/// <summary>The bytes of an OCTET STRING value.</summary>
		public byte[] GetBytes()
		{
			return this.Hex != null ? Convert.FromHexString(this.Hex) : Encoding.UTF8.GetBytes(this.String ?? "");
		}
	}
}
