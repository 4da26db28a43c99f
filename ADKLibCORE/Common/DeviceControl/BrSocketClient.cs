using System;
using Norvirex.IO;

namespace Norvirex.Common.DeviceControl
{
	/// <summary>
	/// A client of a TCP connection to a device's host and port (set by the concrete client): connects through
	/// Norvirex.Environment.Current.NetworkClientFactory, keeps the connection and closes it on Dispose.
	/// </summary>
	public abstract class BrSocketClient : IDisposable
	{
		/// <summary>
		/// Cancels what the client is doing.
		/// </summary>
		public abstract void Cancel();

		/// <summary>
		/// The connection to mHostName:mPort.
		/// </summary>
		/// <returns>the connection, null if it could not be made</returns>
		protected IBrConnection GetConnection()
		{
			IBrSocket socket = Norvirex.Environment.Current.NetworkClientFactory.CreateSocket(BrProtocolType.Tcp);
			try
			{
				socket.Connect(mHostName, mPort);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Caught Exception: {0}", (object)ex.Message);
				socket.Close();
				return null;
			}
			mSocket = socket;
			return socket;
		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		public void Dispose()
		{
			if (mSocket != null)
			{
				mSocket.Close();
				mSocket = null;
			}
		}

		protected string mHostName;
		protected int mPort;
		private IBrSocket mSocket;
	}
}
