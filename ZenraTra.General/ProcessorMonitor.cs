using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace ZenraTra.General
{
    /// <summary>
    /// This class is used to monitor CPU utilization.  It is used externally
    /// to get suggested delay times that are adjusted based on the utilization.
    /// </summary>
    public class ProcessorMonitor
    {
        /// <summary>
        /// Threshold and tolerance are in percent CPU. The threshold is clamped to the range 10 to
        /// 90.
        /// </summary>
        public static readonly float fThreshholdDefault = 60;
        public static readonly float fThreshholdMinimum = 10;
        public static readonly float fThreshholdMaximum = 90;
        /// <summary>
        /// Each adjustment changes the current delay by this fraction of itself, so 0.3 turns 100ms
        /// into 130ms or 70ms.
        /// </summary>
        public static readonly float fThreshholdAdjustDefault = 0.3f;
        public static readonly float fThreshholdToleranceDefault = 5;

        /// <summary>
        /// The delay in ms is bounded by the limit and maximum constants. The default current delay
        /// starts at 10ms.
        /// </summary>
        public static readonly int cMsMinimumLimit = 1;
        public static readonly int cMsMinimumDefault = 10;
        public static readonly int cMsMinimumMaximum = 200;
        public static readonly int cMsMaximumDefault = 100;
        public static readonly int cMsMaximumLimit = 2000;
        /// <summary>
        /// Sentinel meaning "never polled", so the next Poll samples immediately.
        /// </summary>
        public static readonly DateTime dtVoid = new DateTime(1980, 1, 1);
        public static readonly TimeSpan tsPollCycleDefault = new TimeSpan(0, 0, 2);
        public static readonly TimeSpan tsPollCycleMax = new TimeSpan(0, 0, 20);
        public static readonly TimeSpan tsPollCycleMin = new TimeSpan(0, 0, 1);

        [XmlIgnore]
        public CPUUtilization Utilization = new CPUUtilization();

        private DateTime TimeLastPoll = DateTime.Now;
        private TimeSpan tsPollCycle = tsPollCycleDefault;
        private int cMsCurrent = cMsMinimumDefault;
        private int cMsMinimum = cMsMinimumDefault;
        private int cMsMaximum = cMsMaximumDefault;
        private float fThreshhold = fThreshholdDefault;
        private float fThreshholdAdjust = fThreshholdAdjustDefault;
        private float fThreshholdTolerance = fThreshholdToleranceDefault;

        // ---------------------------------------------------------  
        // PROPERTIES  
        // ---------------------------------------------------------  

        /// <summary>
        /// Percentage value for CPU utilization
        /// </summary>
        public float Threshhold
        {
            get { return fThreshhold; }
            set
            {
                fThreshhold = value;
                if (fThreshhold < fThreshholdMinimum)
                {
                    fThreshhold = fThreshholdMinimum;
                }
                else if (fThreshhold > fThreshholdMaximum)
                {
                    fThreshhold = fThreshholdMaximum;
                }
            }
        }

        /// <summary>
        /// Cycle at which we check for a change and maybe adjust
        /// </summary>
        [XmlIgnore]
        public TimeSpan PollCycle
        {
            get { return tsPollCycle; }
            set
            {
                tsPollCycle = value;
                if (tsPollCycle < tsPollCycleMin)
                {
                    tsPollCycle = tsPollCycleMin;
                }
                else if (tsPollCycle > tsPollCycleMax)
                {
                    tsPollCycle = tsPollCycleMax;
                }
            }
        }
 
        /// <summary>
        /// Maximum delay (Milliseconds)
        /// </summary>
        public int MaximumDelayMs
        {
            get { return cMsMaximum; }
            set
            {
                // Clamps to the limit first and then to not below the minimum, so the maximum
                // never drops under the minimum. Changing it recentres the current delay.
                cMsMaximum = value;
                if (cMsMaximum > cMsMaximumLimit)
                {
                    cMsMaximum = cMsMaximumLimit;
                }
                else if (cMsMaximum < cMsMinimum)
                {
                    cMsMaximum = cMsMinimum;
                }
                SetCurrentMidpoint();
            }
        }

        /// <summary>
        /// Minimum delay (Milliseconds)
        /// </summary>
        public int MinimumDelayMs
        {
            get { return cMsMinimum; }
            set
            {
                // Clamps to at least 1 and at most the current maximum. Because of that, set the
                // maximum before the minimum when raising both.
                cMsMinimum = value;
                if (cMsMinimum < cMsMinimumLimit)
                {
                    cMsMinimum = cMsMinimumLimit;
                }
                else if (cMsMinimum > cMsMaximum)
                {
                    cMsMinimum = cMsMaximum;
                }
                SetCurrentMidpoint();
            }
        }

        /// <summary>
        /// Current active delay (Milliseconds)
        /// </summary>
        public int CurrentDelayMs
        {
            get { return cMsCurrent; }
        }

        /// <summary>
        /// PollCycle in seconds for convenient property grid setting
        /// </summary>
        public int PollCycleSeconds
        {
            // Uses TimeSpan.Seconds, the seconds component, which is correct here only because
            // PollCycle never exceeds 20 seconds.
            get { return PollCycle.Seconds; }
            set { PollCycle = new TimeSpan(0, 0, value); }
        }

        /// <summary>
        /// Factor by which delay Ms will increase or decrease
        /// (Fraction of current value)
        /// </summary>
        public float ThreshholdAdjustment
        {
            get { return fThreshholdAdjust; }
            set
            {
                fThreshholdAdjust = value;
                if (fThreshholdAdjust > 2.0f)
                {
                    fThreshholdAdjust = 2.0f;
                }
                else if (fThreshholdAdjust < 0.1f)
                {
                    fThreshholdAdjust = 0.1f;
                }
            }
        }

        /// <summary>
        /// Factor by which threshhold must be altered to cause adjustment
        /// </summary>
        public float ThreshholdTolerance
        {
            get { return fThreshholdTolerance; }
            set
            {
                fThreshholdTolerance = value;
                if (fThreshholdTolerance > 25 )
                {
                    fThreshholdTolerance = 25;
                }
                else if (fThreshholdTolerance < 1)
                {
                    fThreshholdTolerance = 1;
                }
            }
        }

        /// <summary>
        /// Reset the current (non-Threshhold) settings to default state.
        /// </summary>
        public int Reset()
        {
            // Clears the averaging window, then takes one sample so that the counter's first
            // near-zero reading is consumed at reset time.
            Utilization.Reset();
            Utilization.Percentage();
            TimeLastPoll = dtVoid;
            SetCurrentMidpoint();

            Trace.WriteLine("ProcessMonitor: reset");

            return cMsCurrent;
        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public ProcessorMonitor() { }

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        public ProcessorMonitor(float fUtilizationThreshhold, TimeSpan tsPolling, int cMsMinDelay, int cMsMaxDelay)
            : this()
        {
            // Writes the fields directly, so the property clamps are skipped and the arguments are
            // stored as given.
            fThreshhold = fUtilizationThreshhold;
            tsPollCycle = tsPolling;
            cMsMaximum = cMsMaxDelay;
            cMsMinimum = cMsMinDelay;
            Reset();
        }

        /// <summary>
        /// Poll the CPU utilization against the threshhold with the designated 
        /// poll cycle.  If it's time to poll, the delay may be adjusted.  Call 
        /// this function at every opportunity with whatever appropriate 
        /// speed/quantization is used by the parent thread, etc.  The function 
        /// returns the suggested delay in ms that the caller should use in 
        /// delaying.
        /// </summary>
        public int Poll()
        {
            DateTime dtNow = DateTime.Now;
            TimeSpan tsSincePoll = dtNow - TimeLastPoll;

            // Check when we last polled to see if it's time to check CPU%

            if (tsSincePoll >= tsPollCycle || TimeLastPoll == dtVoid)
            {
                TimeLastPoll = dtNow;

                // Check if we're beyond threshhold, making adjustment up or down if needed.

                float fpct = Utilization.Percentage();

                bool bChange = false;
                // Adjusts only outside the dead band threshold ± tolerance. For example, with 60 ±
                // 5 the delay grows above 65% and shrinks below 55%.
                if (bChange = (fpct > fThreshhold + fThreshholdTolerance))
                {
                    // The int cast truncates, so with an adjustment of 0.3 a delay of 3ms
                    // decreases to 2 but never increases: 3 + 0.9 truncates back to 3.
                    cMsCurrent = (int)(cMsCurrent + cMsCurrent * fThreshholdAdjust);
                }
                else if (bChange = (fpct < fThreshhold - fThreshholdTolerance))
                {
                    cMsCurrent = (int)(cMsCurrent - cMsCurrent * fThreshholdAdjust);
                }

                // Impose the min/max boundaries
                if (bChange)
                {
                    // Clamping happens only when an adjustment occurred, so a delay left outside
                    // the bounds by direct field writes stays there until the next change.
                    if (cMsCurrent > cMsMaximum)
                    {
                        cMsCurrent = cMsMaximum;
                    }
                    if (cMsCurrent < cMsMinimum)
                    {
                        cMsCurrent = cMsMinimum;
                    }
                }

                Trace.WriteLine(string.Format("ProcessorMonitor: utilization {0:##0.00}%, current delay {1}ms",
                    fpct, cMsCurrent));
            }
            return cMsCurrent;
        }

        /// <summary>
        /// Set the current delay to the midpoint between minimum and maximum.
        /// </summary>
        private void SetCurrentMidpoint()
        {
            // Integer midpoint rounding down, for example min 10 and max 100 give 55.
            cMsCurrent = ((cMsMaximum - cMsMinimum) / 2) + cMsMinimum;
        }
    }
}
