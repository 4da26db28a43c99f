namespace Norvirex.Common.Device
{
	/// <summary>
	/// The output quality of a print job.
	/// </summary>
	public enum BrPrintOutputQuality
	{
		Document
	}
}
