/*
 * Runs tasks on thread-pool threads while keeping at most a set number of them busy at once.
 * Queuing appends to a shared linked list; if fewer workers are active than the limit, the count
 * rises and a new worker starts. Each worker takes tasks from the front until the list is empty,
 * then lowers the count under the same lock. So a task queued at that moment is either picked up
 * or starts a fresh worker. Tasks may run inline only on a worker thread, so the limit also holds
 * for inlined work.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cryptography.Utilities;

namespace OneCommander
{
    public class LimitedConcurrencyLevelTaskScheduler : TaskScheduler
    {
        // Set while the current thread is working through the queue
        [ThreadStatic]
        private static bool threadIsProcessing;

        private readonly LinkedList<Task> pending = new LinkedList<Task>();
        private readonly int maxConcurrency;
        private int activeWorkers;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism)
        {
            // A limit below one is rejected, because no worker could ever start.
            if (maxDegreeOfParallelism < 1)
                throw new ArgumentOutOfRangeException(CryptoHelper.LookupString(9448));
            maxConcurrency = maxDegreeOfParallelism;
        }

        public sealed override int MaximumConcurrencyLevel
        {
            get { return maxConcurrency; }
        }

        protected sealed override void QueueTask(Task task)
        {
            lock (pending)
            {
                pending.AddLast(task);
                // With a limit of 2 and two workers active, a third task only waits in the list
                // until a worker reaches it.
                if (activeWorkers < maxConcurrency)
                {
                    activeWorkers++;
                    StartWorker();
                }
            }
        }

        private void StartWorker()
        {
            // UnsafeQueueUserWorkItem does not carry the caller's execution context onto the
            // worker thread.
            ThreadPool.UnsafeQueueUserWorkItem(ProcessPending, null);
        }

        private void ProcessPending(object state)
        {
            threadIsProcessing = true;
            try
            {
                while (true)
                {
                    Task next;
                    lock (pending)
                    {
                        if (pending.Count == 0)
                        {
                            // The decrement and exit happen inside the lock, so QueueTask never
                            // sees a stale count for a worker that is about to stop.
                            activeWorkers--;
                            break;
                        }
                        next = pending.First.Value;
                        pending.RemoveFirst();
                    }
                    // The task runs outside the lock, so other threads can queue or dequeue while
                    // it executes.
                    TryExecuteTask(next);
                }
            }
            finally
            {
                threadIsProcessing = false;
            }
        }

        protected sealed override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // Refusing on other threads keeps tasks off threads this scheduler does not count.
            if (!threadIsProcessing)
                return false;

            // An already queued task is run inline only if it can first be taken from the list, so
            // it cannot also run later on a worker.
            if (taskWasPreviouslyQueued)
                return TryDequeue(task) && TryExecuteTask(task);

            return TryExecuteTask(task);
        }

        protected sealed override bool TryDequeue(Task task)
        {
            lock (pending)
            {
                return pending.Remove(task);
            }
        }

        protected sealed override IEnumerable<Task> GetScheduledTasks()
        {
            bool lockTaken = false;
            try
            {
                // TryEnter does not wait; if the list is busy the method throws
                // NotSupportedException instead of blocking.
                Monitor.TryEnter(pending, ref lockTaken);
                if (lockTaken)
                    return pending;
                throw new NotSupportedException();
            }
            finally
            {
                if (lockTaken)
                    Monitor.Exit(pending);
            }
        }
    }
}
