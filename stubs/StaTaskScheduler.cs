// Stand-in for System.Threading.Tasks.Schedulers.StaTaskScheduler, the scheduler that runs tasks on
// a fixed number of single-threaded-apartment threads (that package is not served here). Written
// from the program's calls only: a constructor with the thread count and ClearTasks.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace System.Threading.Tasks.Schedulers
{
    /// <summary>
    /// Runs the queued tasks, in order, on as many background STA threads as the constructor is
    /// given.
    /// </summary>
    public sealed class StaTaskScheduler : TaskScheduler
    {
        private readonly BlockingCollection<Task> tasks = new BlockingCollection<Task>();
        private readonly List<Thread> threads;

        public StaTaskScheduler(int numberOfThreads)
        {
            threads = Enumerable.Range(0, numberOfThreads).Select(i =>
            {
                var thread = new Thread(() =>
                {
                    foreach (Task task in tasks.GetConsumingEnumerable())
                    {
                        TryExecuteTask(task);
                    }
                });
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                return thread;
            }).ToList();
        }

        /// <summary>
        /// Drops the tasks still waiting; they never run. Tasks already running finish.
        /// </summary>
        public void ClearTasks()
        {
            while (tasks.TryTake(out _))
            {
            }
        }

        protected override void QueueTask(Task task)
        {
            tasks.Add(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return tasks.ToArray();
        }

        /// <summary>
        /// Inline only on this scheduler's own threads, so a task never runs outside an STA thread.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return threads.Contains(Thread.CurrentThread) && TryExecuteTask(task);
        }
    }
}
