namespace Norvirex.Common.Device
{
	/// <summary>
	/// The colour mode of a print job.
	/// </summary>
	public enum BrColorProcessing
	{
		FullColor
	}
}
