/*
 * Extends the device channel for TCP, exposing the TcpClient and request helpers for ping, device
 * info and reset.
 */
using System.Net.Sockets;
using System.Threading.Tasks;
using DeviceNet.Data;

namespace DeviceNet.Channels.Net
{
    internal interface IDeviceTcpChannel : IDeviceNetChannel
    {
        TcpClient Client { get; }

        Task<NetworkMessage> ReceiveAsync(ushort returnMessageId, double timeout_ms = DeviceNetConstants.DefaultTimeout);
        /// <summary>
        /// Defaults to the longer 5000 ms IsConnectedPingTimeout, unlike the 500 ms default of the
        /// other calls.
        /// </summary>
        Task<bool> IsConnectedPing(double timeout_ms = DeviceNetConstants.IsConnectedPingTimeout);
        Task<PingResponseData> Ping(PingData pingData, double timeout_ms = DeviceNetConstants.DefaultTimeout);
        Task<DeviceInfo> GetDeviceInfo(double timeout_ms = DeviceNetConstants.DefaultTimeout);
        Task<bool> ResetDevice(double timeout_ms = DeviceNetConstants.DefaultTimeout);
    }
}
