using System.Formats.Asn1;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// A value kept as its BER encoding: the NULL of a request, or a reply value that is not read.
	/// </summary>
	internal class BrAsn1EncodedValue : BrAsn1Node
	{
		internal static readonly BrAsn1EncodedValue Null = new BrAsn1EncodedValue(new byte[] { 0x05, 0x00 });

		private readonly byte[] _encoded;

		internal BrAsn1EncodedValue(byte[] encoded)
		{
			_encoded = encoded;
		}

		internal override void Encode(AsnWriter writer)
		{
			writer.WriteEncodedValue(_encoded);
		}
	}
}
