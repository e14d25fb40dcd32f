/*
 * Covers two helpers used to track transfers: FixedSizedQueue's rolling speed samples and
 * averages, and a task scheduler that caps how many tasks run at once. The scheduler test holds
 * all six tasks on a gate so it can observe the peak number running.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OneCommander;
using Xunit;

namespace OneCommander.Tests
{
    public class QueueTests
    {
        [Fact]
        public void SpeedAverageRollsOverTheLastLimitSamples()
        {
            var speeds = new FixedSizedQueue { Limit = 3 };
            foreach (var sample in new double[] { 10, 20, 30, 40, 50 })
                speeds.Enqueue(sample);

            // Once past the limit of 3, the oldest samples 10 and 20 are dropped.
            Assert.Equal(new double[] { 30, 40, 50 }, speeds.pendingSpeeds.ToArray());
            // The current average is (30 + 40 + 50) / 3 = 40, while the total average covers all
            // five samples: 150 / 5 = 30.
            Assert.Equal(40, speeds.AverageSpeedNow);
            Assert.Equal(30, speeds.AverageSpeedTotal);

            speeds.Reset();
            Assert.Empty(speeds.pendingSpeeds);
            Assert.Equal(1, speeds.AverageSpeedTotal);
        }

        [Fact]
        public void SchedulerNeverRunsMoreTasksThanItsLimit()
        {
            // Raising the pool minimum lets a third task start at once if the scheduler would
            // allow it, so a breach shows within the test's wait.
            ThreadPool.SetMinThreads(8, 8);
            var scheduler = new LimitedConcurrencyLevelTaskScheduler(2);
            var factory = new TaskFactory(scheduler);
            var gate = new ManualResetEventSlim();
            int running = 0, most = 0, done = 0;
            var tasks = Enumerable.Range(0, 6).Select(_ => factory.StartNew(() =>
            {
                int now = Interlocked.Increment(ref running);
                // The lock keeps the read and update of the peak count from racing between tasks.
                lock (gate) most = System.Math.Max(most, now);
                // The timeout bounds the wait if the gate is never set, so the test cannot hang.
                gate.Wait(5000);
                Interlocked.Decrement(ref running);
                Interlocked.Increment(ref done);
            })).ToArray();

            SpinWait.SpinUntil(() => Volatile.Read(ref running) == 2, 5000);
            // The pause gives a third task time to start before the count of 2 is checked again.
            Thread.Sleep(200);
            Assert.Equal(2, Volatile.Read(ref running));
            gate.Set();
            Assert.True(Task.WaitAll(tasks, 5000));

            Assert.Equal(2, most);
            Assert.Equal(6, done);
        }
    }
}
