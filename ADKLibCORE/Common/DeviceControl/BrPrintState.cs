namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// The result of a print job.
	/// </summary>
	public enum BrPrintState
	{
		Success,
		ErrorPrint,
		ErrorPrintInvalidArgument,
		ErrorPrintConnectionFailure,
		ErrorPrintCancelJob
	}
}
