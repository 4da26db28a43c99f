using Norvirex.DataControl;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DeployLib
{
    /// <summary>
    /// Reads the settings a query names from a device (Started, Converting, Retrieving, Finished): over the print port, or
    /// over Phoenix for native data; the result as a SettingData and, with OutputFile, as a .json, .dpk or .edpk file.
    /// </summary>
    public class SettingRetrieveController
    {
        private DeviceProfile TargetDevice;

        private String SettingFile;
        private RetrieveOptions RetrieveOptions;

        /// <summary>settingFile: the query (else RetrieveOptions.QueryFile, else every item of the schema)</summary>
        public SettingRetrieveController(DeviceProfile device, String settingFile, RetrieveOptions options)
        {
            this.TargetDevice = device;
            this.SettingFile = settingFile;
            this.RetrieveOptions = options ?? new RetrieveOptions();
        }

        public async Task<RetrieveResult> Execute(Action<RetrieveProgress> stateCallback, CancellationToken ct)
        {
            var errors = new List<SettingErrorInfo>();
            // the query is copied, as the converters rewrite the file they are given
            var workDir = Directory.CreateDirectory(SettingUtils.GetWorkDirectoryName());
            try
            {
                ct.ThrowIfCancellationRequested();
                stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Started));
                var convertOptions = this.RetrieveOptions.ConvertOptions;
                convertOptions.ForDeviceWithRtc = this.TargetDevice.HasRtc != false;

                var file = this.SettingFile ?? this.RetrieveOptions.QueryFile;
                if (file == null)
                {
                    file = CreateDefaultJsonFile(workDir.FullName, this.RetrieveOptions, this.TargetDevice);
                }
                else if (File.Exists(file))
                {
                    var copy = Path.Combine(workDir.FullName, Path.GetFileName(file));
                    File.Copy(file, copy);
                    file = copy;
                }
                var query = new SettingData { DeviceForDebug = this.TargetDevice, PackageEncryptPassword = this.RetrieveOptions.RetrievedPackagePassword };
                query.SetFilePath(file, ref errors, this.RetrieveOptions.SourcePackagePassword);
                if (errors.Count > 0)
                {
                    return new RetrieveResult(null, null, RetrieveResult.ResultType.Error, errors, this.RetrieveOptions);
                }

                stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Converting));
                var (converter, port) = await SettingUtils.CreateConverter(this.TargetDevice, convertOptions, query.Type, this.RetrieveOptions.CommunicationMode).ConfigureAwait(false);
                query.Converter = converter;
                var request = query.GenerateRetrieveRequestData(port, ref errors);
                if (request == null || errors.Count > 0)
                {
                    return new RetrieveResult(null, null, RetrieveResult.ResultType.Error, errors, this.RetrieveOptions);
                }

                ct.ThrowIfCancellationRequested();
                stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Retrieving));
                byte[] response = null;
                SettingData.DataType? dataType = null;
                if (port == SettingCommunicationPort.PhoenixSettingPort)
                {
                    var phoenix = await PhoenixPortController.CreatePhoenixPortController(this.RetrieveOptions.RetrieveID, this.TargetDevice).ConfigureAwait(false);
                    if (phoenix != null)
                    {
                        var retrieved = new MemoryStream();
                        var requestData = new BrDPKSettingData { SettingData = new MemoryStream(request), SettingType = SettingUtils.GetDPKSettingType(query) };
                        var type = await phoenix.Controller.ExecuteRetrieveSetting(phoenix.SessionObject, requestData, retrieved).ConfigureAwait(false);
                        dataType = type == BrDPKSettingType.JSON ? SettingData.DataType.PlainJson : type == BrDPKSettingType.DPK ? SettingData.DataType.Package : SettingData.DataType.EncryptedPackage;
                        response = retrieved.ToArray();
                    }
                }
                else
                {
                    var retrieved = await new SettingCommunicator((int)this.RetrieveOptions.WaitMsec).Retrieve(this.TargetDevice, request, ct, converter.ReadDataEndCheckFunc()).ConfigureAwait(false);
                    response = retrieved.Bytes;
                }
                if (response == null || !this.IsValidResponse(response))
                {
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.ReceiveError, "No valid response has been received from the device."));
                    return new RetrieveResult(response, null, RetrieveResult.ResultType.Error, errors, this.RetrieveOptions);
                }

                var content = converter.GetContentDataFromRetrievedData(response, port, ref errors, this.RetrieveOptions.RetrievedPackagePassword);
                var setting = content == null ? null : converter.AnalyzeAcquiredData(response, port, ref errors, this.RetrieveOptions.RetrievedPackagePassword, dataType);
                if (setting == null || errors.Count > 0)
                {
                    return new RetrieveResult(content, setting, RetrieveResult.ResultType.Error, errors, this.RetrieveOptions);
                }

                if (!String.IsNullOrEmpty(this.RetrieveOptions.OutputFile))
                {
                    this.WriteOutputFile(setting, workDir);
                }
                stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Finished));
                return new RetrieveResult(content, setting, RetrieveResult.ResultType.Done, errors, this.RetrieveOptions);
            }
            catch (OperationCanceledException)
            {
                return new RetrieveResult(null, null, RetrieveResult.ResultType.Canceled, errors, this.RetrieveOptions);
            }
            catch (Exception e)
            {
                await SettingDebugger.Instance[this.TargetDevice].WriteLine(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e.Message}").ConfigureAwait(false);
                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, e.Message));
                return new RetrieveResult(null, null, RetrieveResult.ResultType.Error, errors, this.RetrieveOptions);
            }
            finally
            {
                PhoenixSessionManager.Instance.RemoveSessionObject(this.RetrieveOptions.RetrieveID);
                workDir.Delete(true);
            }
        }

        /// <summary>The settings as the output file's kind: JSON, or a DPK holding it (an EDPK with RetrievedPackagePassword).</summary>
        private void WriteOutputFile(SettingData setting, DirectoryInfo workDir)
        {
            var output = new FileInfo(this.RetrieveOptions.OutputFile);
            var json = new FileInfo(Path.Combine(workDir.FullName, "setting.json"));
            File.WriteAllText(json.FullName, setting.ToJson());
            var outputType = SettingData.GetDataType(output.FullName);
            if (outputType != SettingData.DataType.Package && outputType != SettingData.DataType.EncryptedPackage)
            {
                json.CopyTo(output.FullName, true);
                return;
            }
            var encryptInfo = outputType == SettingData.DataType.EncryptedPackage ? new FilePackager.EncryptInfo { Password = this.RetrieveOptions.RetrievedPackagePassword } : null;
            new FilePackager(workDir).DPKArchive(new List<FileInfo> { json }, workDir, "output" + output.Extension, encryptInfo).Result.CopyTo(output.FullName, true);
        }

        private static string CreateDefaultJsonFile(string workingFolder, RetrieveOptions retrieveOptions, DeviceProfile device)
        {
            // 単にjsonかどうかだけで判定すれば良い（dpkはdpkのみ）
            var isJsonOutput = false;
            if (!String.IsNullOrEmpty(retrieveOptions.OutputFile))
            {
                var finfo = new FileInfo(retrieveOptions.OutputFile);
                isJsonOutput = finfo.Extension.ToLower().Contains("json");
            }

            var json = SettingUtils.CreateDefaultJson(retrieveOptions.ConvertOptions.Schema, retrieveOptions.SchemaRevision, device);

            // まず必ず一時jsonに書く
            string filename = Guid.NewGuid().ToString() + ".json";
            var file = new FileInfo(Path.Combine(workingFolder, filename));
            using (var outStream = file.Open(FileMode.OpenOrCreate))
            using (var sw = new StreamWriter(outStream))
            {
                sw.Write(json);
                sw.Flush();
            }

            // 実行結果がdpk/edpkでない場合はここで終了
            if (isJsonOutput)
            {
                return file.FullName;
            }

            // dpk/edpkの場合はここで格納して移動
            // なんかどっちかがfileを開いたままだとアーカイブ作成に失敗するため仕方なくGuid使用
            var dpkingFilename = Guid.NewGuid().ToString();
            {
                // dpkの作成はDLLを使う
                FilePackager.EncryptInfo encryptInfo = null;
                if (string.IsNullOrEmpty(retrieveOptions.SourcePackagePassword))
                {
                    dpkingFilename += ".dpk";
                }
                else
                {
                    dpkingFilename += ".edpk";
                    encryptInfo = new FilePackager.EncryptInfo();
                    encryptInfo.Password = retrieveOptions.SourcePackagePassword;
                }

                var workingDirectory = new DirectoryInfo(workingFolder);
                var packager = new FilePackager(workingDirectory);
                return packager.DPKArchive(new List<FileInfo> { file }, workingDirectory, dpkingFilename, encryptInfo).Result.FullName;
            }
        }

        private bool IsValidResponse(byte[] response)
        {
            if (response.Length < 4)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>設定情報取得の実行時オプションを管理するクラス</summary>
    public class RetrieveOptions
    {
        /// <summary>取得対象デバイスに対するパスワード</summary>
        public String SourcePackagePassword { get; set; }

        /// <summary>取得クエリのファイル</summary>
        public String QueryFile { get; set; }

        /// <summary>出力先のファイル</summary>
        public String OutputFile { get; set; }

        /// <summary>取得する設定情報へのパスワード</summary>
        public String RetrievedPackagePassword { get; set; }

        /// <summary>通信パス</summary>
        public SettingCommunicationMode CommunicationMode { get; set; }

        /// <summary>DPKになっているかどうか</summary>
        public Norvirex.DataControl.BrDPKStatus DPKStatus { get; set; }

        /// <summary>セッションを管理するsessionID</summary>
        public String RetrieveID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>Retry待ち時間</summary>
        public Int64 WaitMsec { get; set; } = 5000;

        /// <summary>ログ情報を格納するロガー</summary>
        public SettingLogger Logger { get; set; } = SettingLogger.Instance;

        /// <summary>通信記録保存オブジェクト</summary>
        public SettingLogger.SessionRecorder Recorder { get; set; }

        /// <summary>スキーマリビジョン</summary>
        public SchemaDefinition.RevisionNumber SchemaRevision { get; set; } = SchemaDefinition.RevisionNumber.Unchecked;

        /// <summary>変換オプション</summary>
        public ConvertOptions ConvertOptions { get; set; } = new ConvertOptions();

        /// <summary>HTTPSを強制するかどうか</summary>
        public bool ForceHttps { get; set; }
    }

    /// <summary>設定情報取得の進捗状態を管理するクラス</summary>
    public class RetrieveProgress
    {
        public RetrieveProgress(RetrieveState state)
        {
            State = state;
        }

        /// <summary>状態</summary>
        public RetrieveState State { get; private set; }

        /// <summary>Retrieveの状態数を取得する</summary>
        /// <returns>状態数</returns>
        public static int GetTotalStateNumber()
        {
            return RetrieveProgress.RetrieveState.GetNames(typeof(RetrieveProgress.RetrieveState)).Length;
        }

        /// <summary>状態を表す定数</summary>
        public enum RetrieveState
        {
            Started, //開始
            Converting, //変換中
            Retrieving, //デバイスから取得中
            Finished, //完了
        }
    }

    /// <summary>設定情報取得の結果を管理するクラス</summary>
    public class RetrieveResult
    {
        /// <summary>結果を表す定数</summary>
        public enum ResultType
        {
            Done, //問題なく成功した
            DoneWithWarnings, //警告はありつつも取得成功した
            Error, //エラー中止
            Canceled, //キャンセル中止
        }

        /// <summary>取得したEDPKデータ</summary>
        public byte[] Content { get; set; }

        /// <summary>取得した結果</summary>
        public ResultType Result { get; private set; }

        /// <summary>エラー情報リスト</summary>
        public List<SettingErrorInfo> Errors { get; private set; }

        /// <summary>SettingDataに変換された取得内容</summary>
        public SettingData Setting;

        /// <summary>リクエストの際に指定されたオプション</summary>
        public RetrieveOptions RequestedOptions { get; set; }

        /// <summary>
        /// データを抽出するコンストラクタ
        /// </summary>
        public RetrieveResult(byte[] content, SettingData setting, ResultType result, List<SettingErrorInfo> errors, RetrieveOptions options)
        {
            Content = content;
            Setting = setting;
            Result = result;
            Errors = errors;
            RequestedOptions = options;
        }
    }
}
