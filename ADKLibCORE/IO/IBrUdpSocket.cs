using System;

namespace Norvirex.IO
{
	/// <summary>
	/// A datagram socket. ReceiveFrom throws on its timeout, and once the socket is disposed (also from another thread).
	/// </summary>
	public interface IBrUdpSocket : IDisposable
	{
		/// <summary>Bytes received and not read yet.</summary>
		int Available { get; }

		void SetSocketOption(BrSocketOptionLevel optionLevel, BrSocketOptionName optionName, int optionValue);

		/// <summary>Binds to the local address, any port.</summary>
		void Bind(string localAddress);

		int SendTo(byte[] buffer, string address, int port);

		int ReceiveFrom(byte[] buffer, ref string address, ref int port);
	}

	/// <summary>Values as System.Net.Sockets.SocketOptionLevel.</summary>
	public enum BrSocketOptionLevel
	{
		IP = 0,
		Socket = 0xFFFF
	}

	/// <summary>Values as System.Net.Sockets.SocketOptionName.</summary>
	public enum BrSocketOptionName
	{
		IpTimeToLive = 4,
		Broadcast = 0x20,
		ReceiveTimeout = 0x1006
	}
}
