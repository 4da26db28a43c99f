using System.Collections.Generic;

namespace Norvirex.IO
{
	/// <summary>
	/// A folder of files (BrDirectoryInfo: a folder on disk).
	/// </summary>
	public interface IBrDirectoryInfo
	{
		/// <summary>Creates the file empty (emptying one of that name).</summary>
		IBrFileInfo CreateNewFile(string name);

		IEnumerable<IBrFileInfo> GetFiles();
	}
}
