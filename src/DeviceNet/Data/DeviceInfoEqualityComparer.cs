/*
 * Treats two device records as the same device when ProductName, SerialNumber and ModelNumber all
 * match by ordinal string equality. NetDeviceFinder uses it to decide whether an alive reply
 * replaces an existing entry or adds a new one. One shared instance is exposed through Default.
 */
using System.Collections.Generic;

namespace DeviceNet.Data {
        internal class DeviceInfoEqualityComparer : IEqualityComparer<IDeviceInfo> {
                public static DeviceInfoEqualityComparer Default {
                        get {
                                return comparer;
                        }
                }

                public bool Equals(IDeviceInfo x, IDeviceInfo y) {
                        if (x == null && y == null)
                                return true;
                        else if (x == null || y == null)
                                return false;
                        else if (x.ProductName == y.ProductName && x.SerialNumber == y.SerialNumber
                                && x.ModelNumber == y.ModelNumber)
                                return true;

                        return false;
                }

                public int GetHashCode(IDeviceInfo obj) {
                        // A not too bad hash code function.
                        int hash = obj.SerialNumber.GetHashCode();
                        // Multiplies the serial hash by 33 (a shift by 5 plus itself) and XORs in
                        // the model hash. ProductName is left out, which still gives equal items
                        // equal hashes. obj and both of these strings must be non-null.
                        return ((hash << 5) + hash) ^ obj.ModelNumber.GetHashCode();
                }

                private static readonly DeviceInfoEqualityComparer comparer = new DeviceInfoEqualityComparer();
        }
}
