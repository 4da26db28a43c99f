namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// An SNMP object identifier, in dotted form as given (a scalar's with its ".0").
	/// </summary>
	public class BrMIB
	{
		public BrMIB(string oid)
		{
			Original = oid;
		}

		public string Original { get; private set; }

		public override bool Equals(object obj)
		{
			BrMIB other = obj as BrMIB;
			return other != null && Original == other.Original;
		}

		public override int GetHashCode()
		{
			return Original.GetHashCode();
		}
	}
}
