namespace Norvirex.Common.Device
{
	/// <summary>
	/// Duplex (two-sided) printing.
	/// </summary>
	public enum BrDuplex
	{
		Simplex
	}
}
