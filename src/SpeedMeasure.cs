/*
 * Keeps a sliding window of up to 60 samples of bytes and elapsed time, and derives an average
 * rate in KiB per second from their sums, cached until the next sample. An Add that includes a
 * remaining size also computes a time forecast, which holds the previous shown value when the new
 * one is only slightly higher. ForecastRemainingTime counts that forecast down by the wall-clock
 * time since it was made. The value it shows becomes the baseline for the next damping decision,
 * so the damping depends on ForecastRemainingTime being called between samples.
 */
using System;
using System.Collections;

namespace TurboCharger
{
    class SpeedMeasure
    {
        /// <summary>
        /// When a 61st sample is added, the oldest one is dropped.
        /// </summary>
        const int MAX_MEASURES = 60;
        /// <summary>
        /// Number of seconds by which a new forecast may exceed the last shown one before it
        /// replaces it.
        /// </summary>
        const int TIME_MEASURE_WINDOW_IN_SECONDS = 10;

        bool SpeedUpdated = false;
        ArrayList Transmitted = new ArrayList();
        ArrayList Times = new ArrayList();
        double CalculatedSpeed = 0;

        TimeSpan LastForecast;
        /// <summary>
        /// MaxValue means no forecast has been shown yet, which disables the damping.
        /// </summary>
        TimeSpan LastForecastedRemaingTime = TimeSpan.MaxValue;
        /// <summary>
        /// MinValue means there is no valid forecast, and ForecastRemainingTime then returns an
        /// empty string.
        /// </summary>
        DateTime LastForecastTime = DateTime.MinValue;

        public SpeedMeasure()
        {
            Clear();
        }

        /// <summary>
        /// The two lists stay index-aligned. A new sample invalidates the cached speed and the
        /// forecast, so after a plain Add no forecast is shown until an Add that includes a
        /// remaining size.
        /// </summary>
        public void Add(long transmittedBytes, TimeSpan timeEllapsed)
        {
            Transmitted.Add(transmittedBytes);
            Times.Add(timeEllapsed);

            SpeedUpdated = false;
            if (Transmitted.Count > MAX_MEASURES)
            {
                Transmitted.RemoveAt(0);
                Times.RemoveAt(0);
            }

            LastForecastTime = DateTime.MinValue;
        }

        public void Add(long transmittedBytes, TimeSpan timeEllapsed, long remainingSize)
        {
            Add(transmittedBytes, timeEllapsed);

            CalculateRemainingTime(remainingSize);
        }

        public void Clear()
        {
            Transmitted.Clear();
            Times.Clear();
            SpeedUpdated = false;
            LastForecastTime = DateTime.MinValue;
            LastForecastedRemaingTime = TimeSpan.MaxValue;
        }

        /// <summary>
        /// Divides total bytes by total seconds rather than averaging the rate of each sample. For
        /// example, 10240 bytes in 1 s plus 0 bytes in 9 s gives 10 KiB / 10 s = 1 KiB/s. A zero
        /// total time gives 0.
        /// </summary>
        public double GetAverageSpeed()
        {

            if (SpeedUpdated == false)
            {
                SpeedUpdated = true;

                long TransmittedBytes = 0;
                double TransmittedSeconds = 0;

                for (int i = 0; i < Transmitted.Count; i++)
                {
                    TransmittedBytes += (long)Transmitted[i];
                    TimeSpan ts = (TimeSpan)Times[i];
                    TransmittedSeconds += ts.TotalSeconds;
                }

                if (TransmittedSeconds == 0)
                    CalculatedSpeed = 0;
                else
                    CalculatedSpeed = TransmittedBytes / 1024.0 / TransmittedSeconds;
            }

            return CalculatedSpeed;
        }

        private void CalculateRemainingTime(long remainingSize)
        {
            double AvgSpeed = GetAverageSpeed();
            // A zero speed would make the division infinite, so the forecast is invalidated
            // instead.
            if (AvgSpeed <= 0)
            {
                LastForecastTime = DateTime.MinValue;
                return;
            }

            // The integer division truncates: 1,048,576 bytes at 4 KiB/s gives 1024 / 4 = 256 s.
            int RemainingSeconds = (int)((long)remainingSize / 1024 / AvgSpeed);
            TimeSpan RemainingT = new TimeSpan(0, 0, RemainingSeconds);

            if (LastForecastedRemaingTime == TimeSpan.MaxValue)
                LastForecast = RemainingT;
            else
            {
                // If the last shown value was 100 s, a new 105 s keeps 100, while 115 s or 90 s
                // replaces it.
                if (RemainingT > LastForecastedRemaingTime &&
                    RemainingT.TotalSeconds < (LastForecastedRemaingTime.TotalSeconds + TIME_MEASURE_WINDOW_IN_SECONDS))
                {
                     // Nicht hin und her schwanken sondern länger standhalten
                    LastForecast = LastForecastedRemaingTime;
                }
                else
                    LastForecast = RemainingT;
            }

            LastForecastTime = DateTime.Now;
        }

        public string ForecastRemainingTime()
        {
            if (LastForecastTime == DateTime.MinValue)
                return "";

            // Counts the stored forecast down by the wall-clock time since it was calculated.
            TimeSpan RemainingT = LastForecast.Subtract(DateTime.Now.Subtract(LastForecastTime));

            // An expired forecast is not stored as the damping baseline.
            if (RemainingT.TotalSeconds <= 0)
                return "00:00:00";
            LastForecastedRemaingTime = RemainingT;

            // Removes the fractional seconds, so "00:04:15.3000000" becomes "00:04:15".
            string Result = RemainingT.ToString();
            int p = Result.LastIndexOf(".");
            if (p > 0)
                Result = Result.Substring(0, p);

            return Result;
        }

    }
}
