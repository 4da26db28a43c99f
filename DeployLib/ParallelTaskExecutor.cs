using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DeployLib
{
    /// <summary>Runs setting tasks, at most ParallelExecutionCounts at once.</summary>
    public class ParallelTaskExecutor
    {
        public int ParallelExecutionCounts { get; set; } = 1;

        /// <summary>Runs every task of the queue and returns them when all have finished, in the order they finished.</summary>
        public IEnumerable<T> RunTasksInParallel<T>(Queue<T> tasks, CancellationToken token) where T : SettingTask
        {
            var finished = new List<T>();
            var running = new List<KeyValuePair<T, Task>>();
            while (tasks.Count > 0 || running.Count > 0)
            {
                while (tasks.Count > 0 && running.Count < System.Math.Max(1, this.ParallelExecutionCounts))
                {
                    var task = tasks.Dequeue();
                    running.Add(new KeyValuePair<T, Task>(task, task.CreateAwaitableTask(token)));
                }
                var index = Task.WaitAny(running.Select(e => e.Value).ToArray());
                finished.Add(running[index].Key);
                running.RemoveAt(index);
            }
            return finished;
        }
    }
}
