using System;

namespace Norvirex.IO
{
	/// <summary>
	/// The network factory over System.Net: TCP sockets, UDP sockets and the system DNS.
	/// </summary>
	public class BrNetworkClientFactory : IBrNetworkClientFactory
	{
		public BrTcpClient CreateTcpClient(string hostName, int port)
		{
			throw new NotSupportedException();
		}

		public BrUdpClient CreateUdpClient(string hostName, int port)
		{
			throw new NotSupportedException();
		}

		/// <summary>A TCP socket.</summary>
		public IBrSocket CreateSocket(BrProtocolType protocol)
		{
			return new BrNetworkSocket();
		}

		public BrDns CreateDns()
		{
			return new BrDns();
		}

		public IBrUdpSocket CreateUdpSocket(BrAddressFamily addressFamily, BrSocketType socketType, BrProtocolType protocolType)
		{
			return new BrNetworkUdpSocket(addressFamily, socketType, protocolType);
		}
	}
}
