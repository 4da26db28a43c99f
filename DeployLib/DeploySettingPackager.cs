using System;
using System.Linq;
using System.Threading.Tasks;

namespace DeployLib
{
    [Obsolete("デバイス用設定ファイル全部をパッケージ化することはなくなったので一応廃棄扱い")]
    public class DeploySettingPackager
    {
        private class PackagerException : Exception
        {
            public PackagerResult ErrorState { get; private set; }

            public PackagerException(PackagerResult state, string message = "") : base(message)
            {
                ErrorState = state;
            }
        }

        public enum PackagerResult
        {
            Success = 0,
            ErrorOthers,
            ErrorInvalidFile,
            ErrorInvalidPackage,
            ErrorDecryptFailure,
            ErrorEncryptFailure,
            ErrorExtractPackageFailure,
        }

        private static readonly String sPackagesRootDirectoryName;
        private static readonly String sPackageProfilesDirectoryName;
        private static readonly String sPackageTempDirectoryName;
        private static readonly String sSettingProfileFileName;
        private static readonly String sEXT_DPK;
        private static readonly String sEXT_EDPK;


        public static System.IO.DirectoryInfo WorkingFolder { get; set; }

        static DeploySettingPackager()
        {
            sPackagesRootDirectoryName = "Packages";
            sPackageProfilesDirectoryName = "Profiles";
            sPackageTempDirectoryName = "Temp";
            sSettingProfileFileName = "SettingProfile.csv";
            sEXT_DPK = ".dpk";
            sEXT_EDPK = ".edpk";

            var exeAssembly = System.Reflection.Assembly.GetEntryAssembly();
            if (exeAssembly == null)
            {
                exeAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            }
            WorkingFolder = new System.IO.FileInfo(exeAssembly.Location).Directory;

            if (!WorkingFolder.Exists)
            {
                WorkingFolder.Create();
                WorkingFolder.Refresh();
            }
        }

