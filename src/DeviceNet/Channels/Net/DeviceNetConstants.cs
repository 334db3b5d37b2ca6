/*
 * Default timeouts, in milliseconds, for device channel requests and connectivity pings.
 */
namespace DeviceNet.Channels.Net
{
    internal static class DeviceNetConstants
    {

        public const double DefaultTimeout = 500.0; // ms
        public const double IsConnectedPingTimeout = 5000.0; // ms
    }
}
