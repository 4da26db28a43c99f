/*
 * Runs retrieve sessions for a list of SettingRetrieveProfile items on top of the shared
 * SettingCommander logic. Execute passes the profiles to ExecuteAsTasks. This class overrides
 * CreateExecutionTask, which starts one retrieve per profile, and CompleteExecutionTask, which
 * receives a profile paired with its finished task. Each retrieve gets RetrieveOptions holding the
 * logger and a fresh session recorder. Progress states are forwarded to RetrieveProcessing. On
 * completion the recorder, read back through the result's RequestedOptions, is written to the
 * logger, and RetrieveProcessed is raised with the RetrieveResult. The controller is reached only
 * through ISettingRetrieveController, built by a virtual factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DeployLib
{
    /// <summary>
    /// This is a commander class of retrieve setting operation.
    /// </summary>
    public class SettingRetrieveCommander : SettingCommander
    {
        #region members

        private static readonly string DEBUG_LOG_PREFIX = "Retrieve";

        #endregion members

        #region events

        /// <summary>
        /// Occurs while processing retrieve task.
        /// </summary>
        public event EventHandler<SettingRetrieveCommandProcessingEventArgs> RetrieveProcessing;

        /// <summary>
        /// Occurs when retrieve task completed.
        /// </summary>
        public event EventHandler<SettingRetrieveCommandProcessedEventArgs> RetrieveProcessed;
        #endregion events

        public class SettingRetrieveCommandProcessingEventArgs : SettingCommandEventArgs
        {
            /// <summary>
            /// Casts the stored state directly, so it throws InvalidCastException if the args were
            /// built with anything other than a RetrieveProgress.RetrieveState; CreateExecutionTask
            /// passes progress.State.
            /// </summary>
            public RetrieveProgress.RetrieveState State { get { return (RetrieveProgress.RetrieveState)CommandState; } }
            /// <summary>
            /// Initializes new instance of <see cref="SettingRetrieveCommandProcessingEventArgs"/> class.
            /// </summary>
            /// <param name="state">Command state.</param>
            public SettingRetrieveCommandProcessingEventArgs(object state) : base(state) { }

        }

        /// <summary>
        /// This class represents retrieve setting process event arguments.
        /// </summary>
        public class SettingRetrieveCommandProcessedEventArgs : SettingCommandEventArgs
        {
            /// <summary>
            /// DoneWithWarnings counts as success alongside Done, while Error and Canceled give
            /// false; because it reads Detail, it throws NullReferenceException when the state is
            /// not a RetrieveResult.
            /// </summary>
            public bool Success {
                get { return Detail.Result == RetrieveResult.ResultType.Done || Detail.Result == RetrieveResult.ResultType.DoneWithWarnings; }
            }

            /// <summary>
            /// Uses an as-cast, so it gives null rather than throwing when the state is not a
            /// RetrieveResult.
            /// </summary>
            public RetrieveResult Detail { get { return CommandState as RetrieveResult; } }

            /// <summary>
            /// Initializes new instance of <see cref="SettingRetrieveCommandProcessedEventArgs"/> class.
            /// </summary>
            /// <param name="state">Command state.</param>
            public SettingRetrieveCommandProcessedEventArgs(object state) : base(state) { }
            
        }

        #region constructor

        /// <summary>
        /// Initializes new instance of <see cref="SettingRetrieveCommander"/> class.
        /// </summary>
        public SettingRetrieveCommander() : base() { }

        #endregion constructor

        #region public methods

        /// <summary>
        /// execute Retrieve session against specified device and setting items in profiles.
        /// </summary>
        /// <param name="profiles">Target profiles.</param>
        /// <param name="cancelToken">Cancelation token.</param>
        public async Task Execute(List<SettingRetrieveProfile> profiles, CancellationToken cancelToken, string logFilePath)
        {
            // create SettingRetrieveProfile instance list with profile set to be processed.
            var modeProfiles = new List<SettingProfile>(profiles.ToArray());

            // execute by using common logic.
            await ExecuteAsTasks(modeProfiles, cancelToken, logFilePath).ConfigureAwait(false);
        }

        #endregion public methods

        #region protected methods

        /// <summary>
        /// create retrieve setting task. 
        /// </summary>
        /// <param name="profile">Target profile.</param>
        /// <param name="logger">Logger</param>
        /// <param name="cancelToken">cancel token.</param>
        protected override Task<object> CreateExecutionTask(SettingProfile profile, SettingLogger logger, CancellationToken cancelToken)
        {
            // The as-cast yields null for a profile of another type, and the lines below would
            // then throw NullReferenceException; profiles arriving through Execute are
            // SettingRetrieveProfile items.
            var retrieveProfile = profile as SettingRetrieveProfile;

            var retrieveOptions = new RetrieveOptions();
            // Null passwords become empty strings so the options never carry null; the setting
            // password maps to the source package and the device password to the retrieved
            // package.
            retrieveOptions.SourcePackagePassword = retrieveProfile.SettingPassword ?? String.Empty;
            retrieveOptions.RetrievedPackagePassword = retrieveProfile.DeviceInformation.DevicePassword ?? String.Empty;
            // OutputFile is optional; when it is null the null-conditional leaves the option null
            // instead of throwing.
            retrieveOptions.OutputFile = retrieveProfile.OutputFile?.FullName;
            retrieveOptions.Logger = logger;
            // A new recorder per profile keeps each session's lines apart; CompleteExecutionTask
            // reads it back through the result's RequestedOptions and writes it to the logger.
            retrieveOptions.Recorder = new SettingLogger.SessionRecorder();
            retrieveOptions.CommunicationMode = CommunicationMode;
            retrieveOptions.RetrieveID = profile.UniqueID.ToString();

            // Done before the controller is created, so the device's debugger is registered for
            // the whole retrieve.
            SettingDebugger.Instance.RegisterDebuggerForDevice(profile.DeviceInformation);

            // The settings file is optional and passes as null when absent; the controller's task
            // is returned as is, and its result object is what CompleteExecutionTask later casts
            // to RetrieveResult.
            return CreateSettingRetrieveController(retrieveProfile.DeviceInformation, retrieveProfile.SettingFile?.FullName, retrieveOptions).Execute((progress) =>
            {
                var state = progress.State;
                // States are recorded only while a RetrieveProcessing handler is attached, so with
                // no subscribers the recorder gets no State lines.
                if (RetrieveProcessing != null)
                {
                    retrieveOptions.Recorder.RecordLine(SettingLogger.LogLevel.Trace, "State: " + state);
                    // Profile is set on the args so a handler can tell which profile reported the
                    // state.
                    RetrieveProcessing(this, new SettingRetrieveCommandProcessingEventArgs(state) { Profile = profile });
                }
            }, cancelToken);
        }

        /// <summary>
        /// complete setting execution task. write execution log and set execution result.
        /// </summary>
        /// <param name="item">Task item.</param>
        protected override void CompleteExecutionTask(Tuple<SettingProfile, Task<object>> item)
        {
            // Result blocks until the task has finished; the as-cast expects a RetrieveResult, and
            // any other result object makes the next line throw NullReferenceException.
            var retrieveResult = item.Item2.Result as RetrieveResult;
            retrieveResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Information, "Result: " + retrieveResult.Result.ToString());

            // Only an Error result lists each error's type and message; every other result records
            // just the Result line.
            if (retrieveResult.Result == RetrieveResult.ResultType.Error)
            {
                retrieveResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, "errors:");
                retrieveResult.Errors.ForEach(e =>
                {
                    retrieveResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, "  type: " + e.Type.ToString() + ", message: " + e.Message);
                });
            }
            // Wait blocks so the device line is written before the recorder dump and before
            // RetrieveProcessed fires.
            retrieveResult.RequestedOptions.Logger.WriteLine(SettingLogger.LogLevel.Information, SettingUtils.MakeDeviceProfileString(item.Item1.DeviceInformation)).Wait();
            // The recorder's output level is set just before it is written out: Information for an
            // Error result and Trace for every other result.
            retrieveResult.RequestedOptions.Recorder.OutputLevel = retrieveResult.Result == RetrieveResult.ResultType.Error ? SettingLogger.LogLevel.Information : SettingLogger.LogLevel.Trace;
            retrieveResult.RequestedOptions.Logger.WriteObject(SettingLogger.LogLevel.Information, retrieveResult.RequestedOptions.Recorder).Wait();

            // Raised last, after all logging, with the raw task result, so Detail and Success read
            // the same RetrieveResult that was logged.
            if (RetrieveProcessed != null)
            {
                RetrieveProcessed(this, new SettingRetrieveCommandProcessedEventArgs(item.Item2.Result) { Profile = item.Item1 });
            }
        }

        #endregion protected methods

        #region protected methods
       
        /// <summary>
        /// Being protected virtual, a derived class can override this factory to return another
        /// ISettingRetrieveController; the default wraps the real SettingRetrieveController.
        /// </summary>
        protected virtual ISettingRetrieveController CreateSettingRetrieveController(DeviceProfile devProf, string settingFile, RetrieveOptions options)
        {
            return new SettingRetrieveControllerWrapper(devProf, settingFile, options);
        }

        /// <summary>
        /// Adapts SettingRetrieveController to ISettingRetrieveController, handing back its awaited
        /// result as object.
        /// </summary>
        private class SettingRetrieveControllerWrapper : ISettingRetrieveController
        {
            private SettingRetrieveController _controller;

            public SettingRetrieveControllerWrapper(DeviceProfile device, string settingFile, RetrieveOptions options)
            {
                this._controller = new SettingRetrieveController(device, settingFile, options);
            }

            public async Task<object> Execute(Action<RetrieveProgress> callback, CancellationToken token)
            {
                return await this._controller.Execute(callback, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Simulates a retrieve without a device: it reports Started, Converting, Retrieving and
        /// Finished with a pause before each of the last three, then returns a Done result carrying
        /// the given options.
        /// </summary>
        private class MockSettingRetrieveController : ISettingRetrieveController
        {
            private SettingProfile _profile;
            private RetrieveOptions _options;
            private int _randomWaitTime = 200;

            public MockSettingRetrieveController(SettingProfile profile, RetrieveOptions options)
            {
                this._profile = profile;
                this._options = options;
                // The generator is seeded with 500, so each instance draws the same pause, a value
                // from 100 to 999 ms, in place of the 200 default.
                this._randomWaitTime = new Random(500).Next(100, 1000);
            }

            public async Task<object> Execute(Action<RetrieveProgress> stateCallback, CancellationToken token)
            {
                try
                {
                    // Cancellation is checked only at the start of each wait, so a cancel during a
                    // delay surfaces at the next wait; Finished follows the last delay with no
                    // further check.
                    stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Started));
                    await WaitExecution(this._randomWaitTime, token);
                    stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Converting));
                    await WaitExecution(this._randomWaitTime, token);
                    stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Retrieving));
                    await WaitExecution(this._randomWaitTime, token);
                    stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Finished));

                    return new RetrieveResult(null, new SettingData((String) null), RetrieveResult.ResultType.Done, null, this._options);
                }
                catch (OperationCanceledException)
                {
                    // A cancel returns a Canceled result with an empty error list instead of
                    // letting the exception escape.
                    return new RetrieveResult(null, null, RetrieveResult.ResultType.Canceled, new List<SettingErrorInfo>(), this._options);
                }
                catch (Exception)
                {
                    return new RetrieveResult(null, null, RetrieveResult.ResultType.Canceled, new List<SettingErrorInfo>(), this._options);
                }
            }

            /// <summary>
            /// The token is checked before the delay only; Task.Delay is not given the token, so a
            /// started delay always runs its full length.
            /// </summary>
            private static async Task WaitExecution(int waitTime, CancellationToken token)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(waitTime);
            }
        }

        /// <summary>
        /// Execute returns Task&lt;object&gt; so both controllers fit the Task&lt;object&gt; that
        /// CreateExecutionTask must return.
        /// </summary>
        protected interface ISettingRetrieveController
        {
            Task<object> Execute(Action<RetrieveProgress> callback, CancellationToken token);
        }
        
        #endregion protected methods
    }
}
