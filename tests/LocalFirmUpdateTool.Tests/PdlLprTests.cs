using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Norvirex.Common.DeviceControl;
using StandInPrinter;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	/// <summary>PDL data stream, and LPR printing to the stand-in printer's LPD (127.0.0.30; 127.0.0.39 has no device).</summary>
	public class PdlLprTests
	{
		/// <summary>A page's file; null bytes: it cannot be opened.</summary>
		private sealed class PageFile : BrPDLDataBlockPage.PDLFileInfo
		{
			private readonly byte[] bytes;

			public PageFile(byte[] bytes)
			{
				this.bytes = bytes;
			}

			public override int Length => this.bytes?.Length ?? 0;

			public override Stream Open() => new MemoryStream(this.bytes);
		}

		private static BrPDLDataBlockPage Page(byte start, byte[] file, byte end, byte[] cancelEnd = null)
		{
			return new BrPDLDataBlockPage(new[] { start }, new[] { end }, new PageFile(file), cancelEnd);
		}

		private static BrPDLStream Stream(BrPDLDataBlockCancel cancel, params BrPDLDataBlock[] blocks)
		{
			return new BrPDLStream(blocks.ToList(), cancel);
		}

		private static byte[] ReadAll(IBrReadStream stream, int chunk = 3)
		{
			var read = new List<byte>();
			byte[] buffer = new byte[chunk];
			int length;
			while ((length = stream.Read(buffer, 0, chunk)) > 0)
			{
				read.AddRange(buffer.Take(length));
			}
			return read.ToArray();
		}

		[Fact]
		public void BlocksAreReadInOrderAndAgainAfterReset()
		{
			var stream = Stream(null, new BrPDLDataBlockJob(new byte[] { 1, 2 }), Page(0x10, new byte[] { 0x20, 0x21, 0x22, 0x23 }, 0x30),
				Page(0x11, new byte[] { 0x24 }, 0x31), Page(0x12, new byte[0], 0x32), new BrPDLDataBlockLastPage(new byte[] { 9 }));
			// a page with an empty file still ends with its page end
			byte[] expected = { 1, 2, 0x10, 0x20, 0x21, 0x22, 0x23, 0x30, 0x11, 0x24, 0x31, 0x12, 0x32, 9 };
			Assert.Equal(expected, ReadAll(stream));
			Assert.Equal(expected.Length, stream.GetLength());
			stream.Reset();
			Assert.Equal(expected, ReadAll(stream));
		}

		[Fact]
		public void CancelAnytimeGivesOnlyTheCancelBytes()
		{
			var stream = Stream(new BrPDLDataBlockCancel(new byte[] { 0xEE }), new BrPDLDataBlockJob(new byte[] { 1, 2, 3 }), new BrPDLDataBlockLastPage(new byte[] { 9 }));
			Assert.Equal(2, stream.Read(new byte[2], 0, 2));
			stream.Cancel();
			Assert.Equal(new byte[] { 0xEE }, ReadAll(stream));
		}

		[Fact]
		public void CheckedCancelFinishesTheBlockWithTheCancelPageEnd()
		{
			var stream = Stream(new BrPDLDataBlockCancel(new byte[] { 0xEE }, true),
				Page(0x10, new byte[] { 0x20, 0x21 }, 0x30, new byte[] { 0x3F }), new BrPDLDataBlockLastPage(new byte[] { 9 }));
			Assert.Equal(1, stream.Read(new byte[3], 0, 3));
			stream.Cancel();
			Assert.Equal(new byte[] { 0x20, 0x21, 0x3F, 0xEE }, ReadAll(stream));
		}

		[Fact]
		public void PageWhoseFileCannotBeOpenedIsSkippedWithItsEnd()
		{
			var stream = Stream(null, Page(0x10, null, 0x30), new BrPDLDataBlockLastPage(new byte[] { 9 }));
			Assert.Equal(new byte[] { 0x10, 9 }, ReadAll(stream));
		}

		[Fact]
		public void PrintJobArrivesAtTheLpdWithItsControlAndDataFile()
		{
			using (var printer = Printer.Start(new DeviceDescription { Address = "127.0.0.30" }))
			{
				byte[] file = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();
				// the second page's file cannot be opened: the job is printed without it
				var data = Stream(null, new BrPDLDataBlockJob(new byte[] { 0x1B, 0x45 }), Page(0x0C, file, 0x0D), Page(0x0E, null, 0x0F), new BrPDLDataBlockLastPage(new byte[] { 0x1B }));
				var context = new BrLprClient.LprContext { HostName = "pc01", User = "alice", JobID = 1234, Document = "report.pdf" };
				using (var client = new BrLprNetworkClient("127.0.0.30", new BrLprJobCommand("BINARY_P1", context, data)))
				{
					Assert.Equal(BrPrintState.Success, client.Send());
				}
				var job = Assert.Single(printer.Device.LpdJobs);
				Assert.Equal("BINARY_P1", job.Queue);
				Assert.Equal("Hpc01\nPalice\nJreport.pdf\nNreport.pdf\nldfA234pc01\n", job.ControlFile);
				Assert.Equal(new byte[] { 0x1B, 0x45, 0x0C }.Concat(file).Concat(new byte[] { 0x0D, 0x0E, 0x1B }), job.DataFile);
			}
		}

		[Fact]
		public async Task PrintFailsWithoutPrinterOrCommandOrOnCancel()
		{
			var command = new BrLprJobCommand("BINARY_P1", new BrLprClient.LprContext(), Stream(null, new BrPDLDataBlockJob(new byte[] { 1 })));
			using (var client = new BrLprNetworkClient("127.0.0.39", command))
			{
				Assert.Equal(BrPrintState.ErrorPrintConnectionFailure, client.Send());
			}
			using (var client = new BrLprNetworkClient("127.0.0.30", null))
			{
				Assert.Equal(BrPrintState.ErrorPrintInvalidArgument, client.Send());
			}

			// a cancel while the printer has not acknowledged yet
			var silent = new TcpListener(IPAddress.Parse("127.0.0.31"), 515);
			silent.Start();
			try
			{
				using (var client = new BrLprNetworkClient("127.0.0.31", command))
				{
					var send = Task.Run(client.Send);
					using (await silent.AcceptTcpClientAsync())
					{
						await Task.Delay(200);
						client.Cancel();
						Assert.Equal(BrPrintState.ErrorPrintCancelJob, await send);
					}
				}
			}
			finally
			{
				silent.Stop();
			}
		}
	}
}
