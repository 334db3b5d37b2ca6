/*
 * Reads a DeviceInfo from the first 49 bytes of a message payload, using the same string offsets
 * as DeviceAliveMessageDataFormatter: product name 0–19, serial 20–27, model 28–35, manufacture
 * date 36–44 and hardware version 45–48. Writing is not supported. A shared instance is available
 * through Default.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace DeviceNet.Data.Formatters {
        internal class DeviceInfoFormatter : DeviceNet.Messaging.IMessageFormatter<DeviceInfo> {
                /// <summary>
                /// Gets the default message formatter.
                /// </summary>
                /// <value>The default message formatter.</value>
                [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes")]
                public static DeviceNet.Messaging.IMessageFormatter<DeviceInfo> DefaultMessageFormatter { get { return Default; } }

                public static readonly DeviceInfoFormatter Default = new DeviceInfoFormatter();

                DeviceNet.Messaging.Message DeviceNet.Messaging.IMessageFormatter<DeviceInfo>.Serialize(DeviceInfo data) {
                        // Always throws NotSupportedException, so this formatter can only decode.
                        throw new NotSupportedException();
                }

                DeviceInfo DeviceNet.Messaging.IMessageFormatter<DeviceInfo>.Deserialize(DeviceNet.Messaging.Message message) {
                        var ret = new DeviceInfo();

                        byte[] buffer = message.Payload;

                        // Only a minimum length is enforced; an 83-byte device-alive payload would
                        // also pass, and its trailing bytes would be ignored.
                        if (buffer.Length < DataLength)
                                throw new ArgumentException("The message payload is not long enough to deserialize into DeviceInfo", "Payload");

                        // Each slot is ASCII-decoded and stripped of zero padding at both ends, so
                        // a slot that is all zeros yields an empty string.
                        ret.ProductName = Encoding.ASCII.GetString(buffer, 0, 20).Trim(new char[] { '\0' });
                        ret.SerialNumber = Encoding.ASCII.GetString(buffer, 20, 8).Trim(new char[] { '\0' });
                        ret.ModelNumber = Encoding.ASCII.GetString(buffer, 28, 8).Trim(new char[] { '\0' });
                        ret.DateOfManufacture = Encoding.ASCII.GetString(buffer, 36, 9).Trim(new char[] { '\0' });
                        ret.HWVersion = Encoding.ASCII.GetString(buffer, 45, 4).Trim(new char[] { '\0' });

                        return ret;
                }

                /// <summary>
                /// The data length to serialize/deserialize (49 bytes).
                /// </summary>
                private const int DataLength = 49;

                /// <summary>
                /// Default constructor.
                /// </summary>
                public DeviceInfoFormatter() { }
        }
}
