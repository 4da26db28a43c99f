using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Norvirex.IO
{
	/// <summary>
	/// IBrDirectoryInfo over a folder on disk (created if missing).
	/// </summary>
	public class BrDirectoryInfo : IBrDirectoryInfo
	{
		private readonly DirectoryInfo _directory;

		public BrDirectoryInfo(string path)
		{
			_directory = Directory.CreateDirectory(path);
		}

		public IBrFileInfo CreateNewFile(string name)
		{
			string path = Path.Combine(_directory.FullName, name);
			File.Create(path).Dispose();
			return new BrFileInfo(path);
		}

		public IEnumerable<IBrFileInfo> GetFiles()
		{
			return _directory.GetFiles().Select(f => (IBrFileInfo)new BrFileInfo(f.FullName));
		}
	}
}
