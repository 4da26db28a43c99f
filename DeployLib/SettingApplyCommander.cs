using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DeployLib
{
    public class SettingApplyCommander : SettingCommander
    {
        public class SettingApplyCommandProcessingEventArgs : SettingCommandEventArgs
        {
            public ApplyProgress.ApplyState State { get { return (ApplyProgress.ApplyState)CommandState; } }

            public SettingApplyCommandProcessingEventArgs(Object state) : base(state)
            {
            }
        }

        public class SettingApplyCommandProcessedEventArgs : SettingCommandEventArgs
        {
            public bool Success
            {
                get
                {
                    return Detail.Result == ApplyResult.ResultType.Done
                        || Detail.Result == ApplyResult.ResultType.DoneWithWarnings;
                }
            }
            public ApplyResult Detail { get { return CommandState as ApplyResult; } }

            public SettingApplyCommandProcessedEventArgs(Object state) : base(state)
            {
            }
        }


        private static readonly Int32 WaitTimeBase = 5000;
        private static readonly Int32 SettingProfileDivideCount = 100;

        public event EventHandler<SettingApplyCommandProcessingEventArgs> ApplyProcessing;
        public event EventHandler<SettingApplyCommandProcessedEventArgs> ApplyProcessed;

        public SettingApplyCommander()
        {
        }

        public async Task Execute(List<SettingProfile> profiles, CancellationToken cancelToken, String logFilePath, Boolean skipVerify = false)
        {
            var logFile = new System.IO.FileInfo(logFilePath);
            if (!logFile.Directory.Exists)
            {
                logFile.Directory.Create();
            }

            var logger = SettingLogger.CreatePartialLogger(new SettingLogger.LogOption()
            {
                Output = new SettingLogger.LogOutput() { Target = SettingLogger.OutputTarget.FILE, OutputFile = logFile.FullName },
                WithDateTime = true,
            }, false);
            await logger.WriteBaseInformation().ConfigureAwait(false);
            await logger.WriteLine(SettingLogger.LogLevel.Information, "Apply Start").ConfigureAwait(false);

            using (var phoenixEx = new PhoenixSessionManager.PhoenixSessionManagerMaintainer(CommunicationMode))
            using (var cts = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancelToken))
            {
                foreach (var list in System.Linq.EnumerableEx.Buffer(profiles, SettingProfileDivideCount))
                {
                    ExecuteImpl(list.ToList(), logger, skipVerify, cts);
                }
            }
        }

        private void ExecuteImpl(List<SettingProfile> profiles, SettingLogger logger, Boolean skipVerify, CancellationTokenSource cts)
        {
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // --- 各profileの適用タスクを実行、起動したタスクが完了するまで待つ
            var tasks = new Queue<ApplySettingTask>(profiles.Select(e => CreateSettingTask(e, logger, skipVerify)));

            var applyTasks = TaskExecutor.RunTasksInParallel(tasks, cts.Token);

            // --- 適用完了したタスクで、待機が必要なものがあるか調べる
            bool needWait = false;
            int maxSendDataLength = 0;
            int maxWaitTime = WaitTimeBase;

            // --- 適用の後処理
            var finalizeTasks = new Queue<FinalizeApplyTask>();

            foreach (var task in applyTasks)
            {
                var prof = profiles.Where(e => e.UniqueID.ToString().Equals(task.ApplyOptions.ApplyID, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

                if (task.Result.Result == ApplyResult.ResultType.Error
                    || task.Result.Result == ApplyResult.ResultType.Canceled)
                {
                    // 適用中にエラー、または中断
                    continue;
                }

                maxSendDataLength = Math.Max(maxSendDataLength, task.SendDataLength);
                maxWaitTime = Math.Max(maxWaitTime, (int)task.ApplyOptions.WaitMsec);

                var fTask = task.CreateFinalizeApplyTask(false);
                fTask.PostFunc = t => 
                {
                    CompleteSettingTask(prof, fTask.Result);
                };

                finalizeTasks.Enqueue(fTask);

                if (!needWait)
                {
                    needWait = task.NeedWaitTime;
                }
            }

            sw.Stop();

            // --- デバイス再起動待ち
            var waitTime = SettingUtils.CalculateWaitTimeForDeviceReady(maxSendDataLength, maxWaitTime);
            if (sw.ElapsedMilliseconds < waitTime && needWait)
            {
                cts.Token.WaitHandle.WaitOne(waitTime - (int)sw.ElapsedMilliseconds);
            }

            TaskExecutor.RunTasksInParallel(finalizeTasks, cts.Token);
        }


        private ApplySettingTask CreateSettingTask(SettingProfile profile, SettingLogger logger, Boolean skipVerify = false)
        {
            var options = new ApplyOptions();
            options.SourcePackagePassword = profile.SettingPassword ?? String.Empty;
            options.ExtraSetting = profile.ExtraSettings;
            options.Logger = logger;
            options.Recorder = new SettingLogger.SessionRecorder();
            options.CommunicationMode = this.CommunicationMode;
            options.SkipVerify = skipVerify;
            options.ConvertOptions.IgnorePjlError = false;
            options.ApplyID = profile.UniqueID.ToString();

            SettingDebugger.Instance.RegisterDebuggerForDevice(profile.DeviceInformation);

            var result = new ApplySettingTask(profile.DeviceInformation, profile.SettingFile?.FullName, options, progress =>
            {
                var state = progress.State;

                if (ApplyProcessing != null)
                {
                    options.Recorder.RecordLine(SettingLogger.LogLevel.Trace, "State: " + state);
                    ApplyProcessing.Invoke(this, new SettingApplyCommandProcessingEventArgs(state) { Profile = profile });
                }
            });

            result.PostFunc = t =>
            {
                if (result.Result.Result == ApplyResult.ResultType.Error
                    || result.Result.Result == ApplyResult.ResultType.Canceled)
                {
                    CompleteSettingTask(profile, result.Result);
                }
            };

            return result;
        }

        private void CompleteSettingTask(SettingProfile profile, ApplyResult applyResult)
        {
            PhoenixSessionManager.Instance.RemoveSessionObject(applyResult.RequestedOptions.ApplyID);

            applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Information, "Result: " + applyResult.Result);
            if (applyResult.Result == ApplyResult.ResultType.Error)
            {
                applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, "errors:");
                bool hasComparisonError = false;
                applyResult.Errors.ForEach(e =>
                {
                    applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error,
                        "  type: " + e.Type + ", message: " + e.Message);

                    if (e.Type == SettingErrorInfo.ErrorType.ComparisonError)
                    {
                        hasComparisonError = true;
                    }
                });

                // 比較エラーがある時だけ追加のエラーメッセージを出力
                if (hasComparisonError)
                {
                    applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error,
                        "If you get errors, please check if the item (value/format/range) in the setting file is supported by the target device.");
                }
            }

            applyResult.RequestedOptions.Logger.WriteLine(
                SettingLogger.LogLevel.Information, SettingUtils.MakeDeviceProfileString(profile.DeviceInformation)).Wait();

            var outputLevel = applyResult.Result == ApplyResult.ResultType.Error
                ? SettingLogger.LogLevel.Error : SettingLogger.LogLevel.Information;
            applyResult.RequestedOptions.Recorder.OutputLevel = outputLevel;
            applyResult.RequestedOptions.Logger.WriteObject(SettingLogger.LogLevel.Information, applyResult.RequestedOptions.Recorder).Wait();

            if (ApplyProcessed != null)
            {
                ApplyProcessed.Invoke(this, new SettingApplyCommandProcessedEventArgs(applyResult) { Profile = profile });
            }
        }

        protected override Task<object> CreateExecutionTask(SettingProfile profile, SettingLogger logger, CancellationToken cancelToken)
        {
            var options = new ApplyOptions();
            options.SourcePackagePassword = profile.SettingPassword ?? String.Empty;
            options.Logger = logger;
            options.Recorder = new SettingLogger.SessionRecorder();
            options.CommunicationMode = this.CommunicationMode;
            options.ConvertOptions.IgnorePjlError = false;

            SettingDebugger.Instance.RegisterDebuggerForDevice(profile.DeviceInformation);

            var sac = CreateSettingApplyController(profile.DeviceInformation, profile.SettingFile?.FullName, options);
            return sac.Execute(progress =>
            {
                var state = progress.State;

                if (ApplyProcessing != null)
                {
                    options.Recorder.RecordLine(SettingLogger.LogLevel.Trace, "State: " + state);
                    ApplyProcessing.Invoke(this, new SettingApplyCommandProcessingEventArgs(state) { Profile = profile });
                }
            }, cancelToken);
        }

        protected override void CompleteExecutionTask(Tuple<SettingProfile, Task<object>> item)
        {
            if (ApplyProcessed != null)
            {
                var applyResult = item.Item2.Result as ApplyResult;
                applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Information, "Result: " + applyResult.Result);
                if (applyResult.Result == ApplyResult.ResultType.Error)
                {
                    applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, "errors:");
                    bool hasComparisonError = false;
                    applyResult.Errors.ForEach(e =>
                    {
                        applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error,
                            "  type: " + e.Type + ", message: " + e.Message);

                        if (e.Type == SettingErrorInfo.ErrorType.ComparisonError)
                        {
                            hasComparisonError = true;
                        }
                    });

                    // 比較エラーがある時だけ追加のエラーメッセージを出力
                    if (hasComparisonError)
                    {
                        applyResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error,
                            "If you get errors, please check if the item (value/format/range) in the setting file is supported by the target device.");
                    }
                }

                applyResult.RequestedOptions.Logger.WriteLine(
                    SettingLogger.LogLevel.Information, SettingUtils.MakeDeviceProfileString(item.Item1.DeviceInformation)).Wait();

                var outputLevel = applyResult.Result == ApplyResult.ResultType.Error
                    ? SettingLogger.LogLevel.Error : SettingLogger.LogLevel.Information;
                applyResult.RequestedOptions.Recorder.OutputLevel = outputLevel;
                applyResult.RequestedOptions.Logger.WriteObject(SettingLogger.LogLevel.Information, applyResult.RequestedOptions.Recorder).Wait();

                ApplyProcessed.Invoke(this, new SettingApplyCommandProcessedEventArgs(item.Item2.Result) { Profile = item.Item1 });
            }
        }

        protected virtual ISettingApplyController CreateSettingApplyController(DeviceProfile devProf, string settingFile, ApplyOptions options)
        {
            return new SettingApplyControllerWrapper(devProf, settingFile, options);
        }

        protected interface ISettingApplyController
        {
            Task<object> Execute(Action<ApplyProgress> callback, CancellationToken token);
        }

        private class SettingApplyControllerWrapper : ISettingApplyController
        {
            private SettingApplyController _controller;

            public SettingApplyControllerWrapper(DeviceProfile device, string settingFile, ApplyOptions options)
            {
                _controller = new SettingApplyController(device, settingFile, options);
            }

            public async Task<object> Execute(Action<ApplyProgress> callback, CancellationToken token)
            {
                return await _controller.Execute(callback, token).ConfigureAwait(false);
            }
        }

        private class MockSettingApplyController : ISettingApplyController
        {
            private SettingProfile _profile;
            private ApplyOptions _options;
            private int _randomWaitTime = 200;

            public MockSettingApplyController(SettingProfile profile, ApplyOptions options)
            {
                _profile = profile;
                _options = options;

                _randomWaitTime = new Random(500).Next(100, 1000);
            }

            public async Task<object> Execute(Action<ApplyProgress> stateCallback, CancellationToken token)
            {
                try
                {

                    stateCallback.Invoke(new ApplyProgress(ApplyProgress.ApplyState.Started));
                    await WaitExecution(_randomWaitTime, token);

                    stateCallback.Invoke(new ApplyProgress(ApplyProgress.ApplyState.Validating));
                    await WaitExecution(_randomWaitTime, token);

                    stateCallback.Invoke(new ApplyProgress(ApplyProgress.ApplyState.Converting));
                    await WaitExecution(_randomWaitTime, token);

                    stateCallback.Invoke(new ApplyProgress(ApplyProgress.ApplyState.Transmitting));
                    await WaitExecution(_randomWaitTime, token);

                    stateCallback.Invoke(new ApplyProgress(ApplyProgress.ApplyState.Applying));
                    await WaitExecution(_randomWaitTime, token);

                    stateCallback.Invoke(new ApplyProgress(ApplyProgress.ApplyState.Comparing));
                    await WaitExecution(_randomWaitTime, token);

                    stateCallback.Invoke(new ApplyProgress(ApplyProgress.ApplyState.Finished));

                    return new ApplyResult(ApplyResult.ResultType.Done, null, _options);
                }
                catch (OperationCanceledException)
                {
                    return new ApplyResult(ApplyResult.ResultType.Canceled, new List<SettingErrorInfo>(), _options);
                }
                catch (Exception)
                {
                    return new ApplyResult(ApplyResult.ResultType.Error, new List<SettingErrorInfo>(), _options);
                }
            }

            private static async Task WaitExecution(int waitTime, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(waitTime);
            }
        }
    }
}
