using System.IO;

namespace DeployLib
{
    /// <summary>File and folder helpers of DeploySettingPackager.</summary>
    public static class FileSystemExtensions
    {
        public static string GetNameWithoutExtension(this FileInfo file)
        {
            return Path.GetFileNameWithoutExtension(file.Name);
        }

        /// <summary>The sub folder of that name, created if it does not exist.</summary>
        public static DirectoryInfo GetOrCreateSubDirectory(this DirectoryInfo directory, string name)
        {
            return directory.CreateSubdirectory(name);
        }
    }
}
