/*
 * Reads settings from a device. Execute runs on the thread pool. It checks that the request file
 * exists, sends the file's bytes to the target device through SettingCommunicator, and returns the
 * response bytes in a ReadResult. The progress callback is called with Started, Sending and then
 * Finished on success. A missing file, a null response or any exception becomes an Error result
 * with a SettingErrorInfo, and cancellation becomes Canceled. On every exit, the session object
 * keyed by ReadID is removed and an end line is logged.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DeployLib
{
    public class SettingReadController
    {
        private DeviceProfile TargetDevice { get; }
        private string FilePath { get; }
        private ReadOptions ReadOptions { get; }

        public SettingReadController(DeviceProfile device, string file, ReadOptions options = null)
        {
            TargetDevice = device;
            FilePath = file;
            // With no options, a default ReadOptions is used, which also brings a newly generated
            // ReadID.
            ReadOptions = options ?? new ReadOptions();
        }

        public async Task<ReadResult> Execute(
            Action<ReadProgress> stateCallback,
            CancellationToken ct)
        {
            // The whole read runs inside Task.Run, so the callback and logging happen on a worker
            // thread, not on the caller's context.
            return await Task.Run(
                async () =>
                {
                    await WriteDebugLog(SettingLogger.LogLevel.Information, "**** Start Read ****")
                        .ConfigureAwait(false);

                    // This one list is shared by every ReadResult returned below, whether the
                    // outcome is Done, Error or Canceled.
                    var errors = new System.Collections.Generic.List<SettingErrorInfo>();

                    try
                    {
                        // The inner try turns exceptions into results. The outer finally then runs
                        // cleanup on every return path, including the early file-not-found return.
                        try
                        {
                            // A null callback throws here, and the generic catch below turns that
                            // into an Error result.
                            stateCallback(new ReadProgress(ReadProgress.StateType.Started));

                            // A missing file ends the read before Sending is reported, with
                            // FileNotFound carrying the path.
                            if (!File.Exists(FilePath))
                            {
                                await WriteDebugLog(
                                    SettingLogger.LogLevel.Trace,
                                    $"[File Check] {FilePath} is not found.").ConfigureAwait(false);
                                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.FileNotFound, FilePath));
                                return new ReadResult(ReadResult.ResultType.Error, null, errors);
                            }

                            // Checkpoint before any device traffic. Cancelling here gives Canceled
                            // without sending anything.
                            ct.ThrowIfCancellationRequested();

                            stateCallback(new ReadProgress(ReadProgress.StateType.Sending));

                            var data = File.ReadAllBytes(FilePath);

                            await WriteDebugLog(
                                SettingLogger.LogLevel.Trace,
                                "[Data Retrieve] Start data retrieving...").ConfigureAwait(false);
                            await WriteDebugLog(
                                SettingLogger.LogLevel.Information,
                                $"[Data Retrieve] Data.Length : {data.Length}").ConfigureAwait(false);

                            byte[] resp = null;
                            // Only the combination of secure mode and a device whose data port is
                            // supported is rejected. The NotSupportedException is caught below and
                            // becomes an Error whose message is the exception text. Every other
                            // case uses the plain retrieve.
                            if (ReadOptions.CommunicationMode == SettingCommunicationMode.SecureConnection
                                && await PhoenixPortController.IsDataPortSupported(TargetDevice).ConfigureAwait(false))
                            {
                                throw new NotSupportedException(
                                    "Sorry... Currently sucure port has not supported this request.");
                            }

                            // The communicator is constructed with 5 * 1000 and receives ct, so a
                            // cancellation during the transfer surfaces through the catch below.
                            var respBytes = await new SettingCommunicator(5 * 1000)
                                .Retrieve(TargetDevice, data, ct)
                                .ConfigureAwait(false);
                            resp = respBytes.Bytes;
                            // A null payload is treated as a transfer failure, not as an empty
                            // success.
                            if (resp is null)
                            {
                                await WriteDebugLog(
                                    SettingLogger.LogLevel.Trace,
                                    "[Data Retrieve] Data retrieve has failed.").ConfigureAwait(false);
                                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.TransferError, 
                                    "Communication Error"));
                                return new ReadResult(ReadResult.ResultType.Error, null, errors);
                            }

                            // A cancellation seen after the response arrived discards that
                            // response and reports Canceled.
                            ct.ThrowIfCancellationRequested();
                            stateCallback(new ReadProgress(ReadProgress.StateType.Finished));
                            await WriteDebugLog(SettingLogger.LogLevel.Information,
                                "Read has successfully completed.").ConfigureAwait(false);
                            return new ReadResult(ReadResult.ResultType.Done, resp, errors);
                        }
                        catch (OperationCanceledException oce)
                        {
                            await WriteDebugLog(
                                SettingLogger.LogLevel.Error,
                                $"[{oce.GetType()}] {oce.Message}").ConfigureAwait(false);
                            return new ReadResult(ReadResult.ResultType.Canceled, null, errors);
                        }
                        catch (Exception ex)
                        {
                            await WriteDebugLog(
                                SettingLogger.LogLevel.Error,
                                $"[{ex.GetType()}] {ex.Message}").ConfigureAwait(false);
                            errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, ex.Message));
                            return new ReadResult(ReadResult.ResultType.Error, null, errors);
                        }
                    }
                    finally
                    {
                        // Runs after every outcome, so the session entry keyed by ReadID is
                        // released even on errors and cancellation.
                        PhoenixSessionManager.Instance.RemoveSessionObject(ReadOptions.ReadID);
                        await WriteDebugLog(SettingLogger.LogLevel.Information, "**** End Read ****").ConfigureAwait(false);
                    }
                });
        }

        /// <summary>
        /// Logging is skipped entirely when no target device was given, because SettingDebugger is
        /// indexed by device.
        /// </summary>
        private async Task WriteDebugLog(SettingLogger.LogLevel level, string log)
        {
            if (!(TargetDevice is null))
            {
                await SettingDebugger.Instance[TargetDevice].WriteLine(level, log).ConfigureAwait(false);
            }
        }
    }
}
