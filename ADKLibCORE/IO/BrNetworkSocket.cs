using System.Net;
using System.Net.Sockets;
using Norvirex.Common.DeviceControl;

namespace Norvirex.IO
{
	/// <summary>
	/// IBrSocket over a TCP System.Net.Sockets.Socket.
	/// </summary>
	internal class BrNetworkSocket : IBrSocket
	{
		private readonly Socket _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

		public void Connect(string hostName, int port)
		{
			_socket.Connect(hostName, port);
		}

		public void Connect(byte[] ipAddress, int port)
		{
			_socket.Connect(new IPAddress(ipAddress), port);
		}

		public int Send(byte[] buffer, int offset, int count)
		{
			return _socket.Send(buffer, offset, count, SocketFlags.None);
		}

		public int Receive(byte[] buffer, int offset, int count)
		{
			return _socket.Receive(buffer, offset, count, SocketFlags.None);
		}

		public int Receive(byte[] buffer)
		{
			return _socket.Receive(buffer);
		}

		public void Close()
		{
			_socket.Close();
		}

		public void Shutdown(BrConnectionDirection connection)
		{
			_socket.Shutdown((SocketShutdown)connection);
		}

		public void SetTimeout(int milisec, BrConnectionDirection connection)
		{
			if (connection != BrConnectionDirection.Send)
			{
				_socket.ReceiveTimeout = milisec;
			}
			if (connection != BrConnectionDirection.Receive)
			{
				_socket.SendTimeout = milisec;
			}
		}

		public void Dispose()
		{
			_socket.Dispose();
		}
	}
}
