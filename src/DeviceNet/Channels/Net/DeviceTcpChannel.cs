/*
 * Manages one TCP connection to a device: it opens and tears down a TcpClient, runs a background
 * read loop that feeds received bytes into a NetworkMessageProcessor, and offers send,
 * request/response and ping helpers on top. The read loop is a repeated observable that waits
 * until Client is connected, performs one read and publishes the result. The receive helpers
 * filter the processor's NetworkMessageObservable by message ID. Client and connectionInfo are
 * shared by the loop, the connect methods and the senders; ConnectionInfo must be set before
 * Connect.
 */
using DeviceNet.Data;
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ChannelsNet;
using ChannelsNet.Net;

namespace DeviceNet.Channels.Net
{
    internal class DeviceTcpChannel : IDeviceTcpChannel
    {
        public TcpClient Client { get; private set; }

        private readonly NetworkMessageProcessor messageProcessor;
        private readonly IObservable<NetworkReceiveResult> tcpReceiveObservable;
        private readonly IDisposable tcpReceiveSubscription;
        private readonly MessageSerializer messageSerializer;

        /// <summary>
        /// Scratch area for the read loop; each read copies only the bytes received into a new
        /// array, so this buffer is reused, and Repeat runs one read at a time.
        /// </summary>
        private readonly byte[] buffer;

        /// <summary>
        /// Kept from the last successful read so a failed read can still report which device it
        /// came from.
        /// </summary>
        private IPEndPoint lastRemoteEndPoint;
        private readonly object connectLock = new object();
        private NetworkConnectionInfo connectionInfo;

        private bool disposed;
        public DeviceTcpChannel()
        {
            messageSerializer = MessageSerializer.Default;
            buffer = new byte[1024];
            messageProcessor = new NetworkMessageProcessor();
            // Each subscription performs at most one read and then completes; Repeat resubscribes
            // at once, which makes a continuous loop, and Publish().RefCount() shares that loop
            // among all subscribers so only one read is outstanding.
            tcpReceiveObservable = Observable.Create<NetworkReceiveResult>(async (o, ct) =>
            {
                try
                {
                    // Polls every 10 ms until Connect has produced a connected client; while
                    // Disconnect has left Client null the loop keeps waiting here.
                    while (Client == null || !Client.Connected)
                    {
                        await Task.Delay(10, ct).ConfigureAwait(false);
                        ct.ThrowIfCancellationRequested();
                    }

                    var tcpClient = Client;
                    var localEndPoint = (IPEndPoint)tcpClient.Client.LocalEndPoint;
                    var remoteEndPoint = (IPEndPoint)tcpClient.Client.RemoteEndPoint;
                    // The array is sized by the count ReadAsync returns, so a 37-byte read yields
                    // 37 elements and a closed connection yields an empty array.
                    var dataArray = new byte[await tcpClient.GetStream().ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)];
                    Buffer.BlockCopy(buffer, 0, dataArray, 0, dataArray.Length);
                    // Zero bytes means the device closed the connection. Closing this end too makes
                    // Connected false, so the loop waits for the next Connect instead of spinning.
                    if (dataArray.Length == 0)
                        tcpClient.Close();
                    o.OnNext(new NetworkReceiveResult(dataArray, localEndPoint, remoteEndPoint));
                    lastRemoteEndPoint = remoteEndPoint;
                }
                catch
                {
                    // Any failure, cancellation included, is reported as a result with a null
                    // buffer instead of OnError, which would stop Repeat and end the loop.
                    o.OnNext(new NetworkReceiveResult(null, null, lastRemoteEndPoint));
                }

                o.OnCompleted();

                return Disposable.Empty;
            }).Repeat().Publish().RefCount();

            // This subscription keeps the shared loop running on its own thread for the channel's
            // lifetime and hands every read to the processor; the last argument is true for empty
            // or failed reads.
            tcpReceiveSubscription = tcpReceiveObservable.SubscribeOn(NewThreadScheduler.Default).Subscribe(x => {
                if (x.Buffer == null || x.Buffer.Length == 0)
                    messageProcessor.Post(x.LocalEndPoint, x.RemoteEndPoint, x.Buffer, true);
                else
                    messageProcessor.Post(x.LocalEndPoint, x.RemoteEndPoint, x.Buffer, false);
            });
        }

        public IObservable<NetworkReceiveResult> TcpReceiveObservable { get => tcpReceiveObservable; }

