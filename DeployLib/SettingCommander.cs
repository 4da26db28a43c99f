using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DeployLib
{
    public abstract class SettingCommander
    {
        public int ParallelExecutionCounts
        {
            get { return TaskExecutor.ParallelExecutionCounts; }
            set { TaskExecutor.ParallelExecutionCounts = value; }
        }
        public SettingCommunicationMode CommunicationMode { get; set; }


        protected ParallelTaskExecutor TaskExecutor { get; } = new ParallelTaskExecutor();


        protected SettingCommander()
        {
        }

        protected async Task ExecuteAsTasks(List<SettingProfile> profiles, CancellationToken cancelToken, String logFilePath)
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
            await logger.WriteLine(SettingLogger.LogLevel.Information, (this is SettingApplyCommander ? "Apply" : "Backup") + " Start").ConfigureAwait(false);


            int parallelProcessingLimits = ParallelExecutionCounts;

            using (var phoenixEx = new PhoenixSessionManager.PhoenixSessionManagerMaintainer(CommunicationMode))
            {
                var taskStack = new Stack<SettingProfile>(profiles);
                await Task.Run(() =>
                {
                    var taskQueue = new List<Tuple<SettingProfile, Task<object>>>();
                    while (taskStack.Count > 0 || taskQueue.Count > 0)
                    {
                        if (taskStack.Count > 0)
                        {
                            for (int i = taskQueue.Count; i < parallelProcessingLimits; i++)
                            {
                                var profile = taskStack.Pop();
                                var task = CreateExecutionTask(profile, logger, cancelToken);
                                taskQueue.Add(new Tuple<SettingProfile, Task<object>>(profile, task));
                                if (taskStack.Count == 0) break;
                            }
                        }

                        if (taskQueue.Count > 0)
                        {
                            var tasks = taskQueue.Select(e => e.Item2).ToArray();
                            var idx = Task.WaitAny(tasks);
                            if (idx >= 0)
                            {
                                var task = taskQueue[idx];
                                CompleteExecutionTask(task);
                                taskQueue.Remove(task);
                            }
                        }
                        else
                        {
                            Task.Delay(100).Wait();
                        }
                    }
                }).ConfigureAwait(false);
            }

            await logger.WriteLine(SettingLogger.LogLevel.Information, (this is SettingApplyCommander ? "Apply" : "Backup") + " End").ConfigureAwait(false);
        }


        protected abstract Task<object> CreateExecutionTask(SettingProfile setProf, SettingLogger logger, CancellationToken token);
        protected abstract void CompleteExecutionTask(Tuple<SettingProfile, Task<object>> task);

        public abstract class SettingCommandEventArgs : EventArgs
        {
            public SettingProfile Profile { get; set; }

            protected object CommandState { get; private set; }

            protected SettingCommandEventArgs(Object state)
            {
                CommandState = state;
            }
        }
    }
}
