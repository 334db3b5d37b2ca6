/*
 * Declares a Gch UDP channel type that inherits all its behavior from DeviceUdpChannel unchanged.
 */
namespace DeviceNet.Channels.Net.Gch {
    internal class GchUdpChannel : DeviceUdpChannel {
    }
}
