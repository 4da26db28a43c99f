using System.IO;

namespace Norvirex.IO
{
	/// <summary>
	/// A TCP client to host:port (only the stub derives from it).
	/// </summary>
	public abstract class BrTcpClient
	{
		protected BrTcpClient(string hostName, int port)
		{
		}

		public abstract bool Connect();

		public abstract Stream GetStream();

		public abstract void Close();
	}
}
