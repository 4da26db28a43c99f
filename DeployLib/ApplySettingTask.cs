using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Norvirex.DataControl;

namespace DeployLib
{
    /// <summary>
    /// Applies a setting file to a device: Started, Validating, Converting, Transmitting, Applying. It works on a copy of
    /// the file; verification and reboot follow in the task of <see cref="CreateFinalizeApplyTask"/>.
    /// </summary>
    public class ApplySettingTask : SettingTask
    {
        private readonly string SettingFile;
        private readonly Action<ApplyProgress> StateCallback;
        private SettingData SettingData;
        private SettingCommunicationPort CommunicationPort;

        public ApplyResult Result { get; private set; }
        public int SendDataLength { get; private set; }
        public ApplyOptions ApplyOptions { get; private set; }

        /// <summary>The device must be given time before the applied settings are read back.</summary>
        public bool NeedWaitTime
        {
            get { return !this.ApplyOptions.SkipVerify; }
        }

        public ApplySettingTask(DeviceProfile device, string settingFile, ApplyOptions options, Action<ApplyProgress> stateCallback) : base(device)
        {
            this.SettingFile = settingFile;
            this.ApplyOptions = options;
            this.StateCallback = stateCallback ?? (progress => { });
        }

        protected override Task CreateAwaitableTaskImplementation(CancellationToken token)
        {
            return Task.Run(async () => this.Result = await this.Apply(token).ConfigureAwait(false));
        }

        private async Task<ApplyResult> Apply(CancellationToken token)
        {
            await WriteDebugLog(SettingLogger.LogLevel.Information, "**** Start Apply Task ****").ConfigureAwait(false);
            var errors = new List<SettingErrorInfo>();
            try
            {
                token.ThrowIfCancellationRequested();
                this.StateCallback(new ApplyProgress(ApplyProgress.ApplyState.Started));

                var convertOptions = this.ApplyOptions.ConvertOptions;
                convertOptions.ForcePjl = this.ApplyOptions.ForcePjl;
                convertOptions.ForceNative = this.ApplyOptions.ForceNative;
                convertOptions.ForDeviceWithRtc = this.Device.HasRtc != false;

                // the user's file is never touched: everything works on a copy
                var file = this.SettingFile;
                if (File.Exists(file))
                {
                    var workDir = Directory.CreateDirectory(SettingUtils.GetWorkDirectoryName());
                    file = Path.Combine(workDir.FullName, Path.GetFileName(this.SettingFile));
                    File.Copy(this.SettingFile, file);
                }
                this.SettingData = new SettingData { DeviceForDebug = this.Device };
                this.SettingData.SetFilePath(file, ref errors, this.ApplyOptions.SourcePackagePassword, this.ApplyOptions.ExtraSetting);
                this.SettingData.PackageEncryptPassword = this.Device.DevicePassword;
                if (errors.Count > 0)
                {
                    return new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                }

                if (!this.ApplyOptions.SkipValidate)
                {
                    this.StateCallback(new ApplyProgress(ApplyProgress.ApplyState.Validating));
                    if (convertOptions.Schema != null && !SettingInputValidator.IsValid(this.SettingData, convertOptions.Schema, ref errors))
                    {
                        return new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                    }
                }

                token.ThrowIfCancellationRequested();
                this.StateCallback(new ApplyProgress(ApplyProgress.ApplyState.Converting));
                SettingConverter converter;
                (converter, this.CommunicationPort) = await SettingUtils.CreateConverter(this.Device, convertOptions, this.SettingData.Type, this.ApplyOptions.CommunicationMode).ConfigureAwait(false);
                this.SettingData.Converter = converter;
                var data = this.SettingData.GenerateApplyData(this.CommunicationPort, ref errors);
                if (data == null || errors.Count > 0)
                {
                    return new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                }
                this.SendDataLength = data.Length;

                token.ThrowIfCancellationRequested();
                this.StateCallback(new ApplyProgress(ApplyProgress.ApplyState.Transmitting));
                if (this.CommunicationPort == SettingCommunicationPort.PhoenixSettingPort)
                {
                    var phoenix = await PhoenixPortController.CreatePhoenixPortController(this.ApplyOptions.ApplyID, this.Device).ConfigureAwait(false);
                    if (phoenix == null)
                    {
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.TransferError, "The Phoenix session could not be opened."));
                        return new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                    }
                    var applyData = new BrDPKSettingData { SettingData = new MemoryStream(data), SettingType = SettingUtils.GetDPKSettingType(this.SettingData) };
                    await phoenix.Controller.ExecuteApplySetting(phoenix.SessionObject, applyData).ConfigureAwait(false);
                    var status = await phoenix.Controller.ExecuteGetStatus(phoenix.SessionObject).ConfigureAwait(false);
                    if (!PhoenixPortController.CanProceed(status, ref errors))
                    {
                        return new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                    }
                }
                else if (await new SettingCommunicator((int)this.ApplyOptions.WaitMsec).Send(this.Device, data, token).ConfigureAwait(false) != 0)
                {
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.TransferError, "The setting data could not be sent to the device."));
                    return new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
                }

                this.StateCallback(new ApplyProgress(ApplyProgress.ApplyState.Applying));
                return new ApplyResult(ApplyResult.ResultType.Done, errors, this.ApplyOptions);
            }
            catch (OperationCanceledException)
            {
                return new ApplyResult(ApplyResult.ResultType.Canceled, errors, this.ApplyOptions);
            }
            catch (Exception e)
            {
                await WriteDebugLog(SettingLogger.LogLevel.Error, $"[{e.GetType()}] {e.Message}").ConfigureAwait(false);
                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, e.Message));
                return new ApplyResult(ApplyResult.ResultType.Error, errors, this.ApplyOptions);
            }
            finally
            {
                await WriteDebugLog(SettingLogger.LogLevel.Information, "**** End Apply Task ****").ConfigureAwait(false);
            }
        }

        /// <summary>The verification and reboot after this apply; waitForDeviceReady: it waits for the device itself first.</summary>
        public FinalizeApplyTask CreateFinalizeApplyTask(bool waitForDeviceReady)
        {
            return new WaitingFinalizeApplyTask(this.Device, this.SettingData, this.SendDataLength, this.ApplyOptions.SkipVerify,
                this.CommunicationPort, this.ApplyOptions, this.StateCallback, waitForDeviceReady);
        }

        private class WaitingFinalizeApplyTask : FinalizeApplyTask
        {
            private readonly bool WaitForDeviceReady;

            public WaitingFinalizeApplyTask(DeviceProfile device, SettingData data, int sendDataLength, bool skipVerify, SettingCommunicationPort port,
                    ApplyOptions options, Action<ApplyProgress> stateCallback, bool waitForDeviceReady)
                : base(device, data, sendDataLength, skipVerify, port, options, stateCallback)
            {
                this.WaitForDeviceReady = waitForDeviceReady;
            }

            protected override bool NeedToWaitForDeviceReady()
            {
                return this.WaitForDeviceReady;
            }
        }
    }
}
