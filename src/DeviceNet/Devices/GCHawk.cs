/*
 * Represents a GCH100-family device with GCH-specific UDP and TCP channels, made in the
 * constructor. Product and model types are passed in by the caller rather than read from the info.
 * IsFalcon is virtual so the Falcon subclass can report true. Disposal uses the same flag-guarded
 * pattern as the plain device.
 */
using DeviceNet.Channels.Net.Gch;
using DeviceNet.Data;
using System;
using DeviceNet.Channels.Net;

namespace DeviceNet.Devices
{
    internal class GCHawk : IDevice
    {
        private readonly GchUdpChannel udpChannel;
        private readonly GchTcpChannel tcpChannel;

        internal GCHawk(DeviceInfo deviceInfo, DeviceProductType productType, DeviceModelType modelType)
        {
            DeviceInfo = deviceInfo;
            ProductType = productType;
            ModelType = modelType;

            udpChannel = new GchUdpChannel();
            tcpChannel = new GchTcpChannel();
        }

        public DeviceInfo DeviceInfo { get; }

        public DeviceProductType ProductType { get; }

        public DeviceModelType ModelType { get; }

        /// <summary>
        /// The base class reports false; Falcon overrides this with true.
        /// </summary>
        public virtual bool IsFalcon => false;

        public GchUdpChannel Udp => this.udpChannel;
        /// <summary>
        /// The explicit interface members hand out the same GCH channel objects as the public
        /// properties.
        /// </summary>
        IDeviceUdpChannel IDevice.Udp => this.udpChannel;

        public GchTcpChannel Tcp => this.tcpChannel;
        IDeviceTcpChannel IDevice.Tcp => this.tcpChannel;

        private bool disposed;

        /// <summary>
        /// The finalizer passes false, so the channels are left alone during finalization.
        /// </summary>
        ~GCHawk()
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
            // Repeated Dispose calls return here, so the channels are disposed at most once.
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
