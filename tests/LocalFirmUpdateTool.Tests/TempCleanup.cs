using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LocalFirmUpdateTool.Tests
{
	/// <summary>
	/// DeployLib keeps the work folder of an apply that does not finish (under the temp path's WORKDIR_BASE);
	/// the work folders the tests leave there go when the test process ends.
	/// </summary>
	internal static class TempCleanup
	{
		[ModuleInitializer]
		internal static void Register()
		{
			var workBase = new DirectoryInfo(Path.Combine(Path.GetTempPath(), DeployLib.SettingUtils.WORKDIR_BASE));
			var before = workBase.Exists ? workBase.GetDirectories().Select(d => d.FullName).ToHashSet() : new System.Collections.Generic.HashSet<string>();
			AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
			{
				workBase.Refresh();
				foreach (var dir in workBase.Exists ? workBase.GetDirectories() : Array.Empty<DirectoryInfo>())
				{
					if (!before.Contains(dir.FullName))
					{
						dir.Delete(true);
					}
				}
			};
		}
	}
}
