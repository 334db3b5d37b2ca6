/*
 * Represents one device with its identity, product and model types, and its TCP and UDP channels;
 * it is disposable.
 */
using System;
using DeviceNet.Channels.Net;
using DeviceNet.Data;

namespace DeviceNet.Devices
{
    internal interface IDevice : IDisposable
    {
        DeviceInfo DeviceInfo { get; }
        DeviceProductType ProductType { get; }
        DeviceModelType ModelType { get; }
        IDeviceTcpChannel Tcp { get; }
        IDeviceUdpChannel Udp { get; }
    }
}