        public IObservable<NetworkMessage> NetworkMessageObservable { get => messageProcessor.NetworkMessageObservable; }

        public NetworkConnectionInfo ConnectionInfo
        {
            get
            {
                lock (connectLock)
                {
                    return connectionInfo;
                }
            }
            set
            {
                lock (connectLock)
                {
                    // Reassigning the same value keeps a live connection and only tears down a
                    // client that has dropped, keeping the value for the next Connect.
                    if (connectionInfo == value)
                    {
                        if (Client == null)
                            return;

                        if (Client.Connected)
                            return;
                    }

                    // Disconnect clears connectionInfo, so the new value must be stored after it.
                    Disconnect();

                    connectionInfo = value;
                }
            }
        }

        public bool IsConnected
        {
            get
            {
                lock (connectLock)
                {
                    return Client?.Connected ?? false;
                }
            }
        }

        public void Connect()
        {
            lock (connectLock)
            {
                if (connectionInfo == null)
                    throw new NullReferenceException($"{nameof(ConnectionInfo)} must not be null!");

                if (Client != null)
                {
                    if (Client.Connected)
                        return;

                    // Disconnect nulls connectionInfo, so the end points are copied first and put
                    // back to reconnect with the same settings.
                    NetworkConnectionInfo replacementConnectionInfo = new NetworkConnectionInfo(connectionInfo.LocalEndPoint, connectionInfo.RemoteEndPoint);
                    Disconnect();
                    connectionInfo = replacementConnectionInfo;
                }

                // The 5000 ms timeouts apply to synchronous stream calls such as Write in Send,
                // not to ReadAsync or WriteAsync.
                Client = new TcpClient(connectionInfo.LocalEndPoint)
                {
                    ReceiveTimeout = 5000,
                    SendTimeout = 5000
                };

                Client.Connect(connectionInfo.RemoteEndPoint);
            }
        }

        public void Disconnect()
        {
            lock (connectLock)
            {
                // The stream is closed only while connected; the client is closed and both fields
                // cleared in every case, which drops the stored ConnectionInfo too.
                if (Client?.Connected ?? false)
                    Client?.GetStream()?.Close();
                Client?.Close();
                Client = null;
                connectionInfo = null;
            }
        }

        public void Send(Message message)
        {
            message.Serialize(out byte[] data);
            Send(data);
        }

        public void Send(byte[] data)
        {
            if (Client == null || !Client.Connected)
                throw new InvalidOperationException("The TCP channel is not connected.");
            Client.GetStream().Write(data, 0, data.Length);
        }

        public async Task SendAsync(Message message)
        {
            message.Serialize(out byte[] data);
            await SendAsync(data).ConfigureAwait(false);
        }

        public async Task SendAsync(byte[] data)
        {
            if (Client == null || !Client.Connected)
                throw new InvalidOperationException("The TCP channel is not connected.");
            await Client.GetStream().WriteAsync(data, 0, data.Length).ConfigureAwait(false);
        }

        /// <summary>
        /// Amb races the first message with returnMessageId against a null emitted after
        /// timeout_ms; with 500, no match within 500 ms gives a TimeoutException. Messages that
        /// arrived before this subscribes are not seen.
        /// </summary>
        public async Task<NetworkMessage> ReceiveAsync(ushort returnMessageId, double timeout_ms = DeviceNetConstants.DefaultTimeout)
        {
            NetworkMessage resultMessage =
                await Observable
                    .Amb(
                        NetworkMessageObservable
                        .SubscribeOn(NewThreadScheduler.Default)
                        .Where(x => x.Message.ID == returnMessageId)
                        .Take(1),
                        
                        Observable.Return<NetworkMessage>(null)
                        .Delay(TimeSpan.FromMilliseconds(timeout_ms))
                    );

            if (resultMessage == null)
                throw new TimeoutException($"Timed out attempting to receive message id {returnMessageId}.");

            return resultMessage;
        }

        public Task<NetworkMessage> SendReceiveAsync(Message message, ushort returnMessageId, double timeout_ms = DeviceNetConstants.DefaultTimeout)
        {
            message.Serialize(out byte[] data);
            return SendReceiveAsync(data, returnMessageId, timeout_ms);
        }

