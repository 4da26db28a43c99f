using System;
using Norvirex.Common.DeviceControl;

namespace Norvirex.IO
{
	/// <summary>
	/// A stream (TCP) socket.
	/// </summary>
	public interface IBrSocket : IBrConnection, IDisposable
	{
		void Connect(string hostName, int port);

		void Connect(byte[] ipAddress, int port);

		int Receive(byte[] buffer);
	}
}
