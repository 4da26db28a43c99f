// Part of the stand-in printer (not product code): the raw print port, tcp 9100 of the device's address.
// It keeps every byte of each connection (DeviceDescription.RawPortReceived, one entry per connection) and
// answers the PJL queries among them, each reply ended by "\r\n\f": @PJL ECHO, @PJL DMINFO (PML get and set on
// the device's OID table) and @PJL DINQUIRE of a PJL variable kept by @PJL DEFAULT or of an OID. It takes the native
// setting package "@PJL DPK WRITE|READ ... SIZE=n" with its n bytes, keeping the settings where the Phoenix API keeps
// them, and answers "@PJL DPK ... ERROR=code ... SIZE=n\r\n" with n bytes and "\f". When a job that was answered
// ends (its closing UEL), the device closes its sending side, so the host reads the end of the reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace StandInPrinter
{
	public sealed class RawPrintPortService : IDisposable
	{
		private const string UEL = "\u001B%-12345X";
		private const string ReplyEnd = "\r\n\f";
		private const string Dpk = "@PJL DPK ";

		private readonly DeviceDescription device;
		private readonly OidTable oids;
		private readonly TcpListener listener;
		private readonly List<Socket> clients = new List<Socket>();

		public RawPrintPortService(Printer printer)
		{
			this.device = printer.Device;
			this.oids = printer.Oids;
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
						string line = text.Substring(0, end).TrimEnd('\r').Replace(UEL, string.Empty);
						var fields = line.StartsWith(Dpk) ? Fields(line) : null;
						int size = fields == null ? 0 : int.Parse(fields.GetValueOrDefault("SIZE", "0"));
						if (text.Length < end + 1 + size)
						{
							break; // the package's bytes are not all here yet
						}
						string reply = fields == null ? this.Answer(line) : this.Package(fields, Encoding.Latin1.GetBytes(text.Substring(end + 1, size)));
						text = text.Substring(end + 1 + size);
						if (reply != null)
						{
							try
							{
								client.Send(Encoding.Latin1.GetBytes(reply + (fields == null ? ReplyEnd : "\f")));
							}
							catch (SocketException)
							{
								// the host sent its job and left without reading: the rest of the job still runs
							}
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

		private static readonly string[] MibPrefixes = { "1.3.6.1.4.1.2435.", "1.3.6.1.2.1.", "1.3.6.1.4.1.1240.", "1.3.6.1.4.1.11." };

		/// <summary>The reply to one PJL line (without its "\r\n\f"), or null for a line that asks nothing.</summary>
		private string Answer(string line)
		{
			if (line.StartsWith("@PJL ECHO"))
			{
				return line;
			}
			if (line.StartsWith("@PJL DMINFO ASCIIHEX=\""))
			{
				return this.DmInfo(Convert.FromHexString(line.Substring(22).TrimEnd('"')));
			}
			if (line.StartsWith("@PJL DEFAULT ") && line.Contains('='))
			{
				string[] setting = line.Substring(13).Split('=', 2);
				lock (this.device.PjlDefaults)
				{
					this.device.PjlDefaults[setting[0].Trim()] = setting[1].Trim();
				}
				return null;
			}
			if (line.StartsWith("@PJL DINQUIRE "))
			{
				string name = line.Substring(14).Trim();
				string kept;
				lock (this.device.PjlDefaults)
				{
					this.device.PjlDefaults.TryGetValue(name, out kept);
				}
				OidValue value = this.Find(name);
				string text = kept != null ? kept : value == null ? "?" : value.Integer != null ? value.Integer.ToString() : "\"" + Encoding.UTF8.GetString(value.GetBytes()) + "\"";
				return line + "\r\n" + text;
			}
			return null;
		}

		/// <summary>A table value by OID; the PJL table names scalars without their ".0".</summary>
		private OidValue Find(string oid)
		{
			return this.oids.Get(oid) ?? this.oids.Get(oid + ".0");
		}

		/// <summary>
		/// One PML request: command (00 get, 04 set), MIB prefix flag, arc count, arcs (2 bytes each), and for a set
		/// the value (type, length, bytes). Reply: 80 / 84, error (00 ok, 83 unknown OID, 84 not writable), the OID part,
		/// and the value; a value goes as type 14 with the text of an integer or the bytes of a string.
		/// </summary>
		private string DmInfo(byte[] request)
		{
			int count = request[2];
			int end = 3 + 2 * count;
			string oid = MibPrefixes[request[1]] + string.Join(".", Enumerable.Range(0, count).Select(i => request[3 + 2 * i] << 8 | request[4 + 2 * i]));
			string oidPart = Convert.ToHexString(request, 1, end - 1);
			OidValue value = this.Find(oid);
			bool set = request[0] == 0x04;
			string reply = set ? "84" : "80";
			if (value == null)
			{
				return reply + "83" + oidPart;
			}
			if (!set)
			{
				byte[] bytes = value.Integer != null ? Encoding.ASCII.GetBytes(value.Integer.ToString()) : value.GetBytes();
				return reply + "00" + oidPart + "14" + bytes.Length.ToString("X2") + Convert.ToHexString(bytes);
			}
			if (!value.Writable)
			{
				return reply + "84" + oidPart;
			}
			byte[] data = request.Skip(end + 2).Take(request[end + 1]).ToArray();
			this.oids.Put(this.oids.Get(oid) != null ? oid : oid + ".0",
				request[end] == 0x08 ? new OidValue { Integer = data.Aggregate(0, (n, b) => n << 8 | b), Writable = true }
				: value.Integer != null && int.TryParse(Encoding.ASCII.GetString(data), out int number) ? new OidValue { Integer = number, Writable = true }
				: new OidValue { Hex = Convert.ToHexString(data), Writable = true });
			return reply + "00" + Convert.ToHexString(request, 1, request.Length - 1);
		}

		/// <summary>The words of a "@PJL DPK" line: name to value ("" for a word without "=").</summary>
		private static Dictionary<string, string> Fields(string line)
		{
			return line.Substring(Dpk.Length).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(word => word.Split('=', 2))
				.GroupBy(pair => pair[0]).ToDictionary(group => group.Key, group => group.Last().Length > 1 ? group.Last()[1] : "");
		}

		/// <summary>
		/// A native setting package: with ENCRYPTED=ON its bytes must open with the device password (else error 2). WRITE keeps
		/// the settings as the Phoenix API does (error 7 or 8 for a broken package); READ answers the kept settings (the last
		/// package applied, "{}" before any) as JSON, DPK (ARCHIVED=ON) or EDPK (ENCRYPTED=ON, with the device password).
		/// </summary>
		private string Package(Dictionary<string, string> fields, byte[] package)
		{
			bool read = fields.ContainsKey("READ");
			bool archived = fields.GetValueOrDefault("ARCHIVED") == "ON";
			bool encrypted = fields.GetValueOrDefault("ENCRYPTED") == "ON";
			int error = 0;
			byte[] body = Array.Empty<byte>();
			if (encrypted)
			{
				package = Crypt(package, this.device.Password, false);
				error = package == null ? 2 : 0;
			}
			if (error == 0 && !read)
			{
				lock (this.device)
				{
					PhoenixHttpService.ApplySetting(this.device, archived || encrypted ? "DPK" : "JSON", package);
					error = this.device.DpkStatus;
				}
			}
			else if (error == 0)
			{
				body = this.KeptJson();
				if (archived || encrypted)
				{
					var zip = new MemoryStream();
					using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
					using (var entry = archive.CreateEntry("setting.json").Open())
					{
						entry.Write(body, 0, body.Length);
					}
					body = encrypted ? Crypt(zip.ToArray(), this.device.Password, true) : zip.ToArray();
				}
			}
			return $"{Dpk}{(read ? "READ" : "WRITE")} ERROR={error} ARCHIVED={(archived ? "ON" : "OFF")} ENCRYPTED={(encrypted ? "ON" : "OFF")} " +
				$"REBOOT={fields.GetValueOrDefault("REBOOT", "AUTO")} SIZE={body.Length}\r\n{Encoding.Latin1.GetString(body)}";
		}

		/// <summary>The JSON of the kept settings (DpkSettings of the kind DpkSettingsType); "{}" when none are kept.</summary>
		private byte[] KeptJson()
		{
			lock (this.device)
			{
				byte[] kept = this.device.DpkSettings;
				if (kept == null || this.device.DpkSettingsType == "JSON")
				{
					return kept ?? Encoding.UTF8.GetBytes("{}");
				}
				kept = this.device.DpkSettingsType == "EDPK" ? Crypt(kept, this.device.Password, false) : kept;
				using (var archive = new ZipArchive(new MemoryStream(kept)))
				using (var json = new MemoryStream())
				{
					archive.Entries.First(e => e.Name.EndsWith(".json", StringComparison.OrdinalIgnoreCase)).Open().CopyTo(json);
					return json.ToArray();
				}
			}
		}

		/// <summary>
		/// EDPK from / to DPK: a 16-byte random salt, then AES-128-CBC (PKCS7) of the deflated DPK; key and IV are the
		/// 32 bytes of PBKDF2 (SHA-1, 1000 rounds) of the password and the salt. Null when it does not open.
		/// </summary>
		private static byte[] Crypt(byte[] data, string password, bool encrypt)
		{
			try
			{
				byte[] salt = encrypt ? RandomNumberGenerator.GetBytes(16) : data.Take(16).ToArray();
				byte[] keyAndIv = Rfc2898DeriveBytes.Pbkdf2(password ?? "", salt, 1000, HashAlgorithmName.SHA1, 32);
				using (var aes = Aes.Create())
				{
					aes.Key = keyAndIv.Take(16).ToArray();
					aes.IV = keyAndIv.Skip(16).ToArray();
					var result = new MemoryStream();
					if (encrypt)
					{
						result.Write(salt);
						using (var deflate = new DeflateStream(new CryptoStream(result, aes.CreateEncryptor(), CryptoStreamMode.Write, true), CompressionMode.Compress))
						{
							deflate.Write(data);
						}
					}
					else
					{
						using (var deflate = new DeflateStream(new CryptoStream(new MemoryStream(data, 16, data.Length - 16), aes.CreateDecryptor(), CryptoStreamMode.Read), CompressionMode.Decompress))
						{
							deflate.CopyTo(result);
						}
					}
					return result.ToArray();
				}
			}
			catch (Exception)
			{
				return null;
			}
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
