namespace Norvirex.IO
{
	/// <summary>
	/// Creates the network connections of the SDK (Norvirex.Environment.Current.NetworkClientFactory).
	/// </summary>
	public interface IBrNetworkClientFactory
	{
		BrTcpClient CreateTcpClient(string hostName, int port);

		BrUdpClient CreateUdpClient(string hostName, int port);

		IBrSocket CreateSocket(BrProtocolType protocol);

		BrDns CreateDns();

		IBrUdpSocket CreateUdpSocket(BrAddressFamily addressFamily, BrSocketType socketType, BrProtocolType protocolType);
	}

	/// <summary>Values as System.Net.Sockets.AddressFamily.</summary>
	public enum BrAddressFamily
	{
		InterNetwork = 2
	}

	/// <summary>Values as System.Net.Sockets.SocketType.</summary>
	public enum BrSocketType
	{
		Stream = 1,
		Dgram = 2
	}

	/// <summary>Values as System.Net.Sockets.ProtocolType.</summary>
	public enum BrProtocolType
	{
		Tcp = 6,
		Udp = 17
	}
}
