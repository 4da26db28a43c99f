using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DeployLib
{
    /// <summary>デバイスへ設定情報適用の操作を担当するクラス</summary>
    public class SettingApplyController
    {
        private DeviceProfile TargetDevice;

        private String SettingFile;
        private ApplyOptions ApplyOptions;

        /// <summary>設定実行のコントローラ</summary>
        public SettingApplyController(DeviceProfile device, String settingFile, ApplyOptions applyOptions = null)
        {
            this.TargetDevice = device;
            this.SettingFile = settingFile;
            this.ApplyOptions = applyOptions ?? new ApplyOptions();
        }

        /// <summary>Applyのタスクを登録する</summary>
        public async Task<ApplyResult> Execute(Action<ApplyProgress> stateCallback, CancellationToken ct)
        {
            try
            {
                await this.WriteDebugLog(SettingLogger.LogLevel.Information, "**** Start Apply ****").ConfigureAwait(false);
                var errors = new List<SettingErrorInfo>();
                var applyTask = new ApplySettingTask(TargetDevice, SettingFile, ApplyOptions, stateCallback);
                await applyTask.CreateAwaitableTask(ct).ConfigureAwait(false);
                var ret = applyTask.Result;
                errors.AddRange(ret.Errors);

                if (ret.Result == ApplyResult.ResultType.Error || ret.Result == ApplyResult.ResultType.Canceled)
                {
                    return new ApplyResult(ret.Result, errors, ApplyOptions);
                }

                var finalizeTask = applyTask.CreateFinalizeApplyTask(true);
                await finalizeTask.CreateAwaitableTask(ct).ConfigureAwait(false);
                var finalizeRet = finalizeTask.Result;
                errors.AddRange(finalizeRet.Errors);
                if (finalizeRet.Result == ApplyResult.ResultType.Error || finalizeRet.Result == ApplyResult.ResultType.Canceled)
                {
                    return new ApplyResult(finalizeRet.Result, errors, ApplyOptions);
                }
                return new ApplyResult(ApplyResult.ResultType.Done, errors, ApplyOptions);
            }
            finally
            {
                await this.WriteDebugLog(SettingLogger.LogLevel.Information, "**** End Apply ****").ConfigureAwait(false);

                PhoenixSessionManager.Instance.RemoveSessionObject(this.ApplyOptions.ApplyID);
            }
        }

        private async Task WriteDebugLog(SettingLogger.LogLevel level, String log)
        {
            await SettingDebugger.Instance[TargetDevice].WriteLine(level, log).ConfigureAwait(false);
        }
    }
}
