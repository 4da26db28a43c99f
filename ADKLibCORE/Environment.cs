namespace Norvirex
{
	/// <summary>
	/// The process-wide environment of the device SDK: the factories its classes create their connections with.
	/// </summary>
	public class Environment
	{
		public static Environment Current { get; } = new Environment();

		/// <summary>The Phoenix control of a device (capabilities, its own session).</summary>
		public DataControl.IBrPhoenixControl CreatePhoenixControl(string nodeName, string userAgent)
		{
			return new DataControl.BrPhoenixControlImpl(nodeName, userAgent).init();
		}

		/// <summary>The Phoenix control whose calls take a session (DPK, data port, action).</summary>
		public DataControl.IBrNewPhoenixControl CreateNewPhoenixControl(DataControl.IBrSerioControlConfig config)
		{
			return new DataControl.BrNewPhoenixControl(config);
		}

		/// <summary>Creates the sockets and DNS of the SDK; replaceable (e.g. by SocketRecorder / StubSocket factories).</summary>
		public Norvirex.IO.IBrNetworkClientFactory NetworkClientFactory { get; set; } = new Norvirex.IO.BrNetworkClientFactory();
	}
}
