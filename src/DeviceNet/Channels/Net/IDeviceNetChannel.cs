/*
 * Describes a network channel to a device. It connects and disconnects through
 * NetworkConnectionInfo, sends typed messages or raw bytes, and publishes incoming traffic as an
 * observable stream.
 */
using System;
using System.Threading.Tasks;
using DeviceNet.Messaging;

namespace DeviceNet.Channels.Net
{
    internal interface IDeviceNetChannel : ChannelsNet.IChannel<NetworkConnectionInfo>, IDisposable
    {
        bool IsConnected { get; }
        IObservable<NetworkMessage> NetworkMessageObservable { get; }

        void Send(Message message);
        void Send(byte[] data);
        Task SendAsync(Message message);
        Task SendAsync(byte[] data);
        /// <summary>
        /// returnMessageId names the expected reply message; the timeout defaults to
        /// DefaultTimeout, 500 ms.
        /// </summary>
        Task<NetworkMessage> SendReceiveAsync(Message message, ushort returnMessageId, double timeout_ms = DeviceNetConstants.DefaultTimeout);
        Task<NetworkMessage> SendReceiveAsync(byte[] data, ushort returnMessageId, double timeout_ms = DeviceNetConstants.DefaultTimeout);
    }
}
