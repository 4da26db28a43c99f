namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// A client that sends a print job to a device.
	/// </summary>
	public interface IBrPrintClient
	{
		BrPrintState Send();

		void Cancel();
	}
}
