/*
 * Keeps a sliding window of the last Limit speed samples (40 by default) and a running sum of
 * every sample since the last Reset, so it can report both a recent average and an overall
 * average.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
namespace OneCommander
{
    public class FixedSizedQueue
    {
        public ConcurrentQueue<double> pendingSpeeds;
        private double SpeedSumTotal = 0;
        private long cnt = 0; // counter for average speed calculation
        public int Limit;

        private double SpeedSumNow = 0;
        public void Enqueue(double obj)
        {
            pendingSpeeds.Enqueue(obj);
            // The sample is queued before the lock is taken. Inside the lock the oldest samples
            // are dropped until at most Limit remain, and each one is subtracted from SpeedSumNow.
            // With Limit 40, the 41st sample dequeues the first.
            lock (this)
            {
                double overflow;
                SpeedSumNow += obj;
                while (pendingSpeeds.Count > Limit && pendingSpeeds.TryDequeue(out overflow)) SpeedSumNow -= overflow;
                SpeedSumTotal += obj;
                cnt++;
            }
        }

        public double AverageSpeedNow
        {
            get
            {
                // With no samples this is 0.0 / 0, which is NaN for doubles.
                return SpeedSumNow / Enumerable.Count(pendingSpeeds);
            }
        }

        public void Reset()
        {
            double i;
            do
            {
            } while (pendingSpeeds.TryDequeue(out i));
            SpeedSumNow = 0;
            SpeedSumTotal = 0;
            cnt = 0; // counter for average speed calculation
        }

        public double AverageSpeedTotal
        {
            get
            {
                // Returns 1 instead of dividing by zero before any sample has arrived.
                if (cnt == 0) return 1;
                return (SpeedSumTotal / cnt);
            }
        }


        public FixedSizedQueue()
        {
            pendingSpeeds = new ConcurrentQueue<double>();
            Limit = 40;
        }

    }
}
