using System;
using UnityEngine;

namespace PM.Utils {
    public static class PMDeviceInfo {
        // GUI text of about a fortieth of the screen's shorter side, never below 12 px
        public static int GetFontSizeForGUI() {
            return Math.Max(12, Math.Min(Screen.width, Screen.height) / 40);
        }

        // a device with at least two cores keeps up with the plugin's heavier GUI
        public static bool IsGoodDevice(bool log) {
            bool good = Environment.ProcessorCount >= 2;
            if (log) {
                PMLogger.Log("IsGoodDevice: " + good + " (" + Environment.ProcessorCount + " cores)");
            }
            return good;
        }
    }
}
