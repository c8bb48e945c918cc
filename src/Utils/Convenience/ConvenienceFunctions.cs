/*
 * Chainable string helpers that format text and log it to Unity's Debug console, and Rect helpers
 * that each return a copy with one field replaced.
 */
using UnityEngine;
using System;

namespace Utils.Convenience {
    public static class ConvenienceFunctions {
        public static string Format(this string s, params object[] args) {
            return string.Format(s, args);
        }

        /// <summary>
        /// LogDestination is tested as bit flags, so one call can select several destinations; the
        /// UnityDebug bit sends the text to Debug.Log. The input comes back, so logging can sit
        /// inside an expression.
        /// </summary>
        public static string Log(this string s, LogDestination logDest = LogDestination.UnityDebug) {
            if((LogDestination.UnityDebug & logDest) != 0) {
                Debug.Log(s);
            }
            if((LogDestination.File & logDest) != 0)
            {
            }
            return s;
        }

        public static string LogError(this string s, LogDestination logDest = LogDestination.UnityDebug) {
            if((LogDestination.UnityDebug & logDest) != 0) {
                Debug.LogError(s);
            }
            if((LogDestination.File & logDest) != 0)
            {
            }
            return s;
        }

        /// <summary>
        /// Returns the same exception, so a caller can log and rethrow in one statement, e.g. throw
        /// ex.LogException();
        /// </summary>
        public static Exception LogException(this Exception ex, LogDestination logDest = LogDestination.UnityDebug) {
            if ((LogDestination.UnityDebug & logDest) != 0) {
                Debug.LogException(ex);
            }
            if ((LogDestination.File & logDest) != 0) {
            }
            return ex;
        }

        public static string LogWarning(this string s, LogDestination logDest = LogDestination.UnityDebug) {
            if((LogDestination.UnityDebug & logDest) != 0) {
                Debug.LogWarning(s);
            }
            if((LogDestination.File & logDest) != 0)
            {
            }
            return s;
        }

        /// <summary>
        /// Rect is a struct, so the source is unchanged. Changing x keeps the width, so the right
        /// edge moves too: x 10 and width 50 with left 20 gives xMax 70.
        /// </summary>
        public static Rect RectWithLeft(this Rect r, float left) {
            return new Rect(left, r.y, r.width, r.height);
        }

        public static Rect RectWithTop(this Rect r, float top) {
            return new Rect(r.x, top, r.width, r.height);
        }

        public static Rect RectWithWidth(this Rect r, float width) {
            return new Rect(r.x, r.y, width, r.height);
        }

        public static Rect RectWithLeftAndWidth(this Rect r, float left, float width) {
            return new Rect(left, r.y, width, r.height);
        }
    }
}
