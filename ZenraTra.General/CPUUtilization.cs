using System.Collections.Generic;
using System.Diagnostics;

namespace ZenraTra.General
{
    /// <summary>
    /// Gets the CPU utilization for the system
    /// </summary>
    public class CPUUtilization
    {
        /// <summary>
        /// The reported percentage is the mean of up to this many recent samples.
        /// </summary>
        private static readonly int cPerfAvg = 5; // PerformanceCounters apparently need the NVT to warm up first
        private List<float> lstPerf = new List<float>(cPerfAvg);
        private PerformanceCounter cpuCounter = new PerformanceCounter();

        /// <summary>
        /// Create a new instance & initialize the PerformanceCounter
        /// </summary>
        public CPUUtilization()
        {
            cpuCounter.CategoryName = "Processor";
            cpuCounter.CounterName = "% Processor Time";
            cpuCounter.InstanceName = "_Total";
        }


        /// <summary>
        /// Gets the percentage of CPU utilization
        /// </summary>
        public float Percentage()
        {
            float fpct = -1;

            try
            {
                // The first NextValue on a new counter usually returns 0, so early averages read
                // low until the window fills.
                float fpRaw = cpuCounter.NextValue();
                lstPerf.Add(fpRaw);
                // Keeps only the newest cPerfAvg samples, so this is a sliding window of five.
                while (lstPerf.Count > cPerfAvg)
                {
                    lstPerf.RemoveAt(0);
                }

                float fTot = 0;
                foreach (float f in lstPerf)
                {
                    fTot += f;
                }

                // Count is at least 1 here because a sample was just added, so the division cannot
                // be by zero.
                fpct = fTot / (lstPerf.Count);
            }
            catch
            {
                // Any counter failure is reported as -1 instead of being thrown. Callers compare
                // it against thresholds as a very low utilization.
                fpct = -1;
            }
            return fpct;
        }

        public void Reset()
        {
            lstPerf.Clear();
        }
  
        /// <summary>
        /// Formatted utilization string
        /// </summary>
        public override string ToString()
        {
            // Takes a fresh sample, so calling ToString also moves the averaging window.
            float fPct = Percentage();
            return string.Format("{0:##0.00}%", fPct);
        }
    }
}
