/*
 * Holds process-wide static values for a remote device's version, board, hardware revision,
 * battery threshold and feature flags, which any code may overwrite.
 */
namespace BLE_Common
{
    public static class RemoteStatus
    {
        public static string versionName { get; set; }
        public static string boardName { get; set; }
        public static string hardwareRev { get; set; }
        public static int batteryThreshold { get; set; }
        public static int versionCode { get; set; }
        public static int featureSupport { get; set; }
    }
}
