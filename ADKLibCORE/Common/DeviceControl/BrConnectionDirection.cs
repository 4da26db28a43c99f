namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// A direction of a connection (values as System.Net.Sockets.SocketShutdown).
	/// </summary>
	public enum BrConnectionDirection
	{
		Receive = 0,
		Send = 1,
		Both = 2
	}
}
