namespace Norvirex.Common.Device
{
	/// <summary>
	/// The colour matching of a print job.
	/// </summary>
	public enum BrPrintColorMatching
	{
		ContentOriginal
	}
}
