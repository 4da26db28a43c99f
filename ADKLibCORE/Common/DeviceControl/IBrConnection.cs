using System;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// A stream connection to a device (IBrSocket over TCP).
	/// </summary>
	public interface IBrConnection : IDisposable
	{
		int Send(byte[] buffer, int offset, int count);

		int Receive(byte[] buffer, int offset, int count);

		void Shutdown(BrConnectionDirection connection);

		void SetTimeout(int milisec, BrConnectionDirection connection);

		void Close();
	}
}
