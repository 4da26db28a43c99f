using System.IO;

namespace Norvirex.IO
{
	/// <summary>
	/// IBrFileInfo over a file on disk.
	/// </summary>
	public class BrFileInfo : IBrFileInfo
	{
		private readonly string _path;

		internal BrFileInfo(string path)
		{
			_path = path;
		}

		public Stream Open(BrFileMode mode)
		{
			return new FileStream(_path, (FileMode)mode, FileAccess.ReadWrite);
		}

		public string GetFileName()
		{
			return Path.GetFileName(_path);
		}
	}
}
