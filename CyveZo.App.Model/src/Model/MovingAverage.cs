/*
 * Keeps the most recent ints in a bounded queue guarded by a lock, so AddValue, Reset and Average
 * can run on different threads; the average is rounded to a whole number.
 */
using System.Collections.Generic;
using System.Linq;

namespace Model
{
    /// <summary>
    /// Average of the last values added, over a window of fixed size; 0 while empty.
    /// </summary>
    public class MovingAverage
    {
        private readonly int size;
        private readonly Queue<int> values = new Queue<int>();

        public MovingAverage(int size)
        {
            this.size = size;
        }

        public int LatestValue { get; private set; }

        public int Average
        {
            get
            {
                lock (values)
                {
                    // The default rounding sends halves to the even neighbour: values 1 and 2 give
                    // 1.5 and so 2, values 2 and 3 give 2.5 and so 2 as well.
                    return values.Count == 0 ? 0 : (int)System.Math.Round(values.Average());
                }
            }
        }

        public void AddValue(int value)
        {
            lock (values)
            {
                values.Enqueue(value);
                // With size 3 holding 4, 6, 8, adding 10 drops 4 and the average becomes 8; with
                // size 0 the queue empties each time, so Average stays 0.
                while (values.Count > size)
                {
                    values.Dequeue();
                }
                LatestValue = value;
            }
        }

        public void Reset()
        {
            lock (values)
            {
                values.Clear();
                LatestValue = 0;
            }
        }

        public override string ToString()
        {
            return $"{Average} (latest {LatestValue}, window {size})";
        }
    }
}
