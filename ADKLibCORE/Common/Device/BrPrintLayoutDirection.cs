namespace Norvirex.Common.Device
{
	/// <summary>
	/// The order of the pages on one sheet.
	/// </summary>
	public enum BrPrintLayoutDirection
	{
		RightThenBottom
	}
}
