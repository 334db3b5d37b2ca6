/*
 * Discovers devices and exposes the connection details it finds as a read-only collection.
 */
using System.Collections.ObjectModel;

namespace DeviceNet.Devices
{
    internal interface IDeviceFinder<TConnectionInfo> where TConnectionInfo : class
    {
        ReadOnlyCollection<DeviceConnectionInfo<TConnectionInfo>> DeviceConnectionInfos { get; }
        void FindDevices();
    }
}
