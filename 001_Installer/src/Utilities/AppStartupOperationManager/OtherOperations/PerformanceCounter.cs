using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using Installer.Core.Utilities.Logging;
using Process = System.Diagnostics.Process;

namespace Installer.Utilities.AppStartupOperationManager.OtherOperations
{
    /// <summary>
    /// Represents the app startup operation that is responsible for creating and running a benchmark
    /// test to the measure performance of the host system in relation to other systems.
    /// </summary>
    public class PerformanceCounter : IStartupOperation
    {
        private const int WarmUpIterations = 1000;

        private const int BenchTestIterations = 10000000;
        private static ArrayList? _benchList;

        /// <summary>
        /// Gets the benchmark test result.
        /// </summary>
        public static TimeSpan? BenchmarkTestResult { get; private set; }

        /// <inheritdoc/>
        public bool ShutdownAfterFailed =>
            false;

        /// <inheritdoc/>
        public bool Execute()
        {
            try
            {
                // Raised priority reduces scheduler noise in the timing; it is not restored
                // afterwards.
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;
                Thread.CurrentThread.Priority = ThreadPriority.Highest;

                // Stopwatch initialisation and prewarm functions.
                Stopwatch stopwatch = new();
                // A short run first so JIT compilation and first-allocation costs stay out of the
                // timed run.
                FillArray(WarmUpIterations);
                Reset();

                // Collecting twice around finalizers clears warm-up garbage so a collection is
                // less likely during timing.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

                // The benchmark test.
                stopwatch.Start();
                // Times ten million boxed-free string additions to a growing ArrayList; the result
                // depends on allocation and GC speed.
                FillArray(BenchTestIterations);
                stopwatch.Stop();

                BenchmarkTestResult = stopwatch.Elapsed;
                Logger.Message($"Benchmark test result: {stopwatch.Elapsed.TotalMilliseconds} milliseconds ({stopwatch.Elapsed.TotalSeconds} sec).");
                // Drops the large list so its memory can be reclaimed.
                Reset();

                return true;
            }
            catch (Exception e)
            {
                if (!Logger.IsLoggerPrepared)
                {
                    throw;
                }

                Logger.Exception(e, "Something went wrong while running benchmark test.");
            }

            return false;
        }

        private static void FillArray(int iterations)
        {
            ArrayList array = new();

            for (int i = 0; i < iterations; i++)
            {
                array.Add("bench test");
            }

            // Stored in a field so the filled list stays reachable until Reset.
            _benchList = array;
        }

        private static void Reset() =>
            _benchList = null;
    }
}
