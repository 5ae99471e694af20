/*
 * Writes the plugin's log to Unity's console with a "[PM]" prefix, plus the context object's type
 * name when one is given, as in "[PM] [Camera] text". Messages below LogLevel are dropped; the
 * default is NORMAL, so LOW is silent. Warnings are always written.
 */
using UnityEngine;

namespace PM.Utils {
    public static class PMLogger {
        // set from the "debug" key of the plugin's plist
        public static bool DEBUG;
        public static PMLogLevel LogLevel = PMLogLevel.NORMAL;

        public static void Log(string message) {
            Log(message, PMLogLevel.NORMAL, null);
        }

        public static void Log(string message, Object context) {
            Log(message, PMLogLevel.NORMAL, context);
        }

        public static void Log(string message, PMLogLevel level, Object context) {
            if (level >= LogLevel) {
                Debug.Log(Format(message, context));
            }
        }

        public static void LogWarning(string message) {
            LogWarning(message, null);
        }

        public static void LogWarning(string message, Object context) {
            Debug.LogWarning(Format(message, context));
        }

        private static string Format(string message, Object context) {
            return context == null ? "[PM] " + message : "[PM] [" + context.GetType().Name + "] " + message;
        }
    }
}
