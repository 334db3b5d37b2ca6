/*
 * Keeps a lock-guarded list of devices found on the network and connects their channels. Refresh
 * has the finder search, then walks its connection infos. Each info is matched to a listed device
 * by device-info equality, or else built into a new device by the factory. Both channels of the
 * device then get that connection info and Connect is called, UDP first. Disposing disposes every
 * listed device, and the finder if it is disposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DeviceNet.Channels;
using DeviceNet.Channels.Net;
using DeviceNet.Data;

namespace DeviceNet.Devices
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class DeviceManager : IDisposable
    {
        private readonly object devicesLock = new object();

        private readonly List<IDevice> devices;

        private readonly INetDeviceFinder netDeviceFinder;

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while a refresh changes
        /// the list.
        /// </summary>
        public ReadOnlyCollection<IDevice> Devices
        {
            get
            {
                lock (devicesLock)
                {
                    return new List<IDevice>(devices).AsReadOnly();
                }
            }
        }

        public DeviceManager(INetDeviceFinder netDeviceFinder)
        {
            this.netDeviceFinder = netDeviceFinder;

            devices = new List<IDevice>();
        }

        public void Refresh()
        {
            this.netDeviceFinder.FindDevices();

            RefreshNet(this.netDeviceFinder.DeviceConnectionInfos);
        }

        private void RefreshNet(ReadOnlyCollection<DeviceConnectionInfo<NetworkConnectionInfo>> netDevInfos)
        {
            lock (devicesLock)
            {
                // Where is lazy, so each lookup below scans the list as it is at that moment,
                // including devices added earlier in this loop.
                var tcpSearchedDevices = devices.Where(x => x.Tcp != null);

                foreach (var devInfo in netDevInfos)
                {
                    try
                    {
                        if (tcpSearchedDevices.FirstOrDefault(x => DeviceInfoEqualityComparer.Default.Equals(x.DeviceInfo, devInfo.DeviceInfo)) is not { } foundDevice)
                        {
                            foundDevice = DeviceFactory.CreateDevice(devInfo.DeviceInfo);

                            // A device lacking either channel is skipped and never added.
                            if (foundDevice.Tcp == null || foundDevice.Udp == null)
                            {
                                continue;
                            }

                            devices.Add(foundDevice);
                        }

                        // A device that is already listed is reconnected with the latest
                        // connection info.
                        foundDevice.Udp.ConnectionInfo = devInfo.ConnectionInfo;
                        foundDevice.Udp.Connect();

                        foundDevice.Tcp.ConnectionInfo = devInfo.ConnectionInfo;
                        foundDevice.Tcp.Connect();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #region Dispose

        private bool _disposed;

        /// <summary>
        /// Disposes every device and its channels. The finder is disposed only if it implements
        /// IDisposable.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Goes through the Devices snapshot, which takes the lock.
                    foreach (var device in Devices)
                        device.Dispose();
                    (this.netDeviceFinder as IDisposable)?.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
