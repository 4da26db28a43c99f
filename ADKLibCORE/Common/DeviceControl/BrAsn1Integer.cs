using System.Formats.Asn1;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// An INTEGER value (booleans are INTEGER 1 = true).
	/// </summary>
	public class BrAsn1Integer : BrAsn1Node
	{
		private readonly int _value;

		public BrAsn1Integer(int value)
		{
			_value = value;
		}

		public int GetValue()
		{
			return _value;
		}

		internal override void Encode(AsnWriter writer)
		{
			writer.WriteInteger(_value);
		}
	}
}
