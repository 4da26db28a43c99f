using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using Norvirex.Common.DeviceControl;
using Norvirex.IO;

namespace Norvirex.Connection.Network
{
	/// <summary>
	/// SNMP v1 client over UDP to port 161 of one device.
	/// </summary>
	public class BrNetworkSnmpClient : BrSnmpClient
	{
		private const int PORT_SNMP = 161;

		private IBrUdpSocket _socket;

		private string _address;

		/// <summary>Resolves an IPv4 address or a node name; false if the name gives no IPv4 address.</summary>
		public override bool Connect(string ipOrHostName)
		{
			BrIPAddress address;
			if (!BrIPAddress.TryParse(ipOrHostName, out address))
			{
				address = Norvirex.Environment.Current.NetworkClientFactory.CreateDns().GetHostAddresses(ipOrHostName).FirstOrDefault(a => a.IsInternetwork);
				if (address == null)
				{
					return false;
				}
			}
			Dispose();
			_address = address.ToString();
			_socket = Norvirex.Environment.Current.NetworkClientFactory.CreateUdpSocket(BrAddressFamily.InterNetwork, BrSocketType.Dgram, BrProtocolType.Udp);
			_socket.Bind(BrIPAddress.Any.ToString());
			return true;
		}

		public override BrSnmpResult RequestGet(BrSnmpRequest request, int timeout, int tryCount)
		{
			return Request(request, timeout, tryCount) ?? new BrSnmpResult { State = BrSnmpResult.SnmpState.ErrorTimeout };
		}

		public override BrSnmpResult RequestSet(BrSnmpRequest request, int timeout, int tryCount)
		{
			return Request(request, timeout, tryCount);
		}

		/// <summary>The first GetResponse from the device with the request's id, or null after tryCount timeouts.</summary>
		private BrSnmpResult Request(BrSnmpRequest request, int timeout, int tryCount)
		{
			byte[] packet = request.Packet.ReadPacket();
			byte[] buffer = new byte[65536];
			for (int i = 0; i < tryCount; i++)
			{
				string address = _address;
				int port = 0;
				while (_socket.Available > 0)
				{
					_socket.ReceiveFrom(buffer, ref address, ref port);
				}
				_socket.SendTo(packet, _address, PORT_SNMP);
				Stopwatch watch = Stopwatch.StartNew();
				int remaining;
				while ((remaining = timeout - (int)watch.ElapsedMilliseconds) > 0)
				{
					_socket.SetSocketOption(BrSocketOptionLevel.Socket, BrSocketOptionName.ReceiveTimeout, remaining);
					int length;
					try
					{
						length = _socket.ReceiveFrom(buffer, ref address, ref port);
					}
					catch (SocketException)
					{
						break;
					}
					if (address != _address || port != PORT_SNMP)
					{
						continue;
					}
					BrSnmpPacket reply = new BrSnmpPacket(buffer.Take(length).ToArray());
					if (reply.IsValidPacket() && reply.RequestId == request.Packet.RequestId)
					{
						return new BrSnmpResult(reply);
					}
				}
			}
			return null;
		}

		public override void Dispose()
		{
			if (_socket != null)
			{
				_socket.Dispose();
				_socket = null;
			}
		}
	}
}
