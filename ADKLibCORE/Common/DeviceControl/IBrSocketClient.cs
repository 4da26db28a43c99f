using System;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// A client over a connection to a device.
	/// </summary>
	public interface IBrSocketClient : IDisposable
	{
		void Cancel();
	}
}
