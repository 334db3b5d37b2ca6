using DeviceNet.Channels.Net;

namespace DeviceNet.Devices
{
    /// <summary>
    /// Finds devices on the network; DeviceManager connects to what it finds.
    /// </summary>
    internal interface INetDeviceFinder : IDeviceFinder<NetworkConnectionInfo>
    {
    }
}
