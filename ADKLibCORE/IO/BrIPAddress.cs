using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Norvirex.IO
{
	/// <summary>
	/// An IP address (System.Net.IPAddress).
	/// </summary>
	public class BrIPAddress
	{
		private readonly IPAddress _address;

		internal BrIPAddress(IPAddress address)
		{
			_address = address;
		}

		/// <summary>0.0.0.0</summary>
		public static BrIPAddress Any
		{
			get { return new BrIPAddress(IPAddress.Any); }
		}

		/// <summary>255.255.255.255</summary>
		public static BrIPAddress LimitedBroadcast
		{
			get { return new BrIPAddress(IPAddress.Broadcast); }
		}

		/// <summary>The directed broadcast address of each subnet of this machine.</summary>
		public static BrIPAddress[] BroadcastAddresses
		{
			get
			{
				return GetLocalAddresses().Select(a =>
				{
					byte[] address = a.Address.GetAddressBytes();
					byte[] mask = a.IPv4Mask.GetAddressBytes();
					for (int i = 0; i < address.Length; i++)
					{
						address[i] |= (byte)~mask[i];
					}
					return new BrIPAddress(new IPAddress(address));
				}).ToArray();
			}
		}

		public bool IsInternetwork
		{
			get { return _address.AddressFamily == AddressFamily.InterNetwork; }
		}

		public bool IsLoopback
		{
			get { return IPAddress.IsLoopback(_address); }
		}

		public static bool TryParse(string text, out BrIPAddress address)
		{
			IPAddress parsed;
			address = IPAddress.TryParse(text, out parsed) ? new BrIPAddress(parsed) : null;
			return address != null;
		}

		public static BrIPAddress Parse(string text)
		{
			return new BrIPAddress(IPAddress.Parse(text));
		}

		public override string ToString()
		{
			return _address.ToString();
		}

		/// <summary>The up non-loopback IPv4 addresses of this machine's interfaces.</summary>
		internal static IEnumerable<UnicastIPAddressInformation> GetLocalAddresses()
		{
			return NetworkInterface.GetAllNetworkInterfaces()
				.Where(n => n.OperationalStatus == OperationalStatus.Up)
				.SelectMany(n => n.GetIPProperties().UnicastAddresses)
				.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a.Address));
		}
	}
}
