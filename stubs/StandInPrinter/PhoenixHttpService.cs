// Part of the stand-in printer (not product code): the device's Phoenix HTTP API on tcp 80 of its address
// (capabilities, session, dpk/setting, dpk/status, data_port, action, address_book, faxes/rx). Every route but
// capabilities and session open needs an open session_id. Requests are served one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace StandInPrinter
{
	public sealed class PhoenixHttpService : IDisposable
	{
		private const string UEL = "\u001B%-12345X";

		private readonly DeviceDescription device;
		private readonly HttpListener listener = new HttpListener();
		private readonly HashSet<int> sessions = new HashSet<int>();
		private readonly Dictionary<string, List<XElement>> phoneBooks = new Dictionary<string, List<XElement>>();
		private int nextSessionId = 1001;
		private int nextVcardId = 1;

		public PhoenixHttpService(Printer printer)
		{
			this.device = printer.Device;
			this.listener.Prefixes.Add($"http://{printer.Address}:80/");
			this.listener.Start();
			Task.Run(this.Serve);
		}

		private async Task Serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = await this.listener.GetContextAsync();
				}
				catch (Exception)
				{
					return; // closed
				}
				try
				{
					try
					{
						this.Handle(context.Request, context.Response);
					}
					catch (Exception e) when (e is FormatException || e is System.Xml.XmlException)
					{
						context.Response.StatusCode = 400;
					}
					context.Response.Close();
				}
				catch (Exception)
				{
					context.Response.Abort(); // the client has gone
				}
			}
		}

		private void Handle(HttpListenerRequest request, HttpListenerResponse response)
		{
			var body = new MemoryStream();
			request.InputStream.CopyTo(body);
			var query = request.QueryString;
			string route = request.HttpMethod + " " + request.Url.AbsolutePath;
			if (route == "GET /phoenix/capabilities")
			{
				Send(response, this.Capabilities());
				return;
			}
			if (route == "POST /phoenix/session")
			{
				string auth = request.Headers["Authorization"] ?? "";
				string[] user = auth.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':', 2) : new string[1];
				if (user.Length < 2 || user[1] != this.device.Password)
				{
					response.StatusCode = 401;
					return;
				}
				this.sessions.Add(this.nextSessionId);
				Send(response, "application/json", Encoding.UTF8.GetBytes("{\"session_id\":" + this.nextSessionId++ + "}"));
				return;
			}
			if (!int.TryParse(query["session_id"], out int sessionId) || !this.sessions.Contains(sessionId))
			{
				response.StatusCode = 401;
				return;
			}
			switch (route)
			{
				case "PUT /phoenix/session":
					break; // kept alive: sessions do not expire here
				case "DELETE /phoenix/session":
					this.sessions.Remove(sessionId);
					break;
				case "PUT /phoenix/dpk/setting":
					string mediaType = (request.ContentType ?? "").Split(';')[0].Trim();
					ApplySetting(this.device, mediaType == "application/zip" ? "DPK" : mediaType == "application/octet-stream" ? "EDPK" : "JSON", body.ToArray());
					break;
				case "POST /phoenix/dpk/setting":
					if (this.device.DpkSettings == null)
					{
						response.StatusCode = 404;
						break;
					}
					string type = this.device.DpkSettingsType == "DPK" ? "application/zip" : this.device.DpkSettingsType == "EDPK" ? "application/octet-stream" : "application/json; charset=utf-8";
					Send(response, type, this.device.DpkSettings);
					break;
				case "GET /phoenix/dpk/status":
					Send(response, "application/json", Encoding.UTF8.GetBytes("{\"code\":" + this.device.DpkStatus + "}"));
					break;
				case "POST /phoenix/data_port":
					this.device.DataPortReceived.Add(body.ToArray());
					Send(response, "application/octet-stream", Encoding.Latin1.GetBytes(Echo(Encoding.Latin1.GetString(body.ToArray()))));
					break;
				case "POST /phoenix/action":
					if (query["type"] == "reboot")
						this.device.RebootCount++;
					else
						response.StatusCode = 400;
					break;
				case "GET /phoenix/faxes/rx/index":
					Send(response, new XElement("feed", this.device.Faxes.Keys.Select(id => new XElement("entry", new XAttribute("image_id", id)))));
					break;
				case "PUT /phoenix/faxes/rx/index":
					// confirmed faxes leave the device's memory
					body.Position = 0;
					Send(response, Responses(XElement.Load(body).Elements("entry"), entry => this.device.Faxes.Remove((string)entry.Attribute("image_id") ?? "") ? -1 : null));
					break;
				case "GET /phoenix/faxes/rx/images":
					if (this.device.Faxes.TryGetValue(query["image_id"] ?? "", out byte[] tiff))
						Send(response, "image/tiff", tiff);
					else
						response.StatusCode = 404;
					break;
				case "GET /phoenix/address_book/dials":
				case "POST /phoenix/address_book/dials":
				case "PUT /phoenix/address_book/dials":
				case "DELETE /phoenix/address_book/dials":
				case "GET /phoenix/address_book/groups":
				case "POST /phoenix/address_book/groups":
				case "PUT /phoenix/address_book/groups":
				case "DELETE /phoenix/address_book/groups":
					this.PhoneBook(request.HttpMethod, request.Url.AbsolutePath + "?" + query["type"] + "&" + query["name"], body.ToArray(), response);
					break;
				default:
					response.StatusCode = 404;
					break;
			}
		}

		private XElement Capabilities()
		{
			var root = new XElement("capabilities", new XAttribute("status", "success"));
			this.Constrain(root);
			foreach (var capability in this.device.PhoenixCapabilities)
			{
				var element = new XElement(capability.Key, new XAttribute("supported", capability.Value));
				this.Constrain(element);
				root.Add(element);
			}
			return root;
		}

		private void Constrain(XElement element)
		{
			if (this.device.PhoenixConstrained.TryGetValue(element.Name.LocalName, out string constrained))
				element.SetAttributeValue("constrained", constrained);
		}

		/// <summary>Applies a setting package of a kind (JSON, DPK, EDPK) to the device: keeps it if it unpacks (JSON parses; DPK is a
		/// ZIP holding a .json that parses; EDPK is kept as it is) and sets the status code dpk/status answers.</summary>
		public static void ApplySetting(DeviceDescription device, string kind, byte[] package)
		{
			try
			{
				if (kind == "JSON")
				{
					JsonDocument.Parse(package).Dispose();
				}
				else if (kind == "DPK")
				{
					using (var zip = new ZipArchive(new MemoryStream(package)))
					using (var json = zip.Entries.First(e => e.Name.EndsWith(".json", StringComparison.OrdinalIgnoreCase)).Open())
					{
						JsonDocument.Parse(json).Dispose();
					}
				}
				device.DpkSettings = package;
				device.DpkSettingsType = kind;
				device.DpkStatus = 0;
			}
			catch (JsonException)
			{
				device.DpkStatus = 7; // DataError
			}
			catch (Exception e) when (e is InvalidDataException || e is InvalidOperationException)
			{
				device.DpkStatus = 8; // UnpackError
			}
		}

		/// <summary>Each "@PJL ECHO text" line answered with itself.</summary>
		private static string Echo(string pjl)
		{
			var reply = new StringBuilder();
			foreach (string line in pjl.Replace(UEL, "\n").Split('\n'))
			{
				if (line.StartsWith("@PJL ECHO", StringComparison.OrdinalIgnoreCase))
					reply.Append(line.TrimEnd('\r')).Append("\r\n\f");
			}
			return reply.ToString();
		}

		/// <summary>Phone book (key: path, type and name): GET lists it; POST adds (new ids), PUT replaces and DELETE removes by id.</summary>
		private void PhoneBook(string method, string key, byte[] body, HttpListenerResponse response)
		{
			if (!this.phoneBooks.TryGetValue(key, out List<XElement> book))
				this.phoneBooks[key] = book = new List<XElement>();
			if (method == "GET")
			{
				Send(response, new XElement("vcards", book));
				return;
			}
			Send(response, Responses(XElement.Load(new MemoryStream(body)).Elements("vcard"), vcard =>
			{
				int? id = (int?)vcard.Attribute("id");
				int index = book.FindIndex(kept => (int?)kept.Attribute("id") == id);
				if (method == "POST")
				{
					id = this.nextVcardId++;
					vcard.SetAttributeValue("id", id);
					book.Add(vcard);
				}
				else if (index < 0)
					return null;
				else if (method == "PUT")
					book[index] = vcard;
				else
					book.RemoveAt(index);
				return id;
			}));
		}

		/// <summary>One response per item, in order; apply gives the item's id (-1: none), null if it failed. Status 100 when all succeeded.</summary>
		private static XElement Responses(IEnumerable<XElement> items, Func<XElement, int?> apply)
		{
			var results = items.ToList().Select(apply).ToList();
			return new XElement("responses", new XAttribute("status", results.Contains(null) ? 400 : 100),
				results.Select(id => new XElement("response", id >= 0 ? new XAttribute("id", id) : null, new XAttribute("result", id == null ? "failure" : "success"))));
		}

		private static void Send(HttpListenerResponse response, XElement xml)
		{
			Send(response, "application/xml; charset=utf-8", Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting)));
		}

		private static void Send(HttpListenerResponse response, string contentType, byte[] body)
		{
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}

		public void Dispose()
		{
			this.listener.Close();
		}
	}
}
