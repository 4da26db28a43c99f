namespace Norvirex.Common.Device
{
	/// <summary>
	/// The scaling of a fax image.
	/// </summary>
	public enum BrFaxScaling
	{
		FitToPaper
	}
}
