using System.IO;

namespace Norvirex.IO
{
	/// <summary>
	/// A file of an IBrDirectoryInfo.
	/// </summary>
	public interface IBrFileInfo
	{
		/// <summary>A read/write stream on the file.</summary>
		Stream Open(BrFileMode mode);

		string GetFileName();
	}

	/// <summary>Values as System.IO.FileMode.</summary>
	public enum BrFileMode
	{
		/// <summary>Opens an existing file, without emptying it.</summary>
		Open = 3
	}
}
