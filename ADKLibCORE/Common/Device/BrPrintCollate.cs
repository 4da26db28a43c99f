namespace Norvirex.Common.Device
{
	/// <summary>
	/// Collated printing of copies.
	/// </summary>
	public enum BrPrintCollate
	{
		OFF
	}
}
