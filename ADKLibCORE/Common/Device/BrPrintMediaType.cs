namespace Norvirex.Common.Device
{
	/// <summary>
	/// A paper type of a print job.
	/// </summary>
	public enum BrPrintMediaType
	{
		Plain
	}
}