        public async Task<NetworkMessage> SendReceiveAsync(byte[] data, ushort returnMessageId, double timeout_ms = DeviceNetConstants.DefaultTimeout)
        {
            // Replay buffers matches from Connect onward, so a reply arriving while SendAsync is
            // still running is not lost before Amb subscribes.
            var receiverObservable =
                NetworkMessageObservable
                .Where(x => x.Message.ID == returnMessageId)
                .Replay();

            IDisposable connectedReceiverObservable = receiverObservable.Connect();
            try
            {
                await SendAsync(data).ConfigureAwait(false);

                NetworkMessage resultMessage = 
                    await Observable
                        .Amb(
                            receiverObservable
                            .Take(1), 

                            Observable.Return<NetworkMessage>(null)
                            .Delay(TimeSpan.FromMilliseconds(timeout_ms))
                        );
                
                if (resultMessage == null)
                    throw new TimeoutException($"Timed out attempting to receive message id {returnMessageId}.");

                return resultMessage;
            }
            finally
            {
                // Stops buffering once a reply or timeout is reached, also when SendAsync throws.
                connectedReceiverObservable.Dispose();
            }
        }

        public async Task<DeviceInfo> GetDeviceInfo(double timeout_ms = DeviceNetConstants.DefaultTimeout)
        {
            NetworkMessage resultMessage = await SendReceiveAsync(
                    new Message(MessageID.GetDeviceInfo, Array.Empty<byte>()),
                    MessageID.GetDeviceInfoResp,
                    timeout_ms
                ).ConfigureAwait(false);

            return messageSerializer.Deserialize<DeviceInfo>(resultMessage.Message);
        }

        public async Task<bool> ResetDevice(double timeout_ms = DeviceNetConstants.DefaultTimeout)
        {

            NetworkMessage resultMessage =
                await SendReceiveAsync(
                    new Message(MessageID.ResetAlarm, Array.Empty<byte>()),
                    MessageID.ResetAlarmResponse,
                    timeout_ms
                ).ConfigureAwait(false);

            // Only a first four payload bytes equal to 1 as a uint count as success; a shorter
            // payload throws.
            return BitConverter.ToUInt32(resultMessage.Message.Payload, 0) == 1;
        }

        public async Task SetAutoShotSavingMode(bool enabled)
        {
            // The flag goes as one byte, 1 or 0, and no reply is awaited.
            await SendAsync(new Message(MessageID.SetAutoShotSaveMode, new byte[] { Convert.ToByte(enabled) })).ConfigureAwait(false);
        }

        public async Task<PingResponseData> Ping(PingData pingData, double timeout_ms = DeviceNetConstants.DefaultTimeout)
        {
            Message message = messageSerializer.Serialize(pingData);
            NetworkMessage resultMessage = await SendReceiveAsync(message, MessageID.PingResponse, timeout_ms);
            return messageSerializer.Deserialize<PingResponseData>(resultMessage.Message);
        }

        public async Task<bool> IsConnectedPing(double timeout_ms = DeviceNetConstants.IsConnectedPingTimeout)
        {
            try
            {
                if (!(Client?.Connected ?? false))
                    return false;

                // XOR of both end points' hash codes; the device must echo its bitwise inverse.
                uint testWord = (uint)(Client?.Client?.LocalEndPoint.GetHashCode() ?? 0) ^ (uint)(Client?.Client?.RemoteEndPoint.GetHashCode() ?? 0);
                var pingResult = await Ping(new PingData(PingType.Ping, testWord), timeout_ms).ConfigureAwait(false);
                // For a test word 0x0000FFFF the reply must carry TestDataInverse 0xFFFF0000,
                // together with a Success result.
                return pingResult.Result == PingResult.Success && testWord == ~pingResult.TestDataInverse;
            }
            catch
            {
                // Timeouts, send failures and malformed replies all count as not connected.
                return false;
            }
        }

        /// <summary>
        /// Asks for device info with a fixed 2000 ms timeout and requires exact model and serial
        /// matches; any error gives false.
        /// </summary>
        private async Task<bool> CheckConnectionValid(string modelNumber, string serialNumber)
        {
            try
            {
                if (Client?.Connected != true)
                    return false;

                var result = await GetDeviceInfo(2000).ConfigureAwait(false);
                if (result.ModelNumber.Equals(modelNumber) && result.SerialNumber.Equals(serialNumber))
                    return true;

                return false;
            }
            catch
            {
                return false;
            }
        }

        ~DeviceTcpChannel()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only an explicit Dispose stops the read subscription and disconnects; the finalizer path
        /// just marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            if(disposing)
            {
                tcpReceiveSubscription?.Dispose();
                Disconnect();
            }
            disposed = true;
        }
    }
}
