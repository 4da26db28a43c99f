using System.Net;
using System.Net.Sockets;

namespace Norvirex.IO
{
	/// <summary>
	/// IBrUdpSocket over System.Net.Sockets.Socket.
	/// </summary>
	internal class BrNetworkUdpSocket : IBrUdpSocket
	{
		private readonly Socket _socket;

		internal BrNetworkUdpSocket(BrAddressFamily addressFamily, BrSocketType socketType, BrProtocolType protocolType)
		{
			_socket = new Socket((AddressFamily)addressFamily, (SocketType)socketType, (ProtocolType)protocolType);
		}

		public int Available
		{
			get { return _socket.Available; }
		}

		public void SetSocketOption(BrSocketOptionLevel optionLevel, BrSocketOptionName optionName, int optionValue)
		{
			_socket.SetSocketOption((SocketOptionLevel)optionLevel, (SocketOptionName)optionName, optionValue);
		}

		public void Bind(string localAddress)
		{
			_socket.Bind(new IPEndPoint(IPAddress.Parse(localAddress), 0));
		}

		public int SendTo(byte[] buffer, string address, int port)
		{
			return _socket.SendTo(buffer, new IPEndPoint(IPAddress.Parse(address), port));
		}

		public int ReceiveFrom(byte[] buffer, ref string address, ref int port)
		{
			EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
			int length = _socket.ReceiveFrom(buffer, ref remote);
			address = ((IPEndPoint)remote).Address.ToString();
			port = ((IPEndPoint)remote).Port;
			return length;
		}

		public void Dispose()
		{
			_socket.Dispose();
		}
	}
}
