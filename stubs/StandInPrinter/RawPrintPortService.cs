// Part of the stand-in printer (not product code): the raw print port, tcp 9100 of the device's address.
// It keeps every byte of each connection (DeviceDescription.RawPortReceived, one entry per connection) and
// answers the PJL queries among them, each reply ended by "\r\n\f": @PJL ECHO. When a job that was answered
// ends (its closing UEL), the device closes its sending side, so the host reads the end of the reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandInPrinter
{
	public sealed class RawPrintPortService : IDisposable
	{
		private const string UEL = "\u001B%-12345X";
		private const string ReplyEnd = "\r\n\f";

		private readonly DeviceDescription device;
		private readonly TcpListener listener;
		private readonly List<Socket> clients = new List<Socket>();

		public RawPrintPortService(Printer printer)
		{
			this.device = printer.Device;
			this.listener = new TcpListener(IPAddress.Parse(printer.Address), 9100);
			this.listener.Start();
			Task.Run(this.Serve);
		}

		private async Task Serve()
		{
			while (true)
			{
				Socket client;
				try
				{
					client = await this.listener.AcceptSocketAsync();
				}
				catch (Exception)
				{
					return; // stopped
				}
				lock (this.clients)
				{
					this.clients.Add(client);
				}
				_ = Task.Run(() => this.Receive(client));
			}
		}

		private void Receive(Socket client)
		{
			var job = new MemoryStream();
			int index;
			lock (this.device.RawPortReceived)
			{
				this.device.RawPortReceived.Add(Array.Empty<byte>());
				index = this.device.RawPortReceived.Count - 1;
			}
			var pending = new StringBuilder();
			bool answered = false;
			var buffer = new byte[65536];
			try
			{
				int read;
				while ((read = client.Receive(buffer)) > 0)
				{
					job.Write(buffer, 0, read);
					lock (this.device.RawPortReceived)
					{
						this.device.RawPortReceived[index] = job.ToArray();
					}
					// Latin-1 keeps each byte as one char, so any data passes through the line parsing.
					pending.Append(Encoding.Latin1.GetString(buffer, 0, read));
					string text = pending.ToString();
					int end;
					while ((end = text.IndexOf('\n')) >= 0)
					{
						string reply = this.Answer(text.Substring(0, end).TrimEnd('\r').Replace(UEL, string.Empty));
						text = text.Substring(end + 1);
						if (reply != null)
						{
							client.Send(Encoding.Latin1.GetBytes(reply + ReplyEnd));
							answered = true;
						}
					}
					pending.Clear().Append(text);
					if (answered && text.Contains(UEL))
					{
						client.Shutdown(SocketShutdown.Send);
						answered = false;
					}
				}
			}
			catch (Exception)
			{
				// the host has gone, or the service stopped
			}
			finally
			{
				lock (this.clients)
				{
					this.clients.Remove(client);
				}
				client.Dispose();
			}
		}

		/// <summary>The reply to one PJL line (without its "\r\n\f"), or null for a line that asks nothing.</summary>
		private string Answer(string line)
		{
			if (line.StartsWith("@PJL ECHO"))
			{
				return line;
			}
			return null;
		}

		public void Dispose()
		{
			this.listener.Stop();
			lock (this.clients)
			{
				this.clients.ForEach(c => c.Dispose());
			}
		}
	}
}
