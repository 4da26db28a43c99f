/*
 * Runs the last stage of a settings apply on a background task: optionally reads the device
 * settings back and compares them with the applied data, decides whether the device needs a
 * reboot, requests one, and builds the ApplyResult. The constructor deep-copies the device
 * profile, and that copy is used for all device I/O and the debug dump. When the applied data
 * changes the admin password, verification uses the new password, and on the Phoenix port the
 * package file is re-encrypted with it first. A continuation then deletes the temporary work
 * folder that holds the settings file and publishes the result through Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;

namespace DeployLib
{
    /// <summary>
    /// Verifies and finishes an apply on one device, reporting progress through the callback passed
    /// to the constructor.
    /// </summary>
    public class FinalizeApplyTask : SettingTask
    {
        private SettingData SettingData = null;
        private Action<ApplyProgress> StateCallback = null;
        /// <summary>
        /// Byte count of the data already sent, used to scale the wait before verification.
        /// </summary>
        private int SendDataLength = 0;
        private bool _skipVerify;
        /// <summary>
        /// Passed unchanged into RetrieveOptions.DPKStatus for the read-back.
        /// </summary>
        private Norvirex.DataControl.BrDPKStatus _dpkStatus;
        private SettingCommunicationPort _communicationPort;
        /// <summary>
        /// Private deep copy of the device made at construction, so later changes to the caller's
        /// DeviceProfile do not reach this task.
        /// </summary>
        private DeviceProfile ClonedDevice;

        public ApplyResult Result { get; private set; }
        public bool RebootRequired { get; private set; }
        public ApplyOptions ApplyOptions { get; private set; }

        public FinalizeApplyTask(DeviceProfile device, SettingData data, int sendDataLength, bool skipVerify, SettingCommunicationPort port, ApplyOptions options,
                Action<ApplyProgress> stateCallback) : base(device)
        {
            this.SendDataLength = sendDataLength;
            this.SettingData = data;
            this.ApplyOptions = options;
            this.StateCallback = stateCallback;
            this._skipVerify = skipVerify;
            this._communicationPort = port;
            // CloneDevice needs DeviceProfile to be binary-serializable, so an unserializable
            // profile makes the constructor throw.
            this.ClonedDevice = this.CloneDevice(device);
        }

        protected override Task CreateAwaitableTaskImplementation(CancellationToken token)
        {
            // The inner lambda turns every outcome into an ApplyResult (Done, Error or Canceled),
            // and the ContinueWith stores it in Result after cleanup.
            return Task.Run(async () =>
                {
                    await WriteDebugLog(SettingLogger.LogLevel.Information, "**** Start Finalize Task ****").ConfigureAwait(false);
                    var errors = new List<SettingErrorInfo>();
                    try
                    {
                        try
                        {
                            // ------------▼Verify & Check Reboot------------
                            bool rebootRequired = this.SettingData.IsRebootRequired;
                            ApplyResult applyResult = null;
                            if (!this._skipVerify)
                            {
                                await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Verification] Start verifing...").ConfigureAwait(false);
                                // The base class returns false, so the wait runs only in
                                // subclasses that override NeedToWaitForDeviceReady.
                                if (this.NeedToWaitForDeviceReady())
                                {
                                    await WriteDebugLog(SettingLogger.LogLevel.Debug, $"[Verification] BaseWaitTime : {this.ApplyOptions.WaitMsec} ms").ConfigureAwait(false);
                                    // The helper gets the sent length and the base wait, and its
                                    // return value is logged as the time waited.
                                    var waitTime = SettingUtils.WaitAlongWithDataSize(SendDataLength, (int)this.ApplyOptions.WaitMsec);
                                    await WriteDebugLog(SettingLogger.LogLevel.Information, $"[Verification] {waitTime} (ms) has been waited to start.").ConfigureAwait(false);
                                }

                                // One read before retrieval takes in leftover echo data from the
                                // apply; an empty or null response is only logged and verification
                                // continues.
                                var response = await new SettingCommunicator((int)this.ApplyOptions.WaitMsec).Read(this.ClonedDevice, token).ConfigureAwait(false);

                                if (response == null || response.Length == 0)
                                {
                                    await WriteDebugLog(SettingLogger.LogLevel.Debug, "[Verification] Echo data which should be discarded could not be read. Retrieved data could contain echo data.").ConfigureAwait(false);
                                }

                                await WriteDebugLog(SettingLogger.LogLevel.Debug, $"[Verification] RetriveOption.SourcePackagePassword : " +
                                    $"{(!String.IsNullOrEmpty(this.ApplyOptions.SourcePackagePassword) ? "******" : "(null or empty)")}").ConfigureAwait(false);
                                await WriteDebugLog(SettingLogger.LogLevel.Debug, $"[Verification] RetriveOption.RetrievedPackagePassword : " +
                                    $"{(!String.IsNullOrEmpty(this.ClonedDevice.DevicePassword) ? "******" : "(null or empty)")}").ConfigureAwait(false);
                                await WriteDebugLog(SettingLogger.LogLevel.Debug, $"[Verification] RetriveOption.WaitMsec : {this.ApplyOptions.WaitMsec} ms").ConfigureAwait(false);

                                // Options for the read-back copy the apply settings; the password
                                // fields may be replaced below when the applied data carries a new
                                // admin password.
                                var retrieveOptions = new RetrieveOptions();
                                retrieveOptions.ConvertOptions = this.ApplyOptions.ConvertOptions;
                                retrieveOptions.Logger = this.ApplyOptions.Logger;
                                retrieveOptions.SourcePackagePassword = this.ApplyOptions.SourcePackagePassword;
                                retrieveOptions.RetrievedPackagePassword = this.ClonedDevice.DevicePassword ?? string.Empty;
                                retrieveOptions.WaitMsec = this.ApplyOptions.WaitMsec;
                                retrieveOptions.CommunicationMode = this.ApplyOptions.CommunicationMode;
                                retrieveOptions.DPKStatus = this._dpkStatus;
                                retrieveOptions.RetrieveID = ApplyOptions.ApplyID;

                                await WriteDebugLog(SettingLogger.LogLevel.Trace, $"[Verification] SettingData has password. " +
                                    $"RetriveOptions.RetrivePackagePassword is updated by it.").ConfigureAwait(false);

                                // An admin setting in the applied data means the device password
                                // was just changed, so the read-back has to use the new value.
                                if (SettingData.Settings.ContainsKey(DeployLib.SettingData.ADMIN_SETTING))
                                {
                                    // On the LPR port only the password for reading from the
                                    // device changes; the package file stays as it is.
                                    if (_communicationPort == SettingCommunicationPort.LprDefault)
                                    {
                                        retrieveOptions.RetrievedPackagePassword = SettingData.Settings[DeployLib.SettingData.ADMIN_SETTING] as string;
                                    }
                                    else if (_communicationPort == SettingCommunicationPort.PhoenixSettingPort)
                                    {
                                        // The old password is kept first because it is still
                                        // needed to decrypt the existing package before
                                        // PackageDecryptPassword is overwritten.
                                        string newPass = SettingData.Settings[DeployLib.SettingData.ADMIN_SETTING] as string;
                                        string oldPass = SettingData.PackageDecryptPassword;
                                        retrieveOptions.SourcePackagePassword = newPass;
                                        retrieveOptions.RetrievedPackagePassword = newPass;

                                        if (SettingData.Type == DeployLib.SettingData.DataType.EncryptedPackage)
                                        {
                                            // Creates the work directory if needed, because the
                                            // decrypted copy decrypt.dpk is written into it.
                                            var dir = new DirectoryInfo(SettingUtils.GetWorkDirectoryName());
                                            dir.Create();

                                            var packageFile = new FileInfo(SettingData.SettingFilePath);
                                            var decryptedPackage = new FileInfo(Path.Combine(dir.FullName, "decrypt.dpk"));
                                            var decryptInfo = new FilePackager.EncryptInfo();
                                            decryptInfo.Password = oldPass;
                                            // Wait() blocks until decryption ends, so the
                                            // encryption step below reads a complete decrypt.dpk;
                                            // a failure surfaces as an AggregateException in the
                                            // general catch.
                                            FilePackager.DecryptFile(packageFile, decryptedPackage, decryptInfo).Wait();

                                            var encryptTargetFile = new FileInfo(SettingData.SettingFilePath);
                                            var encryptInfo = new FilePackager.EncryptInfo();
                                            encryptInfo.Password = newPass;
                                            // Writes the result over the original settings file,
                                            // so the package on disk is now protected by the new
                                            // password that SourcePackagePassword holds.
                                            FilePackager.EncryptFile(decryptedPackage, encryptTargetFile, encryptInfo).Wait();
                                        }
                                        else if (SettingData.Type == DeployLib.SettingData.DataType.Package)
                                        {
                                            var dir = new DirectoryInfo(SettingUtils.GetWorkDirectoryName());
                                            dir.Create();

                                            var packageFile = new FileInfo(SettingData.SettingFilePath);
                                            var encryptTargetFile = new FileInfo(SettingData.SettingFilePath);
                                            var encryptInfo = new FilePackager.EncryptInfo();
                                            encryptInfo.Password = newPass;
                                            // A plain package is encrypted in place with the new
                                            // password so it matches the source password given to
                                            // the retrieve controller.
                                            FilePackager.EncryptFile(packageFile, encryptTargetFile, encryptInfo).Wait();
                                        }

                                        // Keeps SettingData's package passwords in step with the
                                        // re-encrypted file for any later use of this data.
                                        SettingData.PackageDecryptPassword = newPass;
                                        SettingData.PackageEncryptPassword = newPass;
                                    }
                                }

                                await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Verification] Call SettingRetrieveController.").ConfigureAwait(false);
                                // The controller reads SettingFilePath, which is why re-encryption
                                // must happen before this call.
                                var controller = new SettingRetrieveController(this.ClonedDevice, SettingData.SettingFilePath, retrieveOptions);
                                // Blocks on .Result; if the retrieve task is canceled or throws,
                                // it arrives as an AggregateException, is handled by the general
                                // catch and becomes an Error with Other entries rather than a
                                // Canceled result.
                                var retrieveResult = controller.Execute(async (RetrieveProgress progress) =>
                                    {
                                        await WriteLog(SettingLogger.LogLevel.Trace, $"Retrieve State: {progress.State}").ConfigureAwait(false);
                                    }, token).Result;
                                if (retrieveResult.Result == RetrieveResult.ResultType.Error)
                                {
                                    await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Verification] SettingRetriveController.Execute has failed").ConfigureAwait(false);
                                    foreach (var error in retrieveResult.Errors)
                                    {
                                        await WriteDebugLog(SettingLogger.LogLevel.Error, $"[Verification] Error : Type = {error.Type}, Message = {error.Message}").ConfigureAwait(false);
                                    }
                                    errors.AddRange(retrieveResult.Errors);

                                    // 指定されているエラー以外は初めからApplyを実施したと判断し、リトライを行わない
                                    foreach (var info in retrieveResult.Errors)
                                    {
                                        // If one listed error type is the only kind returned,
                                        // execution continues to comparison; the first error of
                                        // any other type returns Error at once, before any reboot
                                        // request.
                                        if (info.Type != SettingErrorInfo.ErrorType.InvalidDevice &&
                                            info.Type != SettingErrorInfo.ErrorType.FileNotFound &&
                                            info.Type != SettingErrorInfo.ErrorType.InvalidSettingFile &&
                                            info.Type != SettingErrorInfo.ErrorType.Other &&
                                            info.Type != SettingErrorInfo.ErrorType.InvalidSettingFile &&
                                            info.Type != SettingErrorInfo.ErrorType.TransferError)
                                        {
                                            return new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                                        }
                                    }
                                }

                                await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Verification] Complete").ConfigureAwait(false);
                                // DEBUG
                                if (retrieveResult.Setting != null)
                                {
                                    // Dumps the retrieved settings as JSON through
                                    // SettingDebugger, keyed by the cloned device.
                                    this.DumpData("result.json", retrieveResult.Setting.ToJson());
                                }

                                await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Comparing] Start result comparing").ConfigureAwait(false);

                                // A cancellation here throws OperationCanceledException, which the
                                // catch below turns into a Canceled result.
                                token.ThrowIfCancellationRequested();

                                // 比較開始の進捗値に
                                this.StateCallback(new ApplyProgress(ApplyProgress.ApplyState.Comparing));

                                if (retrieveResult.Setting != null)
                                {
                                    // Compares the applied settings with the read-back using the
                                    // PJL table and skipping the converter's NoVerifyPaths;
                                    // differences are appended to the shared errors list through
                                    // ref, after any retrieve errors.
                                    var compareResult = SettingComparator.CompareSettings(this.SettingData.Settings, retrieveResult.Setting.Settings,
                                            SettingPjlConvertHelper.LoadPjlTable(ApplyOptions.ConvertOptions), ref errors, SettingData.Converter.NoVerifyPaths);

                                    // 比較に失敗していたらエラー
                                    if (!compareResult.AreIdentical)
                                    {
                                        await WriteDebugLog(SettingLogger.LogLevel.Trace, $"[Comparing] Compared result is not same.").ConfigureAwait(false);
                                        foreach (var error in errors)
                                        {
                                            await WriteDebugLog(SettingLogger.LogLevel.Error, $"[Comparing] Error : Type = {error.Type}, Message = {error.Message}").ConfigureAwait(false);
                                        }

                                        await WriteLog(SettingLogger.LogLevel.Error, $"comparison error count: {errors.Count}");

                                        // applyResult is always null at this point in the verify
                                        // branch, so this builds an Error result from every error
                                        // collected so far.
                                        if (applyResult == null)
                                        {
                                            applyResult = new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                                        }
                                        else
                                        {
                                            applyResult.Errors.AddRange(errors);
                                        }
                                    }
                                }
                                else
                                {
                                    // No settings came back, so verification fails; errors may
                                    // hold only retrieve errors of the listed types, or be empty
                                    // if the retrieve reported none.
                                    applyResult = new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                                }

                                // 再起動を行う必要がある場合があるか
                                // ・P/Jは初期状態によっては不要
                                // ・Native形式は常に必ず
                                if (this.SettingData.Converter is SettingNativeConverter)
                                {
                                    // If the converter is neither native nor PJL, rebootRequired
                                    // keeps the value SettingData.IsRebootRequired gave it.
                                    rebootRequired = true;
                                }
                                else if (this.SettingData.Converter is SettingPjlConverter)
                                {
                                    // 再起動が必要かどうか（取得した設定情報で判定、取得できなかった時は設定データで判定）
                                    rebootRequired = retrieveResult.Setting?.IsRebootRequired ?? SettingUtils.IsDeviceRebootRequired(SettingData);
                                }

                                await WriteDebugLog(SettingLogger.LogLevel.Information, $"[Device Reboot] rebootRequired : {rebootRequired} (with retrieve result)").ConfigureAwait(false);

                                // Retrieveの場合での、再起動が必要な原因（Wn=On）は取得した設定情報をセッティングファイルに適用するときに反映される。
                                // 再度判定しなおす必要は無いが、明示的にnullにすることで、二重に再起動をしていないことを示す。
                                // 次にRetrieveが成功すれば正しい値で上書きされる
                                retrieveOptions = null;
                                retrieveResult = null;
                            }
                            else
                            {
                                // 比較は行わず、再起動が必要ならDeviceReboot
                                if (SettingData.Converter is SettingNativeConverter)
                                {
                                    // Same rule as the verify branch, but the PJL case can only be
                                    // judged from the applied data because nothing was read back.
                                    rebootRequired = true;
                                }
                                else if (SettingData.Converter is SettingPjlConverter)
                                {
                                    rebootRequired = SettingUtils.IsDeviceRebootRequired(SettingData);
                                }

                                await WriteDebugLog(SettingLogger.LogLevel.Information, $"[Device Reboot] rebootRequired : {rebootRequired} (with setting data)").ConfigureAwait(false);
                            }

                            // ------------▲Verify & Check Reboot------------

                            // ------------▼Reboot------------
                            if (rebootRequired)
                            {
                                await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Device Reboot] Start DeviceReboot requesting...").ConfigureAwait(false);

                                // 比較済みで再起動をしていない場合は再起動
                                var requestResult = SettingUtils.RequestDeviceReboot(this.ClonedDevice, token);

                                // リボートを行ったが、エラーになった場合はもう一度裏でapplyを実施しても上手く行く可能性があるので、TransferErrorを入れておく
                                if (!requestResult)
                                {
                                    await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Device Reboot] DeviceReboot request has failed").ConfigureAwait(false);
                                    // Recording it as TransferError marks the failure as one where
                                    // another apply may succeed.
                                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.TransferError, "Device reboot has failed."));

                                    // When verification passed, or was skipped, the reboot failure
                                    // alone makes the result an Error.
                                    if (applyResult == null)
                                    {
                                        applyResult = new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                                    }
                                    else if (applyResult.Errors != errors)
                                    {
                                        // The reference check skips the append when applyResult
                                        // already holds this same list instance, which would
                                        // otherwise add every entry twice.
                                        applyResult.Errors.AddRange(errors);
                                    }
                                }
                            }
                            // ------------▲Reboot------------

                            // 再起動の後に未完了で終了していたらDoneにする
                            if (applyResult == null)
                            {
                                await WriteDebugLog(SettingLogger.LogLevel.Information, "Apply has successfully completed.").ConfigureAwait(false);
                                // Done can still carry errors: for example, a retrieve that failed
                                // with only TransferError but still returned settings that
                                // compared identical leaves that TransferError in this list.
                                applyResult = new ApplyResult(ApplyResult.ResultType.Done, errors, this.ApplyOptions);
                            }

                            token.ThrowIfCancellationRequested();

                            // Finished is reported only on this normal path; the Canceled and
                            // Error returns below send no final progress.
                            this.StateCallback(new ApplyProgress(ApplyProgress.ApplyState.Finished));
                            return applyResult;
                        }
                        catch (OperationCanceledException e)
                        {
                            await WriteDebugLog(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e.Message}").ConfigureAwait(false);
                            // Errors collected before the cancellation are kept in the Canceled
                            // result.
                            return new ApplyResult(ApplyResult.ResultType.Canceled, errors, this.ApplyOptions);
                        }
                        catch (Exception e)
                        {
                            if (e is AggregateException)
                            {   // Taskのなかの例外が正常に読み取れないケースがあるので、その対策。
                                // Flatten unpacks nested AggregateExceptions, so each inner
                                // exception gets its own log line and its own Other error entry.
                                foreach (var err in (e as AggregateException).Flatten().InnerExceptions)
                                {
                                    await WriteDebugLog(SettingLogger.LogLevel.Error, $"[{err.GetType()}] {err.Message}").ConfigureAwait(false);
                                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, err.Message));
                                }
                            }
                            else
                            {
                                await WriteDebugLog(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e.Message}").ConfigureAwait(false);
                                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, e.Message));
                            }
                            // Any exception that is not a cancellation becomes an Error result
                            // with everything collected so far.
                            return new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                        }
                    }
                    finally
                    {
                        // Runs on every exit path, including the early return for errors outside
                        // the listed types.
                        await WriteDebugLog(SettingLogger.LogLevel.Information, "**** End Finalize Task ****").ConfigureAwait(false);
                    }
                }).ContinueWith((Task<ApplyResult> t) =>
                {
                    // 一時ファイルの削除
                    if (this.SettingData != null && this.SettingData.SettingFilePath != null)
                    {
                        // dir is the folder holding the settings file, and parent is the folder
                        // above it.
                        var dir = Directory.GetParent(SettingData.SettingFilePath);
                        var parent = Directory.GetParent(dir.FullName);
                        // Deletes only when the file sits one level under <temp>/WORKDIR_BASE, for
                        // example <temp>/WORKDIR_BASE/job1/x.dpk, which removes job1 and
                        // decrypt.dpk if it was written there; files kept elsewhere are never
                        // touched, and the path test is a plain string comparison.
                        if (Path.Combine(Path.GetTempPath(), SettingUtils.WORKDIR_BASE).Equals(parent.FullName))
                        {
                            dir.Delete(true);
                        }
                    }
                    // Result is set only after cleanup, so a caller that sees it set knows the
                    // work folder has already been handled.
                    this.Result = t.Result;
                });
        }

        /// <summary>
        /// Hook for subclasses; returning true makes verification wait, scaled by the sent data
        /// size, before reading from the device.
        /// </summary>
        protected virtual bool NeedToWaitForDeviceReady()
        {
            return false;
        }

        /// <summary>
        /// Network-direct communication skips the base class's delay handling entirely; every other
        /// mode defers to it.
        /// </summary>
        protected override async Task ResolveDelayCause()
        {
            if (this.ApplyOptions.CommunicationMode == SettingCommunicationMode.NetworkDirect)
            {
                return;
            }

            await base.ResolveDelayCause();
        }

        /// <summary>
        /// The Recorder takes precedence over the Logger; with neither set, the line is dropped.
        /// </summary>
        protected async Task WriteLog(SettingLogger.LogLevel level, string log)
        {
            if (this.ApplyOptions.Recorder != null)
            {
                this.ApplyOptions.Recorder.RecordLine(level, log);
            }
            else if (this.ApplyOptions.Logger != null)
            {
                await this.ApplyOptions.Logger.WriteLine(level, log).ConfigureAwait(false);
            }
        }

        private void DumpData(string fileName, string data)
        {
            SettingDebugger.Instance[ClonedDevice].DumpString(fileName, data);
        }

        /// <summary>
        /// Deep-copies the profile by a BinaryFormatter round trip through a memory stream, so the
        /// copy shares no object references with the original.
        /// </summary>
        public DeviceProfile CloneDevice(DeviceProfile device)
        {
            object objCopy = null;
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                bf.Serialize(ms, device);
                // The stream is rewound so Deserialize reads from the start of what was just
                // written.
                ms.Position = 0;
                objCopy = bf.Deserialize(ms);
            }
            return (DeviceProfile)objCopy;
        }
    }
}
