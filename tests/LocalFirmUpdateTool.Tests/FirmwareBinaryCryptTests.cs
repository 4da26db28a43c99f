using System;
using System.IO;
using System.Threading.Tasks;
using FirmwareBinaryCrypt.Lib;
using Xunit;

namespace LocalFirmUpdateTool.Tests
{
	public class FirmwareBinaryCryptTests : IDisposable
	{
		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lfut_" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose() => Directory.Delete(this.dir, true);

		[Fact]
		public async Task EncryptThenDecryptGivesOriginalBytes()
		{
			var data = new byte[10000];
			new Random(1).NextBytes(data);
			var src = Path.Combine(this.dir, "firm.bin");
			File.WriteAllBytes(src, data);

			var enc = await FileCryptService.EncryptFile(src, this.dir);
			Assert.Equal(Path.Combine(this.dir, "firm_e"), enc);
			Assert.NotEqual(data, File.ReadAllBytes(enc));

			var dec = await FileCryptService.DecryptFile(enc, this.dir);
			Assert.Equal(Path.Combine(this.dir, "firm_e_d"), dec);
			Assert.Equal(data, File.ReadAllBytes(dec));
		}

		[Fact]
		public async Task MissingSourceOrDestinationThrows()
		{
			var src = Path.Combine(this.dir, "firm.bin");
			await Assert.ThrowsAsync<FileNotFoundException>(() => FileCryptService.EncryptFile(src, this.dir));
			await Assert.ThrowsAsync<FileNotFoundException>(() => FileCryptService.DecryptFile(src, this.dir));
			File.WriteAllBytes(src, new byte[] { 1 });
			var missing = Path.Combine(this.dir, "none");
			await Assert.ThrowsAsync<DirectoryNotFoundException>(() => FileCryptService.EncryptFile(src, missing));
			await Assert.ThrowsAsync<DirectoryNotFoundException>(() => FileCryptService.DecryptFile(src, missing));
		}
	}
}
