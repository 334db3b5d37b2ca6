/*
 * Holds the fields of a host-alive message. NetDeviceFinder sends a default instance, with empty
 * strings and GroupNumber 0, on every local channel to prompt devices to reply.
 */
using DeviceNet.Data.Formatters;
using DeviceNet.Messaging;

namespace DeviceNet.Data {
        [MessageFormatter(typeof(HostAliveMessageDataFormatter))]
        internal class HostAliveMessageData {
                public string ProductName {
                        get;
                        set;
                } = string.Empty;

                public string TargetName {
                        get;
                        set;
                } = string.Empty;

                public string SerialNumber {
                        get;
                        set;
                } = string.Empty;

                public byte GroupNumber {
                        get;
                        set;
                }
        }
}
