/*
 * Reads the app's bundle identifier and version from Unity's Application.
 */
using UnityEngine;

namespace PM.Utils {
    public static class PMNativeUtils {
        public static string GetBundleIdentifier() {
            return Application.identifier;
        }

        public static string GetAppVersion() {
            return Application.version;
        }
    }
}
