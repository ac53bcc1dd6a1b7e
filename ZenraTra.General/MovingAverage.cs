using System;

namespace ZenraTra.General
{
    /// <summary>
    /// Maintain a moving average from a number of cycle values
    /// </summary>
    public class MovingAverage : RecentHeap<float>
    {
        /// <summary>
        /// Construct a moving average.
        /// </summary>
        /// <param name="cMax">Maximum number of past values</param>
        public MovingAverage(int cMax) : base(cMax) { }

        /// <summary>
        /// Default constructor.  Uses default maximum.
        /// </summary>
        public MovingAverage() { }

        /// <summary>
        /// Calculate the average from the past entries
        /// </summary>
        public float Average()
        {
            // Returns -1 for an empty buffer, so a genuine average of -1 cannot be distinguished
            // from empty.
            if (Range() == 0)
            {
                return -1.0f;
            }

            float fTot =0;
            foreach (float f in this)
            {
                fTot += f;
            }
            return fTot / Range();
        }
    }
}
