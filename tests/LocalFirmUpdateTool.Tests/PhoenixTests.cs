using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Norvirex.DataControl;
using StandInPrinter;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	/// <summary>Phoenix HTTP data control against the stand-in printer (127.0.0.20-28; 127.0.0.29 has no device).</summary>
	public class PhoenixTests
	{
		private static Printer Start(string address, Action<DeviceDescription> describe = null)
		{
			var device = new DeviceDescription { Address = address };
			describe?.Invoke(device);
			return Printer.Start(device);
		}

		private static BrSerioControlConfig Config(string address, string password = "initpass")
		{
			var config = new BrSerioControlConfig();
			config.setNodeName(address);
			config.setUA("MDT");
			config.setUsername("admin");
			config.setPassword(password);
			config.setSessionLockPolicy(BrSessionLockPolicy.disable_lock_on_connect);
			return config;
		}

		/// <summary>A capability node with an array of a value type among its children.</summary>
		private sealed class Node
		{
			[XmlAttribute("constrained")] public string Constrained { get; set; }
			[XmlElement("value")] public int[] Values { get; set; }
			[XmlElement("node")] public Node[] Children { get; set; }
		}

		private static BrDPKSettingData Data(BrDPKSettingType type, byte[] bytes)
		{
			return new BrDPKSettingData { SettingType = type, SettingData = new MemoryStream(bytes) };
		}

		[Fact]
		public async Task CapabilitiesAreReadAsTheDeviceDescribesThem()
		{
			using (Start("127.0.0.20", d => d.PhoenixCapabilities = new Dictionary<string, bool> { ["dpk"] = true, ["data_port"] = false }))
			{
				// the part of the node name after ':' is ignored
				var caps = await Norvirex.Environment.Current.CreatePhoenixControl("127.0.0.20:30261/2", "MDT").ExecuteGetMfpCapabilities();
				Assert.True(caps.SupportDPK());
				Assert.False(caps.SupportDataPort());
				Assert.False(caps.SupportAction());
			}
		}

		[Fact]
		public async Task UnreachableDeviceGivesTheDefaultCapabilities()
		{
			var control = new BrPhoenixControlImpl("127.0.0.29", "MDT");
			Assert.Same(BrPhoenixControlImpl.NULL_CAPS, await control.getMfpCapabilities(BrPhoenixControlImpl.NULL_CAPS));
			await Assert.ThrowsAsync<BrPhoenixIOException>(() => control.ExecuteGetMfpCapabilities());
		}

		[Fact]
		public async Task ConstrainedNodesAreRemovedFromACopyOnly()
		{
			using (Start("127.0.0.21", d => d.PhoenixConstrained = new Dictionary<string, string> { ["capabilities"] = "admin_lock", ["data_port"] = "secure_function_lock" }))
			{
				var control = new BrPhoenixControlImpl("127.0.0.21", "MDT");
				var copy = await control.getMfpCapabilities(new[] { BrConstrained.secure_function_lock });
				Assert.False(copy.SupportDataPort());
				Assert.True(copy.SupportDPK());
				var cached = (BrMfpCapabilities)await control.getMfpCapabilities();
				Assert.True(cached.SupportDataPort());
				// the root's constrained value is passed down to children without their own
				Assert.Equal("admin_lock", cached.Dpk.Constrained);

				control.invalidateMfpCapabilities();
				Assert.NotSame(cached, await control.getMfpCapabilities());
			}
			var node = new Node { Constrained = "admin_lock", Values = new[] { 1, 2 }, Children = new[] { new Node() } };
			BrConstrainedHelper.updateChild(node);
			Assert.Equal("admin_lock", node.Children[0].Constrained);
		}

		[Fact]
		public async Task SessionOpensWithTheDevicePasswordIsKeptAndClosed()
		{
			using (Start("127.0.0.22"))
			{
				var refused = await Assert.ThrowsAsync<BrPhoenixIOException>(() => Norvirex.Environment.Current.CreateNewPhoenixControl(Config("127.0.0.22", "wrong")).CreateSessionControl());
				Assert.Equal(401, refused.ErrorCode);

				var control = Norvirex.Environment.Current.CreateNewPhoenixControl(Config("127.0.0.22"));
				var session = await control.CreateSessionControl();
				await session.MaintainSession(true);
				Assert.Equal(0, (await control.ExecuteGetStatus(session)).Code);
				session.Dispose();
				var closed = await Assert.ThrowsAsync<BrPhoenixIOException>(() => control.ExecuteGetStatus(session));
				Assert.Equal(401, closed.ErrorCode);
			}
		}

		[Fact]
		public async Task AppliedSettingsAreRetrievedWithTheirKindAndStatus()
		{
			using (var printer = Start("127.0.0.23"))
			{
				var control = Norvirex.Environment.Current.CreateNewPhoenixControl(Config("127.0.0.23"));
				using (var session = await control.CreateSessionControl())
				{
					byte[] json = Encoding.UTF8.GetBytes("{\"setting\":1}");
					await control.ExecuteApplySetting(session, Data(BrDPKSettingType.JSON, json));
					var retrieved = new MemoryStream();
					Assert.Equal(BrDPKSettingType.JSON, await control.ExecuteRetrieveSetting(session, Data(BrDPKSettingType.JSON, Encoding.UTF8.GetBytes("{}")), retrieved));
					Assert.Equal(json, retrieved.ToArray());

					var dpk = new MemoryStream();
					using (var zip = new ZipArchive(dpk, ZipArchiveMode.Create, true))
					using (var entry = new StreamWriter(zip.CreateEntry("setting.json").Open()))
						entry.Write("{\"setting\":2}");
					await control.ExecuteApplySetting(session, Data(BrDPKSettingType.DPK, dpk.ToArray()));
					retrieved = new MemoryStream();
					Assert.Equal(BrDPKSettingType.DPK, await control.ExecuteRetrieveSetting(session, Data(BrDPKSettingType.JSON, Encoding.UTF8.GetBytes("{}")), retrieved));
					Assert.Equal(dpk.ToArray(), retrieved.ToArray());
					Assert.Equal(0, (await control.ExecuteGetStatus(session)).Code);
				}

				// the same through the control with its own session
				var own = new BrPhoenixControlImpl(Config("127.0.0.23"));
				byte[] edpk = { 1, 2, 3, 4, 5 };
				await own.ExecuteApplySetting(Data(BrDPKSettingType.EDPK, edpk));
				var edpkBack = new MemoryStream();
				Assert.Equal(BrDPKSettingType.EDPK, await own.ExecuteRetrieveSetting(Data(BrDPKSettingType.JSON, Encoding.UTF8.GetBytes("{}")), edpkBack));
				Assert.Equal(edpk, edpkBack.ToArray());
				printer.Device.DpkStatus = 10;
				Assert.Equal(10, (await own.ExecuteGetStatus()).Code);
			}
		}

		[Fact]
		public async Task DataPortReturnsTheDeviceAnswer()
		{
			using (var printer = Start("127.0.0.24"))
			{
				byte[] pjl = Encoding.ASCII.GetBytes("\u001B%-12345X@PJL\r\n@PJL ECHO hello 1\r\n\u001B%-12345X");
				var control = Norvirex.Environment.Current.CreateNewPhoenixControl(Config("127.0.0.24"));
				var answer = new MemoryStream();
				using (var session = await control.CreateSessionControl())
					await control.ExecuteDataPort(session, new MemoryStream(pjl), answer);
				Assert.Equal("@PJL ECHO hello 1\r\n\f", Encoding.ASCII.GetString(answer.ToArray()));

				answer = new MemoryStream();
				await new BrPhoenixControlImpl(Config("127.0.0.24")).ExecuteDataPort(new MemoryStream(pjl), answer);
				Assert.Equal("@PJL ECHO hello 1\r\n\f", Encoding.ASCII.GetString(answer.ToArray()));
				Assert.Equal(new[] { pjl, pjl }, printer.Device.DataPortReceived);
			}
		}

		[Fact]
		public async Task ActionRebootsOnceThroughEachControl()
		{
			using (var printer = Start("127.0.0.25"))
			{
				var control = Norvirex.Environment.Current.CreateNewPhoenixControl(Config("127.0.0.25"));
				using (var session = await control.CreateSessionControl())
					await control.ExecuteAction(session, BrAction.Reboot);
				Assert.Equal(1, printer.Device.RebootCount);

				await new BrPhoenixControlImpl(Config("127.0.0.25")).ExecuteAction(BrAction.Reboot);
				Assert.Equal(2, printer.Device.RebootCount);
			}
		}

		[Fact]
		public async Task PhoneBookEntriesAreAddedReadUpdatedAndDeleted()
		{
			using (Start("127.0.0.26"))
			{
				var control = new BrPhoenixControlImpl(Config("127.0.0.26"));
				var vcards = new BrVcards();
				vcards.setPhoneBookType(BrPhoneBookType.OneTouch);
				vcards.getVcard().Add(new BrVcard { Name = "Office", Number = "0123" });
				vcards.getVcard().Add(new BrVcard { Name = "Home", Number = "4567" });
				Assert.Equal(100, (await control.ExecuteAddPhoneBook(vcards)).getStatus());
				int office = vcards.getVcard()[0].Id, home = vcards.getVcard()[1].Id;
				Assert.NotEqual(0, office);
				Assert.NotEqual(office, home);

				var read = await control.ExecuteGetPhoneBook(BrPhoneBookType.OneTouch);
				Assert.Equal(new[] { "Office", "Home" }, read.getVcard().Select(v => v.Name));
				Assert.Equal(BrPhoneBookType.OneTouch, read.getPhoneBookType());
				Assert.Empty((await control.ExecuteGetPhoneBook(BrPhoneBookType.Group)).getVcard());

				var change = new BrVcards();
				change.setPhoneBookType(BrPhoneBookType.OneTouch);
				change.getVcard().Add(new BrVcard { Id = home, Name = "Home", Number = "9999" });
				Assert.Equal(100, (await control.ExecuteUpdatePhoneBook(change)).getStatus());
				change.getVcard()[0].Id = office;
				Assert.Equal(100, (await control.ExecuteDeletePhoneBook(change)).getStatus());
				var deletedAgain = await control.ExecuteDeletePhoneBook(change);
				Assert.False(deletedAgain.getResponse()[0].isSuccess());

				var left = Assert.Single((await control.ExecuteGetPhoneBook(BrPhoneBookType.OneTouch)).getVcard());
				Assert.Equal("9999", left.Number);
			}
		}

		[Fact]
		public async Task ReceivedFaxesAreListedDownloadedAndConfirmed()
		{
			byte[] tiff = Convert.FromBase64String("SUkqAAgAAAAAAAAAAAA=");
			using (Start("127.0.0.27", d => d.Faxes = new Dictionary<string, byte[]> { ["fax-1"] = tiff, ["fax-2"] = tiff }))
			{
				var control = new BrPhoenixControlImpl(Config("127.0.0.27"));
				var feed = await control.ExecuteGetFaxFeed();
				Assert.Equal(new[] { "fax-1", "fax-2" }, feed.Entry.Select(e => e.getImageId()));

				var image = new MemoryStream();
				await control.ExecuteGetFaxImage(image, feed.Entry[0]);
				Assert.Equal(tiff, image.ToArray());

				feed.Entry.RemoveAt(1);
				Assert.Equal(100, (await control.ExecuteUpdateFaxFeed(feed)).getStatus());
				Assert.Equal("fax-2", Assert.Single((await control.ExecuteGetFaxFeed()).Entry).getImageId());
			}
		}

		[Fact]
		public async Task RepliesOfTheWrongShapeAreErrors()
		{
			using (var device = new FakePhoenix("127.0.0.28"))
			{
				var control = new BrPhoenixControlImpl(Config("127.0.0.28"));
				// fewer responses than the vCards sent
				device.Reply("application/xml", "<responses status=\"100\"><response id=\"7\" result=\"success\"/></responses>");
				var vcards = new BrVcards();
				vcards.getVcard().Add(new BrVcard { Name = "A", Number = "1" });
				vcards.getVcard().Add(new BrVcard { Name = "B", Number = "2" });
				await Assert.ThrowsAsync<BrPhoenixIOException>(() => control.ExecuteAddPhoneBook(vcards));

				// a fax image that is not image/tiff
				device.Reply("text/xml", "<feed/>");
				var wrongType = await Assert.ThrowsAsync<BrPhoenixIOException>(() => control.ExecuteGetFaxImage(new MemoryStream(), new BrFaxEntry { ImageId = "fax-1" }));
				Assert.Contains("text/xml", wrongType.Message);
			}
		}

		/// <summary>A device that opens any session and answers every other request with one set reply.</summary>
		private sealed class FakePhoenix : IDisposable
		{
			private readonly HttpListener listener = new HttpListener();
			private string contentType, body;

			public FakePhoenix(string address)
			{
				this.listener.Prefixes.Add($"http://{address}:80/");
				this.listener.Start();
				Task.Run(async () =>
				{
					while (this.listener.IsListening)
					{
						var context = await this.listener.GetContextAsync();
						bool session = context.Request.Url.AbsolutePath == "/phoenix/session";
						context.Response.ContentType = session ? "application/json" : this.contentType;
						byte[] bytes = Encoding.UTF8.GetBytes(session ? "{\"session_id\":1}" : this.body);
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
						context.Response.Close();
					}
				});
			}

			public void Reply(string contentType, string body)
			{
				this.contentType = contentType;
				this.body = body;
			}

			public void Dispose() => this.listener.Close();
		}
	}
}
