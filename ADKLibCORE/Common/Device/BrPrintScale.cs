namespace Norvirex.Common.Device
{
	/// <summary>
	/// The scaling of a print job.
	/// </summary>
	public enum BrPrintScale
	{
		NoScaling
	}
}
