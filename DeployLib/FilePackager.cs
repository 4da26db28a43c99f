using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

using Ionic.Zip;
using ZipFile = Ionic.Zip.ZipFile;

namespace DeployLib
{
    /// <summary>
    /// Setting packages: DPK (a ZIP of the setting files), EDPK (a DPK encrypted with a password: a random salt,
    /// then AES-128-CBC of the deflated DPK, key and IV from Rfc2898 of the password), and password ZIPs.
    /// </summary>
    public class FilePackager
    {
        public class EncryptInfo
        {
            public string Password { get; set; }
        }

        private const int SALT_LENGTH = 16;

        private readonly DirectoryInfo _workDirectory;

        public FilePackager(DirectoryInfo workDirectory)
        {
            _workDirectory = workDirectory;
        }

        /// <summary>Extracts a DPK, or an EDPK when encryptInfo is given; a wrong password throws.</summary>
        public async Task<List<FileInfo>> DPKExtract(FileInfo package, DirectoryInfo outDir, EncryptInfo encryptInfo)
        {
            if (encryptInfo == null)
            {
                return await ZIPExtract(package, outDir, null).ConfigureAwait(false);
            }
            var dpk = WorkFile();
            try
            {
                if (!await DecryptFile(package, dpk, encryptInfo).ConfigureAwait(false))
                {
                    throw new InvalidDataException("The package cannot be decrypted.");
                }
                return await ZIPExtract(dpk, outDir, null).ConfigureAwait(false);
            }
            finally
            {
                dpk.Delete();
            }
        }

        /// <summary>Archives the files (flat names) into outDir/fileName: a DPK, or an EDPK when encryptInfo is given.</summary>
        public async Task<FileInfo> DPKArchive(List<FileInfo> files, DirectoryInfo outDir, string fileName, EncryptInfo encryptInfo)
        {
            var target = new FileInfo(Path.Combine(outDir.FullName, fileName));
            if (encryptInfo == null)
            {
                await ZIPArchive(files, outDir, fileName, null).ConfigureAwait(false);
                return target;
            }
            var dpk = WorkFile();
            try
            {
                await ZIPArchive(files, dpk.Directory, dpk.Name, null).ConfigureAwait(false);
                if (!await EncryptFile(dpk, target, encryptInfo).ConfigureAwait(false))
                {
                    throw new InvalidDataException("The package cannot be encrypted.");
                }
                target.Refresh();
                return target;
            }
            finally
            {
                dpk.Delete();
            }
        }

        /// <summary>DPK to EDPK; src and dst may be the same file.</summary>
        public static Task<bool> EncryptFile(FileInfo src, FileInfo dst, EncryptInfo encryptInfo)
        {
            return Task.Run(() =>
            {
                try
                {
                    var data = File.ReadAllBytes(src.FullName);
                    var salt = RandomNumberGenerator.GetBytes(SALT_LENGTH);
                    using (var aes = CreateAes(encryptInfo.Password, salt))
                    using (var output = new MemoryStream())
                    {
                        output.Write(salt, 0, salt.Length);
                        using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write, true))
                        using (var deflate = new DeflateStream(crypto, CompressionMode.Compress))
                        {
                            deflate.Write(data, 0, data.Length);
                        }
                        File.WriteAllBytes(dst.FullName, output.ToArray());
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        /// <summary>EDPK to DPK; false when the password is wrong or the file is broken. src and dst may be the same file.</summary>
        public static Task<bool> DecryptFile(FileInfo src, FileInfo dst, EncryptInfo encryptInfo)
        {
            return Task.Run(() =>
            {
                try
                {
                    var data = File.ReadAllBytes(src.FullName);
                    using (var aes = CreateAes(encryptInfo.Password, data.Take(SALT_LENGTH).ToArray()))
                    using (var input = new MemoryStream(data, SALT_LENGTH, data.Length - SALT_LENGTH))
                    using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (var deflate = new DeflateStream(crypto, CompressionMode.Decompress))
                    using (var output = new MemoryStream())
                    {
                        deflate.CopyTo(output);
                        File.WriteAllBytes(dst.FullName, output.ToArray());
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        /// <summary>Extracts a ZIP, with its password if it has one; a wrong password throws.</summary>
        public static Task<List<FileInfo>> ZIPExtract(FileInfo zip, DirectoryInfo dest, string password)
        {
            return Task.Run(() =>
            {
                using (var archive = ZipFile.Read(zip.FullName))
                {
                    dest.Create();
                    var files = new List<FileInfo>();
                    var root = Path.TrimEndingDirectorySeparator(dest.FullName) + Path.DirectorySeparatorChar;
                    foreach (var entry in archive.Entries.Where(e => !e.IsDirectory))
                    {
                        var path = Path.GetFullPath(Path.Combine(dest.FullName, entry.FileName));
                        if (!path.StartsWith(root, StringComparison.Ordinal))
                        {
                            throw new InvalidDataException("The package holds an entry outside its folder: " + entry.FileName);
                        }
                        entry.ExtractWithPassword(dest.FullName, ExtractExistingFileAction.OverwriteSilently, password);
                        files.Add(new FileInfo(Path.Combine(dest.FullName, entry.FileName)));
                    }
                    return files;
                }
            });
        }

        /// <summary>Archives the files (flat names) into dir/fileName, AES-encrypted when a password is given.</summary>
        public static Task ZIPArchive(List<FileInfo> files, DirectoryInfo dir, string fileName, string password)
        {
            return Task.Run(() =>
            {
                using (var archive = new ZipFile())
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        archive.Password = password;
                        archive.Encryption = EncryptionAlgorithm.WinZipAes256;
                    }
                    foreach (var file in files)
                    {
                        archive.AddEntry(file.Name, File.ReadAllBytes(file.FullName));
                    }
                    dir.Create();
                    archive.Save(Path.Combine(dir.FullName, fileName));
                }
            });
        }

        private FileInfo WorkFile()
        {
            _workDirectory.Create();
            return new FileInfo(Path.Combine(_workDirectory.FullName, Guid.NewGuid().ToString() + ".dpk"));
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            var bytes = Rfc2898DeriveBytes.Pbkdf2(password, salt, 1000, HashAlgorithmName.SHA1, 32);
            var aes = Aes.Create();
            aes.Key = bytes.Take(16).ToArray();
            aes.IV = bytes.Skip(16).ToArray();
            return aes;
        }
    }
}
