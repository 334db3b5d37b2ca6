using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DeviceNet.Channels.Net;
using DeviceNet.Data;
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;

namespace DeviceNet.Devices {
        internal class NetDeviceFinder : INetDeviceFinder {
                public ReadOnlyCollection<DeviceConnectionInfo<NetworkConnectionInfo>> DeviceConnectionInfos {
                        get {
                                lock (devConInfosLock) {
                                        return new List<DeviceConnectionInfo<NetworkConnectionInfo>>(deviceConnectionInfos).AsReadOnly();
                                }
                        }
                }

                /// <summary>
                /// Initializes a new instance of the <see cref="NetDeviceFinder"/> class.
                /// </summary>
                /// <param name="endPoints">The end points to use for searching.</param>
                public NetDeviceFinder(params IPEndPoint[] endPoints) : this(IPAddress.Broadcast, endPoints) {
                }

                /// <param name="findAddress">Where the find message goes: the broadcast address, or one host such as 127.0.0.1.</param>
                /// <param name="endPoints">The end points to use for searching.</param>
                public NetDeviceFinder(IPAddress findAddress, params IPEndPoint[] endPoints) {
                        UdpBroadcastEndpoint = new IPEndPoint(findAddress, 9965);
                        deviceConnectionInfos = new List<DeviceConnectionInfo<NetworkConnectionInfo>>();
                        udpChannels = new Dictionary<IPEndPoint, DeviceUdpChannel>();
                        lastUpdateTimes = new List<DateTime>();

                        this.endPoints = endPoints;
                        udpObservableSubscriptions = new CompositeDisposable(endPoints.Length);

                        // Set up our listeners
                        for (int i = 0; i < endPoints.Length; i++) {
                                var ch = new DeviceUdpChannel();
                                var subscription = ch.NetworkMessageObservable.SubscribeOn(NewThreadScheduler.Default).Subscribe(UDPReceiveHandler);
                                udpObservableSubscriptions.Add(subscription);
                                try {
                                        ch.ConnectionInfo = new NetworkConnectionInfo(endPoints[i], UdpBroadcastEndpoint);
                                        ch.Connect();
                                } catch {
                                        // Release this channel and those made before it, then fail as before.
                                        ch.Dispose();
                                        Dispose();
                                        throw;
                                }
                                udpChannels.Add((IPEndPoint)ch.Client.Client.LocalEndPoint, ch);
                        }
                }

                /// <summary>
                /// Broadcasts a find device message over all network adapter interfaces and waits for their reply(s).
                /// </summary>
                public void FindDevices() {
                        // First we need to remove all devices that have timed out
                        lock (devConInfosLock) {
                                DateTime now = DateTime.UtcNow;
                                for (int i = 0; i < deviceConnectionInfos.Count;) {
                                        if (now - lastUpdateTimes[i] > TimeSpan.FromMinutes(5.0)) {
                                                lastUpdateTimes.RemoveAt(i);
                                                deviceConnectionInfos.RemoveAt(i);
                                        } else
                                                ++i;
                                }
                        }

                        // Send our broadcast message on every available local endpoint prompting device's to respond with their info
                        var fmData = new HostAliveMessageData();
                        foreach (DeviceUdpChannel ch in udpChannels.Values) {
                                try {
                                        ch.SendHostAlive(fmData, null);
                                } catch (Exception) {
                                }
                        }
                }

                /// <summary>
                /// Handles responses sent back by gch devices.
                /// </summary>
                /// <param name="message"></param>
                private void UDPReceiveHandler(NetworkMessage message) {
                        try {
                                DeviceUdpChannel ch;
                                if (!udpChannels.TryGetValue(message.LocalEndPoint, out ch))
                                        return;

                                // We only need to worry about Device Alive messages.
                                if (message.Message.ID == MessageID.DeviceAlive) {
                                        // Send an Ack back to the device
                                        ch.Send(new Message(MessageID.DeviceAliveReceived, new byte[0]), message.RemoteEndPoint);

                                        // Unpack the alive message
                                        DeviceAliveMessageData aliveData = DeviceAliveMessageDataFormatter.DefaultMessageFormatter.Deserialize(message.Message);

                                        if (aliveData.PortCount == 0 || aliveData.ChannelType != (byte)DeviceChannelType.DataChannel)
                                                return;

                                        // Determine Device Info
                                        DeviceInfo devInfo = new DeviceInfo {
                                                ProductName = aliveData.ProductName,
                                                ModelNumber = aliveData.ModelNumber,
                                                SerialNumber = aliveData.SerialNumber,
                                                DateOfManufacture = aliveData.DateOfManufacture,
                                                HWVersion = aliveData.HWVersion,
                                        };

                                        // Set the local (network connection based) endpoint
                                        IPEndPoint localEndPoint = new IPEndPoint(message.LocalEndPoint.Address, 0);

                                        // Set the remote endpoint to the first found port
                                        IPEndPoint remoteEndPoint = new IPEndPoint(message.RemoteEndPoint.Address, aliveData.PortsAvailable[0]);

                                        lock (devConInfosLock) {
                                                // See if the device already exists, if not add it, else update it.
                                                int idx = deviceConnectionInfos.FindIndex(x => DeviceInfoEqualityComparer.Default.Equals(x.DeviceInfo, devInfo));
                                                var devConInfo = new DeviceConnectionInfo<NetworkConnectionInfo>(devInfo, new NetworkConnectionInfo(localEndPoint, remoteEndPoint));
                                                if (idx == -1) {
                                                        deviceConnectionInfos.Add(devConInfo);
                                                        lastUpdateTimes.Add(DateTime.UtcNow);
                                                } else {
                                                        deviceConnectionInfos[idx] = devConInfo;
                                                        lastUpdateTimes[idx] = DateTime.UtcNow;
                                                }
                                        }
                                }
                        } catch (Exception) {
                        }
                }

                protected virtual void Dispose(bool disposing) {
                        if (!_disposed) {
                                if (disposing) {
                                        // Dispose all our disposable instance fields
                                        foreach (var kvp in udpChannels)
                                                kvp.Value.Dispose();
                                        udpObservableSubscriptions.Dispose();
                                }

                                _disposed = true;
                        }
                }

                public void Dispose() {
                        Dispose(true);
                        GC.SuppressFinalize(this);
                }

#if DEBUG
                ~NetDeviceFinder() {
                        System.Diagnostics.Debug.Assert(_disposed);
                }
#endif

                private readonly List<DeviceConnectionInfo<NetworkConnectionInfo>> deviceConnectionInfos;
                private readonly Dictionary<IPEndPoint, DeviceUdpChannel> udpChannels;

                private readonly IPEndPoint[] endPoints;

                private readonly CompositeDisposable udpObservableSubscriptions;

                private readonly List<DateTime> lastUpdateTimes;

                private readonly object devConInfosLock = new object();

                private readonly IPEndPoint UdpBroadcastEndpoint;

                private bool _disposed = false;
        }
}
