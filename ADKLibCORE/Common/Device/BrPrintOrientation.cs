namespace Norvirex.Common.Device
{
	/// <summary>
	/// The orientation of a page.
	/// </summary>
	public enum BrPrintOrientation
	{
		AutoRotation
	}
}
