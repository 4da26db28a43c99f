using System.Formats.Asn1;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// A BER value of an SNMP varbind.
	/// </summary>
	public abstract class BrAsn1Node
	{
		private static readonly Asn1Tag IpAddressTag = new Asn1Tag(TagClass.Application, 0);

		internal abstract void Encode(AsnWriter writer);

		/// <summary>INTEGER, OCTET STRING and IpAddress become their nodes; any other value (NULL, OID, counters) is kept encoded.</summary>
		internal static BrAsn1Node Decode(AsnReader reader)
		{
			Asn1Tag tag = reader.PeekTag();
			int value;
			if (tag.HasSameClassAndValue(Asn1Tag.Integer) && reader.TryReadInt32(out value))
			{
				return new BrAsn1Integer(value);
			}
			if (tag.HasSameClassAndValue(Asn1Tag.PrimitiveOctetString) || tag.HasSameClassAndValue(IpAddressTag))
			{
				return new BrAsn1OctetString(reader.ReadOctetString(tag));
			}
			return new BrAsn1EncodedValue(reader.ReadEncodedValue().ToArray());
		}
	}
}
