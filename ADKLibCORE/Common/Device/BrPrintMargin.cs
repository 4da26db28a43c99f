namespace Norvirex.Common.Device
{
	/// <summary>
	/// The margin of a print job.
	/// </summary>
	public enum BrPrintMargin
	{
		Normal
	}
}
