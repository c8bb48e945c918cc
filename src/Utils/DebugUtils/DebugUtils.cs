/*
 * Condition checks that throw or log, plus a static tic/toc timer. The checks throw or log through
 * the Log helpers with their default Unity console destination, and the Or variants let a bool be
 * checked inline. Measure keeps one frame-time and one stopwatch measurement in shared static
 * fields, so each Tic pairs with its Toc, and a new Tic closes an open one first.
 */
using UnityEngine;
using System.Diagnostics;
using Utils.Convenience;

namespace Utils.DebugUtils {
    public static class DebugUtils {
        /// <summary>
        /// A null message gives the exception the runtime's default text.
        /// </summary>
        public static void Assert(bool condition, string message = null) {
            if (!condition) {
                throw new System.Exception(message);
            }
        }

        public static void ErrorIfNot(bool condition, string message = null) {
            if (!condition) {
                if (message == null) {
                    "Condition is not met".LogError();
                }
                else {
                    message.LogError();
                }
            }
        }

        public static void WarnIfNot(bool condition, string message = null) {
            if (!condition) {
                if (message == null) {
                    "Condition is not met".LogWarning();
                }
                else {
                    message.LogWarning();
                }
            }
        }

        public static void OrFail(this bool condition, string message = null) {
            Assert(condition, message);
        }

        /// <summary>
        /// Returns the condition unchanged so it can guard a branch, e.g. if (!ok.OrLogError("x"))
        /// return;
        /// </summary>
        public static bool OrLogError(this bool condition, string message = null) {
            ErrorIfNot(condition, message);
            return condition;
        }

        public static bool OrLogWarning(this bool condition, string message = null) {
            WarnIfNot(condition, message);
            return condition;
        }
    }

    public static class Measure {
        static float m_time;
        static string m_timeWhat;
        static string m_stopwatchWhat;
        static bool m_timeMeasuring = false;
        static bool m_stopwatchMeasuring = false;
        static Stopwatch m_stopwatch = new Stopwatch();

        public static void TicTime(string what) {
            if(m_timeMeasuring) {
                TocTime();
            }
            // Time.time holds the start of the current frame, so a Tic and Toc in the same frame
            // report 0; the stopwatch pair measures code inside one frame.
            m_time = Time.time;
            m_timeMeasuring = true;
            m_timeWhat = what;
        }

        public static float TocTime() {
            float dt = Time.time - m_time;
            UnityEngine.Debug.Log(string.Format("{0} took {1:0.0000} (start: {2:0.000}, end: {3:0.000})", m_timeWhat, dt, m_time, Time.time));
            m_timeMeasuring = false;
            return dt;
        }

        public static void TicStopwatch(string what) {
            if (m_stopwatchMeasuring) {
                TocStopwatch();
            }
            m_stopwatch.Start();
            m_stopwatchMeasuring = true;
            m_stopwatchWhat = what;
        }

        public static void TocStopwatch() {
            m_stopwatch.Stop();
            UnityEngine.Debug.Log(string.Format("{0} took {1}ms", m_stopwatchWhat, m_stopwatch.ElapsedMilliseconds));
            // Reset clears the elapsed count; without it the next measurement would add onto this
            // one.
            m_stopwatch.Reset();
            m_stopwatchMeasuring = false;
        }
    }
}
