namespace Norvirex
{
	/// <summary>
	/// The process-wide environment of the device SDK: the factories its classes create their connections with.
	/// </summary>
	public class Environment
	{
		public static Environment Current { get; } = new Environment();

		/// <summary>Creates the sockets and DNS of the SDK; replaceable (e.g. by SocketRecorder / StubSocket factories).</summary>
		public Norvirex.IO.IBrNetworkClientFactory NetworkClientFactory { get; set; } = new Norvirex.IO.BrNetworkClientFactory();
	}
}
