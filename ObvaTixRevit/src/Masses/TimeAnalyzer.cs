/*
 * Keeps process-wide timing state in static stopwatches. Start restarts one run stopwatch, Stop
 * halts it, and Print logs its time as hours, minutes, seconds and milliseconds. StartOperation
 * and StopOperation time named steps in a dictionary guarded by a lock, and each step is logged
 * and dropped when it is stopped.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ObvaTix.Revit.Debug;

namespace ObvaTix.Revit.Masses {
    /// <summary>
    /// Times a whole run and its named steps, and writes the times to the log.
    /// </summary>
    internal static class TimeAnalyzer {
        private static readonly Stopwatch run_ = new Stopwatch();
        private static readonly Dictionary<string, Stopwatch> operations_ = new Dictionary<string, Stopwatch>();

        public static void Start() {
            run_.Restart();
        }

        public static void Stop() {
            run_.Stop();
        }

        public static void Print() {
            Logger.Instance.Print(string.Format("{0}: {1}", StringConstants.LOG_MESSAGES_CREATION_COMPLETE, run_.Elapsed.ToString(@"hh\:mm\:ss\.fff")));
        }

        public static void StartOperation(string name) {
            lock (operations_) {
                // Starting a name that is still running replaces its stopwatch, so the earlier
                // start is lost.
                operations_[name] = Stopwatch.StartNew();
            }
        }

        public static void StopOperation(string name) {
            Stopwatch operation;
            lock (operations_) {
                if (!operations_.TryGetValue(name, out operation)) {
                    // An unknown or already stopped name is ignored, and nothing is logged.
                    return;
                }
                operations_.Remove(name);
            }
            Logger.Instance.Print(string.Format("{0}: {1}", name, operation.Elapsed.ToString(@"hh\:mm\:ss\.fff")));
        }
    }
}
