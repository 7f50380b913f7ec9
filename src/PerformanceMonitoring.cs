/*
 * Reads Windows performance counters: total processor usage from one cached counter, available
 * memory from a fresh counter on each call, and the process working set. The CPU reading compares
 * the stored previous sample with a new one, so each call reports usage since the previous call;
 * the first call only primes the counter. Startmonitoring and its timer callback print readings to
 * the console once a second until Enter is pressed. Both need myCounter to exist already.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace MelraBex
{
    public class PerformanceMonitoring
    {
        /// <summary>
        /// Created lazily by GetSystemCPUUsage and reused on every later call.
        /// </summary>
        private static PerformanceCounter myCounter;
        /// <summary>
        /// CounterSample.Calculate needs two samples of a rate counter; this one marks the start of
        /// the next interval.
        /// </summary>
        static CounterSample LastSample;
        static int ErrorCount;

        public PerformanceMonitoring()
        {
        }

        public static float GetSystemCPUUsage()
        {
            try
            {
                if (myCounter == null)
                {
                    myCounter = new PerformanceCounter();
                    myCounter.CategoryName = "Processor";
                    myCounter.CounterName = "% Processor Time";
                    myCounter.InstanceName = "_Total";

                    // The first NextValue of a rate counter returns 0, so the counter is primed
                    // and a baseline sample is stored before any real reading.
                    myCounter.NextValue();
                    LastSample = myCounter.NextSample();
                }

                float Value = myCounter.NextValue();
                CounterSample newsample = myCounter.NextSample();
                // Usage over the interval since the previous call; for example, calls ten seconds
                // apart give the average over those ten seconds.
                float result = CounterSample.Calculate(LastSample, newsample);

                LastSample = newsample;
                return result;
            }
            catch (Exception e)
            {
                // Only the first four failures are dumped, and none while ServerDebug is set.
                // Every failure returns 0.
                if (++ErrorCount < 5 && !DataProcessorsBase.ServerDebug)
                {
                    DataProcessorsBase.DumpError(e, new ProcessHandle((WebPageLib)null));
                }
            }
            return 0;
        }

        public static long GetAvailableMemory()
        {
            try
            {
                // A new counter is made per call. Its value is converted to whole bytes, and any
                // failure yields 0.
                using (PerformanceCounter MemCounter = new PerformanceCounter("Memory", "Available Bytes"))
                {
                    long Value = Convert.ToInt64(MemCounter.NextValue());
                    return Value;
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public static long GetMemoryUsage()
        {
            Process process = Process.GetCurrentProcess();
            return process.WorkingSet64;
        }

        /// <summary>
        /// NextValue is called on myCounter without a null check, so GetSystemCPUUsage must have
        /// created the counter before this runs.
        /// </summary>
        static void Startmonitoring()
        {
            myCounter.NextValue();
            LastSample = myCounter.NextSample();

            // Fires after one second and then every second on a thread-pool thread.
            Timer timer = new Timer(new TimerCallback(PerfCountTimerCallback), null, 1000, 1000);

            try
            {
                Console.WriteLine("Performance counter monitoring...");
                Console.WriteLine("Press Enter to quit.");
                Console.ReadLine();
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            finally
            {//Without setting 'finally', "Enter" will be caught as input of main thread, rather than by timer thread.
                timer.Dispose();
            }
        }

        //定时计算CPU使用率，每隔1秒计算一次
        static private void PerfCountTimerCallback(object state)
        {
            // LastSample is not updated here, so the second figure covers the whole time since the
            // baseline, not just the last second.
            float value = myCounter.NextValue();


            CounterSample newsample = myCounter.NextSample();
            float result = CounterSample.Calculate(LastSample, newsample);
            Console.WriteLine("{0}, {1}", value, result);
        }
    }
}
