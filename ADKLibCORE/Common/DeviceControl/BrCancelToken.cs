namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// Something that can be cancelled.
	/// </summary>
	public interface BrCancelToken
	{
		void Cancel();

		bool IsCancelled();
	}
}
