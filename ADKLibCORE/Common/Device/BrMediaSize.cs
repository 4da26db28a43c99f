namespace Norvirex.Common.Device
{
	/// <summary>
	/// A paper size.
	/// </summary>
	public enum BrMediaSize
	{
		ISO_A4
	}
}
