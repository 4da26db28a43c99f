namespace Norvirex.Common.Device
{
	/// <summary>
	/// The resolution of a fax.
	/// </summary>
	public enum BrFaxResolution
	{
		Fine
	}
}
