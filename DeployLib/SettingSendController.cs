/*
 * Sends one settings package file to one device and turns every outcome into a SendResult instead
 * of an exception. Execute runs on a thread-pool task. It reports Started, checks that the file
 * exists, reports Sending, reads the bytes and transfers them with a SettingCommunicator, then
 * reports Finished on success. A missing file or a failed transfer gives Error with a matching
 * error entry, a cancel gives Canceled, and any other exception gives Error carrying its message.
 * Debug lines go to the device's SettingDebugger entry. The session object keyed by SendID is
 * removed however the send ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DeployLib
{
    /// <summary>
    /// This class supports immediate setting execution. <see cref="SettingSendController"/> does not maintain queuing
    /// logic, it sends setting package to device immediately.
    /// <see cref="SettingSendController"/> allows send one target setting package (device unspecified) on its one instance.
    /// </summary>
    public class SettingSendController
    {
        #region fields

        /// <summary>
        /// A device to send setting package
        /// </summary>
        private DeviceProfile TargetDevice;

        /// <summary>
        /// A file path of target setting package
        /// </summary>
        private string FilePath;

        /// <summary>
        /// A send options
        /// </summary>
        private SendOptions SendOptions;

        #endregion fields

        #region constructor

        /// <summary>
        /// Initialize the new instance of the <see cref="SettingSendController"/> class.
        /// </summary>
        /// <param name="device">A device to send setting package</param>
        /// <param name="file">A file path of target setting package</param>
        /// <param name="options">A send options</param>
        public SettingSendController(DeviceProfile device, string file, SendOptions options = null)
        {
            // The device and path are not checked here; the path is checked only when Execute
            // runs.
            this.TargetDevice = device;
            this.FilePath = file;
            // Without options, a new SendOptions is used, which gets a fresh GUID SendID and the
            // default CommunicationMode.
            this.SendOptions = options ?? new SendOptions();
        }

        #endregion constructor

        #region public methods

        /// <summary>
        /// Execute a send process
        /// </summary>
        public async Task<SendResult> Execute(Action<SendProgress> stateCallback, CancellationToken ct)
        {
            // Task.Run puts the work, including the blocking file read and the blocking Result
            // wait below, on a thread-pool thread.
            return await Task.Run(async () =>
            {
                var errors = new List<SettingErrorInfo>();
                SendResult sendResult = null;

                // The outer try/finally wraps the inner try that produces the result, so cleanup
                // and the End log run after every outcome, including the return.
                try
                {
                    try
                    {
                        await WriteDebugLog(SettingLogger.LogLevel.Information, "**** Start Send ****").ConfigureAwait(false);

                        // Started is reported before the file check, so a missing file still
                        // yields Started followed by an Error result with no Finished.
                        stateCallback(new SendProgress(SendProgress.StateType.Started));

                        var setting = new SettingData((String)null);

                        // File.Exists returns false for a null or empty path too, so such a
                        // FilePath also ends as a FileNotFound error.
                        if (!File.Exists(this.FilePath))
                        {
                            await WriteDebugLog(SettingLogger.LogLevel.Trace, String.Format("[File Check] {0} is not found.", this.FilePath)).ConfigureAwait(false);
                            errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.FileNotFound, this.FilePath));

                            sendResult = new SendResult(SendResult.ResultType.Error, errors);
                        }
                        else
                        {
                            // Cancellation is checked once before reading; after this point a
                            // cancel is noticed only by the sender and by the check after a
                            // successful send.
                            ct.ThrowIfCancellationRequested();

                            stateCallback(new SendProgress(SendProgress.StateType.Sending));
                            var data = File.ReadAllBytes(this.FilePath);
                            await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Data Send] Start data sending...").ConfigureAwait(false);
                            await WriteDebugLog(SettingLogger.LogLevel.Information, String.Format("[Data Send] Data.Length : {0}", data.Length)).ConfigureAwait(false);

                            // In SecureConnection mode, when the device supports the data port,
                            // the NotSupportedException thrown here is caught below and becomes an
                            // Error result with ErrorType.Other.
                            if (this.SendOptions.CommunicationMode == SettingCommunicationMode.SecureConnection && await PhoenixPortController.IsDataPortSupported(TargetDevice).ConfigureAwait(false))
                            {
                                throw new NotSupportedException("Sorry... Currently sucure port has not supported this request.");
                            }
                            else
                            {
#pragma warning disable CS0618
                                var sender = new SettingCommunicator(5000);
#pragma warning restore CS0618
                                // Result blocks this pool thread until the transfer ends; a
                                // negative return counts as failure and adds a TransferError,
                                // while zero or more counts as sent.
                                if (sender.Send(TargetDevice, data, ct).Result < 0)
                                {
                                    await WriteDebugLog(SettingLogger.LogLevel.Trace, "[Data Send] Data send has failed.").ConfigureAwait(false);
                                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.TransferError, "Communication Error"));

                                    sendResult = new SendResult(SendResult.ResultType.Error, errors);
                                }
                                else
                                {
                                    // A cancel arriving after a successful transfer still makes
                                    // the result Canceled and skips the Finished report, although
                                    // the data was already sent.
                                    ct.ThrowIfCancellationRequested();
                                    stateCallback(new SendProgress(SendProgress.StateType.Finished));
                                    await WriteDebugLog(SettingLogger.LogLevel.Information, "Send has successfully completed.").ConfigureAwait(false);
                                    sendResult = new SendResult(SendResult.ResultType.Done, errors);
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException e)
                    {
                        // A cancel is logged and returns Canceled with the errors gathered so far.
                        await WriteDebugLog(SettingLogger.LogLevel.Error, String.Format("[{0}] {1}", e.GetType(), e.Message)).ConfigureAwait(false);
                        sendResult = new SendResult(SendResult.ResultType.Canceled, errors);
                    }
                    catch (Exception e)
                    {
                        await WriteDebugLog(SettingLogger.LogLevel.Error, String.Format("[{0}] {1}", e.GetType(), e.Message)).ConfigureAwait(false);
                        // Any other exception, such as the NotSupportedException above or a failed
                        // file read, becomes an Error with ErrorType.Other and the exception
                        // message.
                        errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, e.Message));
                        sendResult = new SendResult(SendResult.ResultType.Error, errors);
                    }

                    return sendResult;
                }
                finally
                {
                    // Runs after the return value has been set, so the session object keyed by
                    // SendID is removed and End is logged for every result.
                    PhoenixSessionManager.Instance.RemoveSessionObject(SendOptions.SendID);
                    await WriteDebugLog(SettingLogger.LogLevel.Information, "**** End Send ****").ConfigureAwait(false);
                }
            });
        }

        #endregion public methods

        #region private methods

        private async Task WriteDebugLog(SettingLogger.LogLevel level, string log)
        {
            // Logging is skipped when no target device is set; otherwise the line goes to the
            // SettingDebugger entry indexed by that device.
            if (TargetDevice != null)
            {
                await SettingDebugger.Instance[TargetDevice].WriteLine(level, log).ConfigureAwait(false);
            }
        }

        #endregion private methods
    }
}
