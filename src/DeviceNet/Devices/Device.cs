/*
 * Wraps one device's info with a pair of generic network channels, one UDP and one TCP, both
 * created in the constructor. Product and model types are read once from the info at construction.
 * Each channel is exposed both as its concrete type and through the interface. Disposing disposes
 * both channels, guarded by a flag.
 */
using System;
using DeviceNet.Data;
using DeviceNet.Channels.Net;

namespace DeviceNet.Devices
{
    internal class Device : IDevice
    {
        private readonly DeviceUdpChannel udpChannel;
        private readonly DeviceTcpChannel tcpChannel;

        internal Device(DeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;

            ProductType = deviceInfo.GetDeviceProductType();

            ModelType = deviceInfo.GetDeviceModelType();

            udpChannel = new DeviceUdpChannel();
            tcpChannel = new DeviceTcpChannel();
        }

        public DeviceInfo DeviceInfo { get; }

        public DeviceProductType ProductType { get; }

        public DeviceModelType ModelType { get; }

        public DeviceUdpChannel Udp => this.udpChannel;
        /// <summary>
        /// The explicit interface members return the same channel objects as the public ones.
        /// </summary>
        IDeviceUdpChannel IDevice.Udp => this.udpChannel;

        public DeviceTcpChannel Tcp => this.tcpChannel;
        IDeviceTcpChannel IDevice.Tcp => this.tcpChannel;

        private bool disposed;

        /// <summary>
        /// Passing false keeps the finalizer from touching the channels, which are managed objects.
        /// </summary>
        ~Device()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Second and later calls stop here, so the channels are disposed at most once through
            // this path.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                // Disposed managed objects
                this.udpChannel.Dispose();
                this.tcpChannel.Dispose();
            }

            disposed = true;
        }
    }
}
