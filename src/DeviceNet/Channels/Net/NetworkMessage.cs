/*
 * Pairs a parsed message with the local and remote endpoints of its datagram, so callers can
 * filter replies by sender.
 */
using System.Net;
using DeviceNet.Messaging;

namespace DeviceNet.Channels.Net
{
	internal class NetworkMessage
	{
		public IPEndPoint LocalEndPoint { get; }
		public IPEndPoint RemoteEndPoint { get; }

		public Message Message { get; }

		public NetworkMessage(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, Message message)
		{
			LocalEndPoint = localEndPoint;
			RemoteEndPoint = remoteEndPoint;
			Message = message;
		}
	}
}
