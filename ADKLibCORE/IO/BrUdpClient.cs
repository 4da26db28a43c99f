namespace Norvirex.IO
{
	/// <summary>
	/// A UDP client to host:port (only the stub derives from it).
	/// </summary>
	public abstract class BrUdpClient
	{
		protected BrUdpClient(string hostName, int port)
		{
		}

		internal abstract int Send(byte[] dgram, int bytes);
	}
}