        public static async Task<Tuple<PackagerResult, System.Collections.Generic.List<SettingProfile>>>
            ImportSettingPackage(String filePath, FilePackager.EncryptInfo eInfo = null)
        {
            return await Task.Run(async () =>
            {
                System.IO.DirectoryInfo packageFolder = null;
                System.IO.DirectoryInfo tempFolder = null;
                PackagerResult result = PackagerResult.ErrorOthers;
                System.Collections.Generic.List<SettingProfile> profiles = null;

                try
                {
                    var packageFile = new System.IO.FileInfo(filePath);
                    if (!packageFile.Exists)
                    {
                        throw new PackagerException(PackagerResult.ErrorInvalidFile);
                    }

                    packageFolder = CreatePackageWorkingFolder(packageFile);
                    tempFolder = PrepareTempFolder();

                    if (packageFile.Extension.Equals(sEXT_EDPK, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (eInfo == null)
                        {
                            throw new PackagerException(PackagerResult.ErrorDecryptFailure);
                        }
                        else
                        {
                            var newFile = new System.IO.FileInfo(
                                System.IO.Path.Combine(tempFolder.FullName, packageFile.GetNameWithoutExtension() + sEXT_DPK));

                            if (!await FilePackager.DecryptFile(packageFile, newFile, eInfo))
                            {
                                throw new PackagerException(PackagerResult.ErrorDecryptFailure);
                            }

                            packageFile = newFile;
                        }
                    }

                    if (packageFile.Extension.Equals(sEXT_DPK, StringComparison.InvariantCultureIgnoreCase)
                        && !Ionic.Zip.ZipFile.IsZipFile(packageFile.FullName))
                    {
                        throw new PackagerException(PackagerResult.ErrorInvalidPackage);
                    }

                    using (var strm = packageFile.OpenRead())
                    using (var archive = Ionic.Zip.ZipFile.Read(strm))
                    {
                        try
                        {
                            archive.ExtractAll(packageFolder.FullName, Ionic.Zip.ExtractExistingFileAction.Throw);
                        }
                        catch (Exception)
                        {
                            throw new PackagerException(PackagerResult.ErrorExtractPackageFailure);
                        }

                        var settingProfileFile = new System.IO.FileInfo(
                            System.IO.Path.Combine(packageFolder.FullName, sSettingProfileFileName));
                        if (!settingProfileFile.Exists)
                        {
                            throw new PackagerException(PackagerResult.ErrorInvalidPackage);
                        }

                        profiles = SettingProfilesManager.ReadProfiles(settingProfileFile);

                        result = PackagerResult.Success;
                        return new Tuple<PackagerResult, System.Collections.Generic.List<SettingProfile>>(result, profiles);
                    }
                }
                catch (PackagerException e)
                {
                    result = e.ErrorState;
                    return new Tuple<PackagerResult, System.Collections.Generic.List<SettingProfile>>(result, null);
                }
                finally
                {
                    CleanFolder(tempFolder);

                    if (result != PackagerResult.Success)
                    {
                        CleanFolder(packageFolder);
                    }
                }
            }).ConfigureAwait(false);
        }

        public static async Task<PackagerResult>
            ExportSettingPackage(System.Collections.Generic.List<SettingProfile> profiles, String filePath, FilePackager.EncryptInfo eInfo = null)
        {
            return await Task.Run(async () =>
            {
                System.IO.DirectoryInfo tempFolder = null;
                try
                {
                    tempFolder = PrepareTempFolder();

                    var needEncrypting = false;
                    var orgFile = new System.IO.FileInfo(filePath);
                    var packageFile = orgFile;

                    if (packageFile.Extension.Equals(sEXT_EDPK, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (eInfo == null)
                        {
                            throw new PackagerException(PackagerResult.ErrorEncryptFailure);
                        }
                        else
                        {
                            packageFile = new System.IO.FileInfo(
                                System.IO.Path.Combine(tempFolder.FullName, packageFile.GetNameWithoutExtension() + sEXT_DPK));

                            needEncrypting = true;
                        }
                    }

                    if (!packageFile.Extension.Equals(sEXT_DPK, StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new PackagerException(PackagerResult.ErrorInvalidFile);
                    }

                    using (var strm = packageFile.Open(System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    using (var archive = new Ionic.Zip.ZipFile())
                    {
                        var fileNum = 0;
                        foreach (var set in profiles)
                        {
                            var file = set.SettingFile;
                            using (var fileStrm = file.OpenRead())
                            using (var ms = new System.IO.MemoryStream())
                            {
                                fileStrm.CopyTo(ms);
                                archive.AddEntry(
                                    String.Format("{0}\\{1}_{2}", sPackageProfilesDirectoryName, ++fileNum, file.Name),
                                    ms.ToArray());
                            }
                        }

                        var settingProfileFile = new System.IO.FileInfo(System.IO.Path.Combine(tempFolder.FullName, sSettingProfileFileName));
                        SettingProfilesManager.WriteProfiles(profiles.Select((set, i) => new SettingProfile(set) { SettingFile = new System.IO.FileInfo(System.IO.Path.Combine(tempFolder.FullName, sPackageProfilesDirectoryName, String.Format("{0}_{1}", i + 1, set.SettingFile.Name))) }).ToList(), settingProfileFile);
                        archive.AddEntry(sSettingProfileFileName, System.IO.File.ReadAllBytes(settingProfileFile.FullName));

                        archive.Save(strm);
                    }

                    if (needEncrypting)
                    {
                        if (!await FilePackager.EncryptFile(packageFile, orgFile, eInfo))
                        {
                            throw new PackagerException(PackagerResult.ErrorEncryptFailure);
                        }
                    }
                }
                catch (PackagerException e)
                {
                    return e.ErrorState;
                }
                catch (Exception)
                {
                    return PackagerResult.ErrorOthers;
                }
                finally
                {
                    CleanFolder(tempFolder);
                }

                return PackagerResult.Success;
            }).ConfigureAwait(false);
        }

        private static System.IO.DirectoryInfo CreatePackageWorkingFolder(System.IO.FileInfo packageFile)
        {
            if (!WorkingFolder.Exists)
            {
                WorkingFolder.Create();
                WorkingFolder.Refresh();
            }

            var packageRoot = WorkingFolder.GetOrCreateSubDirectory(sPackagesRootDirectoryName);

            var now = DateTime.Now;
            var folderName = String.Format("{0}_{1}", packageFile.GetNameWithoutExtension(), now.ToString("MMddyyyyHHmmss"));
            return packageRoot.GetOrCreateSubDirectory(folderName);
        }

        private static System.IO.DirectoryInfo PrepareTempFolder()
        {
            if (!WorkingFolder.Exists)
            {
                WorkingFolder.Create();
                WorkingFolder.Refresh();
            }

            return WorkingFolder.GetOrCreateSubDirectory(sPackageTempDirectoryName);
        }

        private static void CleanFolder(System.IO.DirectoryInfo dir)
        {
            if (dir != null && dir.Exists)
            {
                dir.Delete(true);
            }
        }
    }
}
