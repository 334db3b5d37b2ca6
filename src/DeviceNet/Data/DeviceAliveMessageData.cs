/*
 * Holds the fields of a device-alive message, which DeviceAliveMessageDataFormatter packs into and
 * reads from an 83-byte payload and NetDeviceFinder turns into a DeviceInfo. The string properties
 * start empty rather than null, so the formatter's whitespace checks skip them and their slots are
 * written as zero bytes.
 */
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;

namespace DeviceNet.Data {
        [MessageFormatter(typeof(DeviceAliveMessageDataFormatter))]
        internal class DeviceAliveMessageData {
                internal const int MaxPorts = 16;

                public string ProductName { get; set; }
                public string SerialNumber { get; set; }
                public string ModelNumber { get; set; }
                public string DateOfManufacture { get; set; }
                public string HWVersion { get; set; }
                public byte ChannelType { get; set; }
                public byte PortCount { get; set; }
                public ushort[] PortsAvailable { get; }

                public DeviceAliveMessageData() {
                        ProductName = string.Empty;
                        SerialNumber = string.Empty;
                        ModelNumber = string.Empty;
                        DateOfManufacture = string.Empty;
                        HWVersion = string.Empty;
                        // Fixed at MaxPorts entries because both formatter loops index all 16
                        // slots, whatever PortCount says.
                        PortsAvailable = new ushort[MaxPorts];
                }
        }
}
