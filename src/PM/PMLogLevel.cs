/*
 * Log levels in rising order; PMLogger prints only messages at or above its current level.
 */
namespace PM.Utils {
    public enum PMLogLevel {
        LOW,
        NORMAL,
        HIGH,
        HIGHEST
    }
}
