using System;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// An SNMP client over some transport (BrNetworkSnmpClient: UDP).
	/// </summary>
	public abstract class BrSnmpClient : IDisposable
	{
		/// <summary>Makes the client ready to ask the device at the address; false if it cannot be found.</summary>
		public abstract bool Connect(string address);

		/// <summary>Sends the GET up to tryCount times, waiting timeout ms each; never null (no reply: ErrorTimeout).</summary>
		public abstract BrSnmpResult RequestGet(BrSnmpRequest request, int timeout, int tryCount);

		/// <summary>Sends the SET up to tryCount times, waiting timeout ms each; null when nothing answers.</summary>
		public abstract BrSnmpResult RequestSet(BrSnmpRequest request, int timeout, int tryCount);

		public abstract void Dispose();
	}
}
