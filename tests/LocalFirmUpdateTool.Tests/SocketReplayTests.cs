using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Norvirex.IO;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	/// <summary>Tests that swap Norvirex.Environment.Current.NetworkClientFactory: they run alone.</summary>
	[CollectionDefinition("NetworkClientFactory", DisableParallelization = true)]
	public class NetworkClientFactoryCollection
	{
	}

	[Collection("NetworkClientFactory")]
	public class SocketReplayTests : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "lfut_sockets_" + Guid.NewGuid().ToString("N"));
		private readonly IBrNetworkClientFactory factory = Norvirex.Environment.Current.NetworkClientFactory;

		public void Dispose()
		{
			Norvirex.Environment.Current.NetworkClientFactory = this.factory;
			SocketRecorder.BrSocketRecorder.SaveDirectoryBase = null;
			StubSocket.BrStubSocket.ReceiveDataSetDir = null;
			StubSocket.BrStubSocket.SendDataCacheDir = null;
			StubSocket.BrStubSocket.NeedCheckingConnection = true;
			StubSocket.BrStubSocket.DeviceSentData = null;
			Directory.Delete(this.folder, true);
		}

		[Fact]
		public async Task RecordedExchangeIsReplayedByteForByte()
		{
			byte[] request = Encoding.ASCII.GetBytes("\u001B%-12345X@PJL INFO ID\r\n");
			byte[] answer = Encoding.ASCII.GetBytes("@PJL INFO ID\r\n\"ACME Printer 1000\"\r\n\f");
			var listener = new TcpListener(IPAddress.Parse("127.0.0.16"), 0);
			listener.Start();
			Task peer = Task.Run(() =>
			{
				using TcpClient client = listener.AcceptTcpClient();
				NetworkStream stream = client.GetStream();
				stream.ReadExactly(new byte[request.Length]);
				stream.Write(answer);
			});
			var recorded = new BrDirectoryInfo(Path.Combine(this.folder, "recorded"));
			SocketRecorder.BrSocketRecorder.SaveDirectoryBase = recorded;
			Norvirex.Environment.Current.NetworkClientFactory = new SocketRecorder.SocketRecorderFactory();
			using (IBrSocket socket = Norvirex.Environment.Current.NetworkClientFactory.CreateSocket(BrProtocolType.Tcp))
			{
				socket.Connect("127.0.0.16", ((IPEndPoint)listener.LocalEndpoint).Port);
				socket.Send(request, 0, request.Length);
				Assert.Equal(answer, ReadAll(buffer => socket.Receive(buffer), 64));
			}
			await peer;
			listener.Stop();
			Assert.Equal(request, File.ReadAllBytes(Path.Combine(this.folder, "recorded", "Send_1.basedata")));

			StubSocket.BrStubSocket.ReceiveDataSetDir = recorded;
			StubSocket.BrStubSocket.SendDataCacheDir = new BrDirectoryInfo(Path.Combine(this.folder, "sent"));
			Norvirex.Environment.Current.NetworkClientFactory = new StubSocket.StubSocketFactory();
			using (IBrSocket stub = Norvirex.Environment.Current.NetworkClientFactory.CreateSocket(BrProtocolType.Tcp))
			{
				stub.Connect("127.0.0.16", 9100);
				byte[] ok = new byte[8];
				Assert.Equal("+OK", Encoding.ASCII.GetString(ok, 0, stub.Receive(ok)));
				stub.Send(request, 0, request.Length);
				Assert.Equal(answer, ReadAll(buffer => stub.Receive(buffer, 0, buffer.Length), 5));
			}
			Assert.Equal(request, File.ReadAllBytes(Path.Combine(this.folder, "sent", "Send_1.created")));
		}

		private static byte[] ReadAll(Func<byte[], int> receive, int chunk)
		{
			var data = new MemoryStream();
			byte[] buffer = new byte[chunk];
			int length;
			while ((length = receive(buffer)) > 0)
			{
				data.Write(buffer, 0, length);
			}
			return data.ToArray();
		}
	}
}
