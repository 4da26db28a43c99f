namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// Data read from the start to the end, and again after Reset.
	/// </summary>
	public interface IBrReadStream
	{
		/// <returns>the bytes read, 0 at the end of the data</returns>
		int Read(byte[] buffer, int offset, int length);

		int GetLength();

		void Reset();
	}
}
