using System;
using System.Threading;
using System.Threading.Tasks;

namespace DeployLib
{
    /// <summary>One step of a setting operation on one device, run by the controllers and the commanders.</summary>
    public abstract class SettingTask
    {
        protected DeviceProfile Device { get; private set; }

        /// <summary>Called with the finished task.</summary>
        public Action<Task> PostFunc { get; set; }

        protected SettingTask(DeviceProfile device)
        {
            this.Device = device;
        }

        public async Task CreateAwaitableTask(CancellationToken token)
        {
            await this.ResolveDelayCause().ConfigureAwait(false);
            var task = this.CreateAwaitableTaskImplementation(token);
            await task.ConfigureAwait(false);
            this.PostFunc?.Invoke(task);
        }

        protected abstract Task CreateAwaitableTaskImplementation(CancellationToken token);

        protected virtual Task ResolveDelayCause()
        {
            return Task.CompletedTask;
        }

        protected async Task WriteDebugLog(SettingLogger.LogLevel level, string log)
        {
            await SettingDebugger.Instance[this.Device].WriteLine(level, log).ConfigureAwait(false);
        }
    }
}
