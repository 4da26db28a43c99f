using System.Formats.Asn1;
using System.Text;
using Norvirex.Common.Util;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// An OCTET STRING value: bytes, or text in a device character set.
	/// </summary>
	public class BrAsn1OctetString : BrAsn1Node
	{
		private readonly byte[] _value;

		public BrAsn1OctetString(byte[] value)
		{
			_value = value;
		}

		public BrAsn1OctetString(string value, BrCharacterSet charSet)
			: this(BrCharacterSetUtil.Convert(value, charSet))
		{
		}

		public byte[] GetValue()
		{
			return _value;
		}

		public string GetStringValue()
		{
			return Encoding.UTF8.GetString(_value);
		}

		public string GetStringValue(BrCharacterSet charSet)
		{
			return BrCharacterSetUtil.GetEncoding(charSet).GetString(_value);
		}

		internal override void Encode(AsnWriter writer)
		{
			writer.WriteOctetString(_value);
		}
	}
}
