/*
 * Extends the device channel for UDP: each send or send-and-receive can target an explicit remote
 * endpoint, and host-alive announcements can be sent.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeviceNet.Data;
using DeviceNet.Messaging;

namespace DeviceNet.Channels.Net
{
    internal interface IDeviceUdpChannel : IDeviceNetChannel
    {
        UdpClient Client { get; }

        void Send(Message message, IPEndPoint remoteEndPoint);
        void Send(byte[] data, IPEndPoint remoteEndPoint);
        Task SendAsync(Message message, IPEndPoint remoteEndPoint);
        Task SendAsync(byte[] data, IPEndPoint remoteEndPoint);
        /// <summary>
        /// Same as the base overloads but addressed to remoteEndPoint; the timeout still defaults
        /// to 500 ms.
        /// </summary>
        Task<NetworkMessage> SendReceiveAsync(Message message, ushort returnMessageId, IPEndPoint remoteEndPoint, double timeout_ms = DeviceNetConstants.DefaultTimeout);
        Task<NetworkMessage> SendReceiveAsync(byte[] data, ushort returnMessageId, IPEndPoint remoteEndPoint, double timeout_ms = DeviceNetConstants.DefaultTimeout);
        /// <summary>
        /// remoteEndPoint defaults to null, so callers may omit it.
        /// </summary>
        void SendHostAlive(HostAliveMessageData hostAliveMessage, IPEndPoint remoteEndPoint = null);
        Task SendHostAliveAsync(HostAliveMessageData hostAliveMessage, IPEndPoint remoteEndPoint = null);
    }
}
