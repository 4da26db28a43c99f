using Norvirex.DataControl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DeployLib
{
    /// <summary>Proxyなどで使われる設定データを扱うクラス</summary>
    public class SettingData
    {
        public enum ValueType
        {
            String,    //文字列
            Integer,    //整数
            Boolean,    //論理値
            Null,
        }

        /// <summary>設定データの種類</summary>
        public enum DataType
        {
            NotSet, //未指定
            PlainJson, //jsonファイル
            Package, //dpkファイル
            EncryptedPackage, //edpkファイル
            Other,
        }

        public static readonly String EXT_JSON = ".json";
        public static readonly String EXT_DPK = ".dpk";
        public static readonly String EXT_EDPK = ".edpk";

        public Dictionary<String, object> Settings { get; set; } = new Dictionary<string, object>();

        // 設定ファイルのpath
        public string SettingFilePath
        {
            get; private set;
        }

        // パッケージより展開されたsetting.jsonのpath
        public string SettingJsonPath
        {
            get; private set;
        }

        /// <summary> SettingData 生成時の作業用ディレクトリ名 </summary>
        public string WorkingDirectoryName { get; private set; }

        public DataType Type
        {
            get;
            set;
        } = DataType.NotSet;

        /// <summary>パッケージ復号用のパスワード</summary>
        public string PackageDecryptPassword { get; set; }

        /// <summary>設定データの変換を行うコンバータ</summary>
        internal SettingConverter Converter { get; set; }

        /// <summary>デバッグログの出力対象デバイス</summary>
        internal DeviceProfile DeviceForDebug { get; set; }

        public string PackageEncryptPassword { get; set; }

        public bool IsRebootRequired { get; set; }

        public static readonly string ADMIN_SETTING = "$.settings.administrator.administrator_password";

        public SettingData(string workdir=null)
        {
            this.WorkingDirectoryName = workdir ?? SettingUtils.GetWorkDirectoryName();
        }

        public SettingData(SettingConverter converter, string workdir= null)
        {
            Converter = converter;
            this.WorkingDirectoryName = workdir ?? SettingUtils.GetWorkDirectoryName();
        }

        public string ToJson()
        {
            return SettingUtils.CreateJsonFromSettingDic(Settings);
        }

        ~SettingData()
        {
            try
            {
                DirectoryInfo workDirInfo = new DirectoryInfo(this.WorkingDirectoryName);
                if (workDirInfo.Exists)
                {
                    Directory.Delete(this.WorkingDirectoryName, true);
                }
            }
            catch (Exception)
            {
            }
        }

        internal void SetData(byte[] data, DataType dataType, ref List<SettingErrorInfo> errors, string password = null)
        {
            Type = dataType;
            String fileName = Path.Combine(this.WorkingDirectoryName, Guid.NewGuid().ToString() + ".bin");
            DirectoryInfo di = new DirectoryInfo(this.WorkingDirectoryName);
            if (!di.Exists)
            {
                di.Create();
            }
            File.WriteAllBytes(fileName, data);
            SetFilePath(fileName, ref errors, password);
        }

        internal void SetFilePath(String filepath)
        {
            var errors = new List<SettingErrorInfo>();
            SetFilePath(filepath, ref errors);
        }

        internal void SetFilePath(String filepath, ref List<SettingErrorInfo> errors, string password = null, ExtraSettingProfile extraSetting = null)
        {
            PackageDecryptPassword = password;
            if (!File.Exists(filepath))
            {
                SettingErrorInfo error = new SettingErrorInfo(SettingErrorInfo.ErrorType.FileNotFound, filepath);
                errors.Add(error);
                return;
            }
            if (extraSetting != null)
            {
                var ret = SettingFileEditor.ApplyExtraInformation(new FileInfo(filepath), extraSetting, password);
                filepath = ret.Result.FullName;
            }

            SettingFilePath = filepath;
            if (Type == DataType.NotSet)
            {
                CheckDataType();
            }
            if (Type == DataType.PlainJson || Type == DataType.Package || Type == DataType.EncryptedPackage && !string.IsNullOrEmpty(PackageDecryptPassword))
            {
                try
                {
                    ParseSettings(extraSetting);
                }
                catch (Exception)
                {
                    SettingErrorInfo error = new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidSettingFile, "Package extraction error.  Make sure you specified the correct password.");
                    errors.Add(error);
                    return;
                }
            }
        }

        internal void ParseSettings(ExtraSettingProfile extraSetting = null)
        {
            string jsonpath = null;

            if (Type == DataType.Package || Type == DataType.EncryptedPackage)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, "[SettingData] Setting file must be extracted.").Wait();
                jsonpath = GetJsonFilePathFromPackage();
            }
            else
            {
                jsonpath = this.SettingFilePath;
            }
            this.SettingJsonPath = jsonpath;
            if (!SettingUtils.IsJson(new FileInfo(this.SettingJsonPath)))
            {
                throw new System.IO.InvalidDataException();
            }
            this.Settings = SettingUtils.ParseSettings(this.SettingJsonPath);


            ConvertSettingsValuesIfNeeded(this.Settings, BEManager.Direction.Output, extraSetting);

        }

        private static void ConvertSettingsValuesIfNeeded(Dictionary<string, object> settings, BEManager.Direction dir, ExtraSettingProfile extraSetting)
        {
            if (extraSetting != null)
            {
                foreach (var key in ExtraSettingProfile.TargetKeys)
                {
                    var extraStr = extraSetting.GetExtraValue(key);
                    if (extraStr != null)
                    {
                        if (settings.ContainsKey(key))
                        {
                            settings[key] = extraStr;
                        }
                        else
                        {
                            settings.Add(key, extraStr);
                        }
                    }
                }
            }

            foreach (var key in new List<string>(settings.Keys))
            {
                if (BEManager.NeedConvert(key))
                {
                    var value = settings[key];
                    if (dir == BEManager.Direction.Output)
                    {
                        if (value is string)
                        {
                            settings[key] = BEManager.ConvertToOutputData((string)value);
                        }
                    }
                    else if (dir == BEManager.Direction.Input)
                    {
                        if (value is byte[])
                        {
                            settings[key] = BEManager.ConvertToInputData((byte[])value);
                        }
                    }
                }
            }

        }

        internal string GetJsonFilePathFromPackage()
        {
            FilePackager packager = new FilePackager(new DirectoryInfo(this.WorkingDirectoryName));
            DirectoryInfo decryptDir = new DirectoryInfo(System.IO.Path.Combine(this.WorkingDirectoryName, "out"));
            FilePackager.EncryptInfo encryptInfo = null;
            if (Type == DataType.EncryptedPackage && !string.IsNullOrEmpty(PackageDecryptPassword))
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, "[SettingData] Package is encrypted.").Wait();
                encryptInfo = new FilePackager.EncryptInfo();
                encryptInfo.Password = PackageDecryptPassword;
            }

            List<FileInfo> extracted = null;
            try
            {
                extracted = packager.DPKExtract(new FileInfo(this.SettingFilePath), decryptDir, encryptInfo).Result;
            }
            catch (AggregateException ex)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Error, String.Format("[SettingData] Package extraction has failed. {0}", ex.InnerException.Message)).Wait();
                throw ex.InnerException;
            }
            catch (Exception ex)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Error, String.Format("[SettingData] Package extraction has failed. {0}", ex.Message)).Wait();
                throw ex;
            }
            if (extracted == null || extracted.Count == 0)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Error, "[SettingData] Extracted data is invalid.").Wait();
                throw new System.IO.InvalidDataException();
            }

            String jsonPath = extracted
                .Where(item => item.Extension.ToLower().Equals(EXT_JSON)).FirstOrDefault()?.FullName;
            if (String.IsNullOrEmpty(jsonPath))
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Error, "[SettingData] Extracted data has no json file.").Wait();
                throw new System.IO.InvalidDataException();
            }

            return jsonPath;
        }

        public byte[] GenerateApplyData(SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors)
        {
            return this.Converter.ConvertForApply(this, communicationPort, ref errors);
        }

        // Retrieveリクエストを組み立てる
        public byte[] GenerateRetrieveRequestData(SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors)
        {
            return this.Converter.ConvertForRetrieve(this, communicationPort, ref errors);
        }

        // 取得したデータからオブジェクトを組み立てる
        public void LoadRetrievedData(byte[] input, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors, string password = null)
        {
            var result = this.Converter.AnalyzeAcquiredData(input, communicationPort, ref errors, password);
            this.Settings = result.Settings;
            this.Type = result.Type;
        }

        internal void CheckDataType()
        {
            Type = GetDataType(SettingFilePath);
            if (Type == DataType.EncryptedPackage)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, "[SettingData] Package Type : Encrypted Package").Wait();
            }
            else if (Type == DataType.Package)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, "[SettingData] Package Type : Package").Wait();
            }
            else if (Type == DataType.PlainJson)
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, "[SettingData] Package Type : Plain Json").Wait();
            }
            else
            {
                SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Debug, "[SettingData] Package Type : Other").Wait();
            }
        }

        public static DataType GetDataType(String file)
        {
            var ext = Path.GetExtension(file);

            DataType type = DataType.NotSet;
            if (ext.Equals(EXT_EDPK, StringComparison.InvariantCultureIgnoreCase))
            {
                type = DataType.EncryptedPackage;
            }
            else if (ext.Equals(EXT_DPK, StringComparison.InvariantCultureIgnoreCase))
            {
                type = DataType.Package;
            }
            else if (ext.Equals(EXT_JSON, StringComparison.InvariantCultureIgnoreCase))
            {
                type = DataType.PlainJson;
            }
            else
            {
                type = DataType.Other;
            }
            return type;
        }

        internal byte[] GetEncryptedPackage(ref List<SettingErrorInfo> errors)
        {

            SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, "[SettingData] GetEncryptedPackage is started.").Wait();
            if (Type == DataType.NotSet || Type == DataType.Other)
            {
                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, "Cannot convert input data to Encrypted Package."));
                return null;
            }
            if ((Type != DataType.EncryptedPackage && string.IsNullOrEmpty(PackageEncryptPassword)))
            {
                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, "Cannot convert input data to Encrypted Package because password has not been specified."));
                return null;
            }

            if (Type == DataType.EncryptedPackage)
            {
                if (string.IsNullOrEmpty(PackageEncryptPassword) || string.IsNullOrEmpty(PackageDecryptPassword) || PackageEncryptPassword.Equals(PackageDecryptPassword))
                {
                    SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, "[SettingData] Setting file is encrypted package and the password match (or one of them is not given). It is processed as is.").Wait();
                    return File.ReadAllBytes(SettingFilePath);
                }
                else
                {

                    SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, "[SettingData] Setting file is encrypted package but the password does not match. It is processed to be archived and encrypted again.").Wait();
                    DirectoryInfo output = new DirectoryInfo(this.WorkingDirectoryName);
                    FileInfo edpkFile = new FileInfo(output.FullName + System.IO.Path.DirectorySeparatorChar + DateTime.Now.Ticks.ToString() + EXT_EDPK);
                    FilePackager packager = new FilePackager(output);
                    FilePackager.EncryptInfo encryptInfo = new FilePackager.EncryptInfo();
                    encryptInfo.Password = PackageEncryptPassword;
                    List<FileInfo> filesToArchive = new List<FileInfo>();
                    DirectoryInfo workingDir = new DirectoryInfo(Path.GetDirectoryName(SettingJsonPath));
                    foreach (var item in workingDir.GetFiles())
                    {
                        filesToArchive.Add(item);
                    }

                    FileInfo archive = null;
                    try
                    {
                        archive = packager.DPKArchive(filesToArchive, output, edpkFile.Name, encryptInfo).Result;
                    }
                    catch (AggregateException ex)
                    {
                        SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Error, String.Format("[SettingData] Package encryption has failed. {0}", ex.InnerException.Message)).Wait();
                        throw ex.InnerException;
                    }
                    catch (Exception ex)
                    {
                        SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Error, String.Format("[SettingData] Package encryption has failed. {0}", ex.Message)).Wait();
                        throw ex;
                    }

                    return File.ReadAllBytes(archive.FullName);
                }
            }
            else
            {
                if (Type == DataType.PlainJson)
                {
                    SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, "[SettingData] Setting file is json. It is processed to be archived and encrypted.").Wait();
                    DirectoryInfo output = new DirectoryInfo(this.WorkingDirectoryName);
                    FileInfo edpkFile = new FileInfo(output.FullName + System.IO.Path.DirectorySeparatorChar + DateTime.Now.Ticks.ToString() + EXT_EDPK);
                    FilePackager packager = new FilePackager(output);
                    FilePackager.EncryptInfo encryptInfo = new FilePackager.EncryptInfo();
                    encryptInfo.Password = PackageEncryptPassword;
                    List<FileInfo> toArchive = new List<FileInfo>();
                    toArchive.Add(new FileInfo(SettingFilePath));
                    FileInfo result = null;
                    try
                    {
                        result = packager.DPKArchive(toArchive, output, edpkFile.Name, encryptInfo).Result;
                    }
                    catch (AggregateException ex)
                    {
                        SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Error, String.Format("[SettingData] Package encryption has failed. {0}", ex.InnerException.Message)).Wait();
                        throw ex.InnerException;
                    }
                    catch (Exception ex)
                    {
                        SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Error, String.Format("[SettingData] Package encryption has failed. {0}", ex.Message)).Wait();
                        throw ex;
                    }
                    var data = File.ReadAllBytes(result.FullName);
                    result.Delete();
                    return data;
                }
                else
                {
                    SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Trace, "[SettingData] Setting file is dpk. It is processed to be encrypted.").Wait();
                    DirectoryInfo output = new DirectoryInfo(this.WorkingDirectoryName);
                    FileInfo edpkFile = new FileInfo(output.FullName + System.IO.Path.DirectorySeparatorChar + DateTime.Now.Ticks.ToString() + EXT_EDPK);
                    {
                        FilePackager.EncryptInfo encryptInfo = new FilePackager.EncryptInfo();
                        encryptInfo.Password = PackageEncryptPassword;
                        try
                        {
                            if (!FilePackager.EncryptFile(new FileInfo(SettingFilePath), edpkFile, encryptInfo).Result)
                            {
                                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, "Cannot convert input data to Encrypted Package."));
                                return null;
                            }
                        }
                        catch (AggregateException ex)
                        {
                            SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Error, String.Format("[SettingData] Package encryption has failed. {0}", ex.InnerException.Message)).Wait();
                            throw ex.InnerException;
                        }
                        catch (Exception ex)
                        {
                            SettingDebugger.Instance[DeviceForDebug].WriteLine(SettingLogger.LogLevel.Error, String.Format("[SettingData] Package encryption has failed. {0}", ex.Message)).Wait();
                            throw ex;
                        }
                        return File.ReadAllBytes(edpkFile.FullName);
                    }
                }
            }

        }
    }
}
