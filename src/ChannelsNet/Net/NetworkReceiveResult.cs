/*
 * Carries one received payload with the local and remote endpoints it arrived on, as an immutable
 * value with field-wise equality for comparison or use as a key.
 */
using System;
using System.Net;

namespace ChannelsNet.Net
{
#pragma warning disable 1591
    internal struct NetworkReceiveResult : IEquatable<NetworkReceiveResult>
    {
        public byte[] Buffer { get; }
        public IPEndPoint LocalEndPoint { get; }
        public IPEndPoint RemoteEndPoint { get; }
        public NetworkReceiveResult(byte[] buffer, IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
        {
            Buffer = buffer;
            LocalEndPoint = localEndPoint;
            RemoteEndPoint = remoteEndPoint;
        }

        public override int GetHashCode()
        {
            // A null buffer, as in a default instance, hashes to zero without reading the
            // endpoints.
            if (Buffer == null)
                return 0;
            return Buffer.GetHashCode() ^ RemoteEndPoint.GetHashCode() ^ LocalEndPoint.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null and other types are rejected before unboxing.
            if (!(obj is NetworkReceiveResult))
                return false;
            return Equals((NetworkReceiveResult)obj);
        }

        public bool Equals(NetworkReceiveResult other)
        {
            // Object.Equals treats two nulls as equal and compares byte arrays by reference, so
            // equal bytes in separate arrays make results unequal.
            return Object.Equals(Buffer, other.Buffer)
                && Object.Equals(LocalEndPoint, other.LocalEndPoint)
                && Object.Equals(RemoteEndPoint, other.RemoteEndPoint);
        }

        public static bool operator ==(NetworkReceiveResult left, NetworkReceiveResult right)
        {
            return left.Equals(right);
        }
        public static bool operator !=(NetworkReceiveResult left, NetworkReceiveResult right)
        {
            return !left.Equals(right);
        }
    }
}
