/*
 * Times a block of code from construction to disposal, which suits a using statement, and logs the
 * elapsed milliseconds through Serilog. When a limit is given, it logs a warning only if the
 * elapsed time exceeds the limit, and nothing otherwise. When no limit is given, it always logs
 * the duration at information level.
 */
using System;

namespace FendaRo
{
    public class PerformanceChecker : IDisposable
    {
        private DateTime Start { get; set; }
        private TimeSpan? MaxTimeSpan { get; set; }
        private string Name { get; set; }

        public PerformanceChecker(string name, TimeSpan? maxTimeSpan = null)
        {
            Name = name;
            // Wall-clock DateTime.Now is used for both ends, so a clock change during the block
            // shifts the measured time.
            Start = DateTime.Now;
            MaxTimeSpan = maxTimeSpan;
        }

        public static PerformanceChecker New(string name, TimeSpan? maxTimeSpan = null)
        {
            return new PerformanceChecker(name, maxTimeSpan);
        }

        public void Dispose()
        {
            var finish = DateTime.Now;
            var timeSpan = finish - Start;
            var totalImeMills = timeSpan.TotalMilliseconds;

            if (MaxTimeSpan != null) {
                // Example: with a 100 ms limit, 150 ms elapsed logs a warning, while 80 ms logs
                // nothing.
                if (finish - Start > MaxTimeSpan)
                    Serilog.Log.Warning($"Performance ({Name}) check took longer than time specified: {totalImeMills} ms.");
            } else {
                Serilog.Log.Information($"Performance ({Name}) check took: {totalImeMills} ms.");
            }

            return;
        }
    }
}
