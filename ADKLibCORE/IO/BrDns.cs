using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Norvirex.IO
{
	/// <summary>
	/// The system DNS. This machine's own host name gives the up non-loopback IPv4 addresses of its interfaces.
	/// </summary>
	public class BrDns
	{
		public string GetHostName()
		{
			return Dns.GetHostName();
		}

		/// <summary>The host's addresses; none if the name is not known.</summary>
		public BrIPAddress[] GetHostAddresses(string hostName)
		{
			if (string.Equals(hostName, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
			{
				return BrIPAddress.GetLocalAddresses().Select(a => new BrIPAddress(a.Address)).ToArray();
			}
			try
			{
				return Dns.GetHostAddresses(hostName).Select(a => new BrIPAddress(a)).ToArray();
			}
			catch (SocketException)
			{
				return new BrIPAddress[0];
			}
		}
	}
}
