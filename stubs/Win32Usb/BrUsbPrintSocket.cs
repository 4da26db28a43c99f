// Stand-in (not product code) for the SDK's USB printer channel: a simulated device of BrUsb's list, carried
// to the raw print port (tcp 9100) of its stand-in printer.
using System;
using System.Net.Sockets;

namespace Norvirex.Platform.Win32
{
	public class BrUsbPrintSocket
	{
		private Socket socket;

		public bool Connect(int vendorID, int productID, string serial)
		{
			var device = BrUsb.Find(vendorID, productID, serial);
			if (device == null || !device.PrintSupport || string.IsNullOrEmpty(device.Address))
			{
				return false;
			}
			try
			{
				this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				this.socket.Connect(device.Address, 9100);
				return true;
			}
			catch (SocketException)
			{
				this.Close();
				return false;
			}
		}

		/// <summary>Writes; returns the bytes written, 0 when none could be within timeout (ms), or -1 on error.</summary>
		public int Write(byte[] buffer, int offset, int count, int timeout)
		{
			try
			{
				if (!this.socket.Poll(timeout * 1000, SelectMode.SelectWrite))
				{
					return 0;
				}
				this.socket.Blocking = false;
				var written = this.socket.Send(buffer, offset, count, SocketFlags.None, out SocketError error);
				return error == SocketError.Success || error == SocketError.WouldBlock ? written : -1;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		/// <summary>Reads; returns the bytes read, 0 when nothing came within timeout (ms), -1 when closed or on error.</summary>
		public int Read(byte[] buffer, int offset, int count, int timeout)
		{
			try
			{
				if (!this.socket.Poll(timeout * 1000, SelectMode.SelectRead))
				{
					return 0;
				}
				var read = this.socket.Receive(buffer, offset, count, SocketFlags.None);
				return read == 0 ? -1 : read;
			}
			catch (Exception)
			{
				return -1;
			}
		}

		public void Close()
		{
			this.socket?.Dispose();
			this.socket = null;
		}
	}
}
