/*
 * Wraps a UdpClient so that one local socket can send raw bytes or serialized messages and receive
 * replies as parsed network messages. Connect opens the socket from ConnectionInfo. A shared
 * receive observable waits for one datagram at a time, and a background subscription posts each
 * datagram to the message processor. A second shared observable takes one parsed message at a time
 * from the processor and races it against the connect token, so Disconnect ends pending waits.
 * ReceiveAsync and SendReceiveAsync filter that stream by remote endpoint and message ID, while
 * connectLock guards the connection state.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ChannelsNet.Net;
using DeviceNet.Data;
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;

namespace DeviceNet.Channels.Net
{
	internal class DeviceUdpChannel : IDeviceUdpChannel
	{
		/// <summary>
		/// Serializes access to client, ctsConnect, connectionInfo and isConnected across the
		/// setter, Connect, Disconnect and the creation of the linked token.
		/// </summary>
		readonly object connectLock = new object();
		readonly NetworkMessageProcessor messageProcessor;
		readonly IObservable<NetworkReceiveResult> udpReceiveObservable;
		readonly IObservable<NetworkMessage> netMessageObservable;
		readonly IDisposable udpReceiveSubscription;

		UdpClient client;
		/// <summary>
		/// Disconnect cancels this so that waits on the parsed message stream end when the socket
		/// closes, and Connect replaces it with a fresh source.
		/// </summary>
		CancellationTokenSource ctsConnect;
		NetworkConnectionInfo connectionInfo;
		bool isConnected;

		bool disposed;

		public UdpClient Client { get { return client; } }
		public IObservable<NetworkReceiveResult> UdpReceiveObservable { get { return udpReceiveObservable; } }
		public IObservable<NetworkMessage> NetworkMessageObservable { get { return netMessageObservable; } }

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
					if (connectionInfo == value)
					{
						return;
					}

					// Closes the current socket before storing the new value, so the next Connect
					// binds the new local endpoint.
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
					return isConnected;
				}
			}
		}

		public DeviceUdpChannel()
		{
			messageProcessor = new NetworkMessageProcessor();
			ctsConnect = new CancellationTokenSource();

			// create shared receive observable
			udpReceiveObservable = Observable.Create<NetworkReceiveResult>(async (o, ct) =>
			{
				try
				{
					// Polls every 10 ms until Connect creates a socket, so subscribing before
					// Connect is allowed.
					while (client == null)
					{
						await Task.Delay(10, ct).ConfigureAwait(false);
						ct.ThrowIfCancellationRequested();
					}

					// Takes one local reference so that a concurrent Disconnect nulling the field
					// does not swap the socket in the middle of a receive.
					UdpClient clientHandle = client;

					IPEndPoint localEndPoint = (IPEndPoint)clientHandle.Client.LocalEndPoint;

					UdpReceiveResult clientResult = await clientHandle.ReceiveAsync().ConfigureAwait(false);

					// Drops empty datagrams and datagrams with no sender.
					if (clientResult.Buffer != null && clientResult.Buffer.Length > 0 && clientResult.RemoteEndPoint != null)
					{
						o.OnNext(new NetworkReceiveResult(clientResult.Buffer, localEndPoint, clientResult.RemoteEndPoint));
					}
				}
				catch (Exception) { }

				// Each pass emits at most one datagram and then completes, and any receive error
				// only ends that pass. Repeat starts the next pass, and Publish/RefCount shares
				// this one loop among all subscribers.
				o.OnCompleted();

				return Disposable.Empty;
			}).Repeat().Publish().RefCount();

			// create shared net message observable
			netMessageObservable = Observable.Create<NetworkMessage>(async (o, ct) =>
			{
				try
				{
					CancellationTokenSource cts;

					lock (connectLock)
					{
						// Linking the caller's token with ctsConnect lets either cancellation or
						// Disconnect end the wait below.
						cts = CancellationTokenSource.CreateLinkedTokenSource(ct, ctsConnect.Token);
					}

					using (cts)
					{
						IObservable<NetworkMessage> connectObservable = Observable.Create<NetworkMessage>(ob =>
						{
							cts.Token.Register(() =>
							{
								try
								{
									cts.Token.ThrowIfCancellationRequested();

									ob.OnCompleted();
								}
								catch (Exception e)
								{
									ob.OnError(e);
								}
							});

							return Disposable.Empty;
						});

						// With no socket the pass completes empty, and Repeat starts another at
						// once.
						if (client != null)
						{
							// Amb follows whichever source signals first: the next parsed message,
							// or the cancellation observable, whose error is caught and just ends
							// this pass.
							NetworkMessage x = await Observable.Amb(messageProcessor.NetworkMessageObservable.Take(1), connectObservable).GetAwaiter();

							o.OnNext(x);
						}
					}
				}
				catch { }

				o.OnCompleted();

				return Disposable.Empty;
			}).Repeat().Publish().RefCount();

			// subscribe to udp receive observable
			udpReceiveSubscription = udpReceiveObservable.SubscribeOn(NewThreadScheduler.Default).Subscribe(x =>
			{
				try
				{
					messageProcessor.Post((IPEndPoint)client.Client.LocalEndPoint, x.RemoteEndPoint, x.Buffer, true);
				}
				catch { }
			});
		}

		public void Connect()
		{
			lock (connectLock)
			{
				if (connectionInfo == null)
				{
					throw new NullReferenceException($"{nameof(ConnectionInfo)} must not be null!");
				}

				// Repeated Connect calls keep the existing socket and token source.
				if (client == null)
				{
					client = new UdpClient(connectionInfo.LocalEndPoint);
					ctsConnect = new CancellationTokenSource();
					isConnected = true;
				}
			}
		}

		public void Disconnect()
		{
			lock (connectLock)
			{
				// Cancels before closing so that waits on the message stream finish through their
				// cancellation path.
				ctsConnect?.Cancel();
				ctsConnect?.Dispose();
				ctsConnect = null;

				client?.Close();
				client = null;
				connectionInfo = null;

				isConnected = false;
			}
		}

		public void Send(Message message)
		{
			Send(message, null);
		}

		public void Send(byte[] data)
		{
			Send(data, null);
		}

		public void Send(Message message, IPEndPoint remoteEndPoint)
		{
			message.Serialize(out byte[] data);

			Send(data, remoteEndPoint);
		}

		public void Send(byte[] data, IPEndPoint remoteEndPoint)
		{
			// When no endpoint is given, sends to the remote endpoint in ConnectionInfo.
			remoteEndPoint = remoteEndPoint ?? ConnectionInfo?.RemoteEndPoint;

			if (Client == null)
			{
				throw new NullReferenceException("The UDP channel is not connected.");
			}

			Client.Send(data, data.Length, remoteEndPoint);
		}

		public Task SendAsync(Message message)
		{
			return SendAsync(message, null);
		}

		public Task SendAsync(byte[] data)
		{
			return SendAsync(data, null);
		}

		public Task SendAsync(Message message, IPEndPoint remoteEndPoint)
		{
			message.Serialize(out byte[] data);

			return SendAsync(data, remoteEndPoint);
		}

		public Task SendAsync(byte[] data, IPEndPoint remoteEndPoint)
		{
			// Falls back to the configured remote endpoint in the same way as the synchronous
			// Send.
			remoteEndPoint = remoteEndPoint ?? ConnectionInfo?.RemoteEndPoint;

			if (Client == null)
			{
				throw new NullReferenceException("The UDP channel is not connected.");
			}

			return Client.SendAsync(data, data.Length, remoteEndPoint);
		}

		public async Task<NetworkMessage> ReceiveAsync(CancellationToken ct, IPEndPoint remoteEndPoint = null)
		{
			remoteEndPoint = remoteEndPoint ?? ConnectionInfo?.RemoteEndPoint;

			// Skips messages until one arrives from the wanted endpoint and takes that one.
			// Cancelling ct makes the await throw OperationCanceledException.
			AsyncSubject<NetworkMessage> observable =
				netMessageObservable
				.SubscribeOn(NewThreadScheduler.Default)
				.SkipWhile(x => !x.RemoteEndPoint.Equals(remoteEndPoint))
				.Take(1)
				.Amb(EndWhenCancelled(ct))
				.GetAwaiter();

			return await observable;
		}

		public Task<NetworkMessage> SendReceiveAsync(Message message, ushort returnMessageID, double timeout_ms = DeviceNetConstants.DefaultTimeout)
		{
			return SendReceiveAsync(message, returnMessageID, null, timeout_ms);
		}

		public Task<NetworkMessage> SendReceiveAsync(byte[] data, ushort returnMessageID, double timeout_ms = DeviceNetConstants.DefaultTimeout)
		{
			return SendReceiveAsync(data, returnMessageID, null, timeout_ms);
		}

		public Task<NetworkMessage> SendReceiveAsync(Message message, ushort returnMessageID, IPEndPoint remoteEndPoint, double timeout_ms = DeviceNetConstants.DefaultTimeout)
		{
			message.Serialize(out byte[] data);

			return SendReceiveAsync(data, returnMessageID, remoteEndPoint, timeout_ms);
		}

		public async Task<NetworkMessage> SendReceiveAsync(byte[] data, ushort returnMessageID, IPEndPoint remoteEndPoint, double timeout_ms = DeviceNetConstants.DefaultTimeout)
		{
			remoteEndPoint = remoteEndPoint ?? ConnectionInfo?.RemoteEndPoint;

			// Replay connected before sending buffers any matching reply that arrives while
			// SendAsync is still running, so a fast response is not missed.
			IConnectableObservable<NetworkMessage> receiveObservable =
				netMessageObservable
				.SubscribeOn(NewThreadScheduler.Default)
				.Where(x => x.Message.ID == returnMessageID && x.RemoteEndPoint.Equals(remoteEndPoint))
				.Replay();

			// Disposing the connection on exit stops the replay subscription and frees its buffer.
			using (receiveObservable.Connect())
			{
				await SendAsync(data, remoteEndPoint).ConfigureAwait(false);

				// Races the first matching reply against a null delayed by timeout_ms. For
				// example, with timeout_ms 500, a reply at 600 ms loses the race, and the null
				// leads to a TimeoutException.
				AsyncSubject<NetworkMessage> observable =
					receiveObservable
					.Take(1)
					.Amb(Observable.Return<NetworkMessage>(null).Delay(TimeSpan.FromMilliseconds(timeout_ms)))
					.GetAwaiter();

				NetworkMessage result = await observable;

				if (result == null)
				{
					throw new TimeoutException($"Timed out attempting to receive message id {returnMessageID} through UDP.");
				}

				return result;
			}
		}

		public void SendHostAlive(HostAliveMessageData hostAliveMessage, IPEndPoint remoteEndPoint = null)
		{
			Send(HostAliveMessageDataFormatter.Default.Serialize(hostAliveMessage), remoteEndPoint);
		}

		public Task SendHostAliveAsync(HostAliveMessageData hostAliveMessage, IPEndPoint remoteEndPoint = null)
		{
			return SendAsync(HostAliveMessageDataFormatter.Default.Serialize(hostAliveMessage), remoteEndPoint);
		}

		~DeviceUdpChannel()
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
			// Makes repeated Dispose calls do nothing.
			if (disposed)
			{
				return;
			}

			// The finalizer passes false and skips managed cleanup.
			if (disposing)
			{
				// Stops the receive loop before the socket closes.
				udpReceiveSubscription?.Dispose();

				Disconnect();

				ctsConnect?.Dispose();
			}

			disposed = true;
		}

		// returns an observable that signals an error when the cancellation token is triggered.
		// indicates premature end of a message receive when used in combination with Amb operator
		internal static IObservable<NetworkMessage> EndWhenCancelled(CancellationToken token)
		{
			// The callback throws at once, since the token is cancelled when it runs, so the
			// subscriber gets OnError. If the token is already cancelled, Register runs the
			// callback right away.
			return Observable.Create<NetworkMessage>(ob =>
			{
				token.Register(() =>
				{
					try
					{
						token.ThrowIfCancellationRequested();

						ob.OnCompleted();
					}
					catch (Exception e)
					{
						ob.OnError(e);
					}
				});

				return Disposable.Empty;
			});
		}
	}
}
