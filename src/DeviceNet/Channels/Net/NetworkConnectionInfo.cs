using System;
using System.Net;

namespace DeviceNet.Channels.Net
{
	/// <summary>
	/// Local and remote endpoints of a link; neither may be null.
	/// </summary>
	internal class NetworkConnectionInfo
	{
		public IPEndPoint LocalEndPoint { get; }
		public IPEndPoint RemoteEndPoint { get; }

		public NetworkConnectionInfo(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint)
		{
			LocalEndPoint = localEndPoint ?? throw new ArgumentNullException(nameof(localEndPoint));
			RemoteEndPoint = remoteEndPoint ?? throw new ArgumentNullException(nameof(remoteEndPoint));
		}

#region Operator overloads
		// true if same local endpoint and same remote endpoint
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (!(obj is NetworkConnectionInfo connectionInfo))
				return false;

			bool remoteEndPointEquals = RemoteEndPoint.Equals(connectionInfo.RemoteEndPoint);
			if (LocalEndPoint.Port == 0 || connectionInfo.LocalEndPoint.Port == 0)
			{
				// treat 0 as wildcard (i.e. doesn't matter)
				return LocalEndPoint.Address.Equals(connectionInfo.LocalEndPoint.Address) && remoteEndPointEquals;
			}

			return LocalEndPoint.Equals(connectionInfo.LocalEndPoint) && remoteEndPointEquals;
		}

		public bool Equals(NetworkConnectionInfo p)
		{
			if (p == null)
				return false;

			bool remoteEndPointEquals = RemoteEndPoint.Equals(p.RemoteEndPoint);
			if (LocalEndPoint.Port == 0 || p.LocalEndPoint.Port == 0)
			{
				// treat 0 as wildcard (i.e. doesn't matter)
				return LocalEndPoint.Address.Equals(p.LocalEndPoint.Address) && remoteEndPointEquals;
			}

			return LocalEndPoint.Equals(p.LocalEndPoint) && remoteEndPointEquals;
		}

		public override int GetHashCode()
		{
			return LocalEndPoint.GetHashCode() ^ RemoteEndPoint.GetHashCode();
		}

		/// <summary>
		/// The ConnectionInfo setter relies on this, so assigning an info that differs only by a 0
		/// local port keeps the current connection.
		/// </summary>
		public static bool operator ==(NetworkConnectionInfo a, NetworkConnectionInfo b)
		{
			// if both are same object, return true
			if (object.ReferenceEquals(a, b))
			{
				return true;
			}

			// if anything is null, then return false
			// (because now we know they aren't the same object)
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// otherwise, compare the properties now
			bool remoteEndPointEquals = a.RemoteEndPoint.Equals(b.RemoteEndPoint);
			if (a.LocalEndPoint.Port == 0 || b.LocalEndPoint.Port == 0)
			{
				// treat 0 as wildcard (i.e. doesn't matter)
				return a.LocalEndPoint.Address.Equals(b.LocalEndPoint.Address) && remoteEndPointEquals;
			}

			return a.LocalEndPoint.Equals(b.LocalEndPoint) && remoteEndPointEquals;
		}

		public static bool operator !=(NetworkConnectionInfo a, NetworkConnectionInfo b)
		{
			return !(a == b);
		}
#endregion
	}
}
