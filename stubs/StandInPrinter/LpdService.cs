// Part of the stand-in printer (not product code): the device's LPD port, tcp 515 of its address (RFC 1179).
// Answers 0 to each command and to each sub-command of "receive a printer job"; a job whose control file and
// data file have both arrived is kept in DeviceDescription.LpdJobs (queue, control file text, data file bytes).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandInPrinter
{
	public sealed class LpdService : IDisposable
	{
		private readonly DeviceDescription device;
		private readonly TcpListener listener;

		public LpdService(Printer printer)
		{
			this.device = printer.Device;
			this.listener = new TcpListener(IPAddress.Parse(printer.Address), 515);
			this.listener.Start();
			Task.Run(this.Accept);
		}

		private async Task Accept()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await this.listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return; // stopped
				}
				_ = Task.Run(() => this.Serve(client));
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					string command = ReadLine(stream);
					stream.WriteByte(0);
					if (command == null || command[0] != '\u0002')
					{
						return; // other commands (print waiting jobs, queue state, remove jobs) are only acknowledged
					}
					string queue = command.Substring(1);
					string control = null;
					byte[] data = null;
					string subcommand;
					while ((subcommand = ReadLine(stream)) != null)
					{
						stream.WriteByte(0);
						if (subcommand[0] == '\u0001')
						{
							control = null; // abort job
							data = null;
							continue;
						}
						byte[] file = new byte[int.Parse(subcommand.Substring(1).Split(' ')[0])];
						stream.ReadExactly(file);
						stream.ReadByte(); // the 0 byte that ends the file
						if (subcommand[0] == '\u0002')
						{
							control = Encoding.UTF8.GetString(file);
						}
						else
						{
							data = file;
						}
						if (control != null && data != null)
						{
							lock (this.device.LpdJobs)
							{
								this.device.LpdJobs.Add((queue, control, data));
							}
							control = null;
							data = null;
						}
						stream.WriteByte(0);
					}
				}
				catch (Exception)
				{
					// the client has gone or sent what LPD does not read
				}
			}
		}

		/// <summary>A line up to '\n' (without it), or null at the end of the connection.</summary>
		private static string ReadLine(Stream stream)
		{
			var line = new MemoryStream();
			int b;
			while ((b = stream.ReadByte()) != '\n')
			{
				if (b < 0)
				{
					return null;
				}
				line.WriteByte((byte)b);
			}
			return Encoding.UTF8.GetString(line.ToArray());
		}

		public void Dispose()
		{
			this.listener.Stop();
		}
	}
}
