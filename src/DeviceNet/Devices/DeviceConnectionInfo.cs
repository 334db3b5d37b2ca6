/*
 * Pairs a device's info with a connection description of some reference type, such as the network
 * info the device manager uses. The constructor rejects null for either value. Neither value can
 * change afterwards, so every instance holds two non-null values.
 */
using System;
using DeviceNet.Channels.Net;
using DeviceNet.Data;

namespace DeviceNet.Devices
{
    internal class DeviceConnectionInfo<TConnectionInfo> where TConnectionInfo : class 
    {
        public DeviceConnectionInfo(DeviceInfo deviceInfo, TConnectionInfo connectionInfo)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }
            if (connectionInfo == null)
            {
                throw new ArgumentNullException("connectionInfo");
            }

            this.DeviceInfo = deviceInfo;
            this.ConnectionInfo = connectionInfo;
        }

        public DeviceInfo DeviceInfo { get; }

        public TConnectionInfo ConnectionInfo { get; }
    }
}
