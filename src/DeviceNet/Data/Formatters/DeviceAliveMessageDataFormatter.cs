/*
 * Converts DeviceAliveMessageData to and from the fixed 83-byte payload of a DeviceAlive message.
 * The layout is: product name at 0 (20 bytes), serial at 20 (8), model at 28 (8), manufacture date
 * at 36 (9), hardware version at 45 (4), channel type at 49, port count at 50, then sixteen 2-byte
 * ports from 51 to 82. Strings are ASCII, cut to their slot and padded with zero bytes, and
 * Deserialize strips those zeros again. A shared instance is reachable through Default and
 * DefaultMessageFormatter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace DeviceNet.Data.Formatters {
        internal sealed class DeviceAliveMessageDataFormatter : DeviceNet.Messaging.IMessageFormatter<DeviceAliveMessageData> {
                /// <summary>
                /// Gets the default message formatter.
                /// </summary>
                /// <value>The default message formatter.</value>
                [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes", Justification = "This is the most idiomatic way to do this in C#.")]
                public static DeviceNet.Messaging.IMessageFormatter<DeviceAliveMessageData> DefaultMessageFormatter { get { return Default; } }

                public static readonly DeviceAliveMessageDataFormatter Default = new DeviceAliveMessageDataFormatter();

                DeviceNet.Messaging.Message DeviceNet.Messaging.IMessageFormatter<DeviceAliveMessageData>.Serialize(DeviceAliveMessageData data) {
                        // A fresh array is all zeros, so any field that is skipped, or is shorter
                        // than its slot, ends up zero-padded.
                        byte[] buffer = new byte[DataLength];

                        // Serialize the message to the buffer array
                        if (!string.IsNullOrWhiteSpace(data.ProductName)) {
                                // Null, empty and whitespace-only strings are skipped by the check
                                // above, which leaves the slot zeroed. Characters outside ASCII
                                // become '?' bytes.
                                byte[] prodName = Encoding.ASCII.GetBytes(data.ProductName);
                                // Longer names are cut to the slot size; for example, a
                                // 25-character name keeps only its first 20 bytes.
                                Buffer.BlockCopy(prodName, 0, buffer, 0, Math.Min(20, prodName.Length));
                        }
                        if (!string.IsNullOrWhiteSpace(data.SerialNumber)) {
                                byte[] serialNum = Encoding.ASCII.GetBytes(data.SerialNumber);
                                Buffer.BlockCopy(serialNum, 0, buffer, 20, Math.Min(8, serialNum.Length));
                        }
                        if (!string.IsNullOrWhiteSpace(data.ModelNumber)) {
                                byte[] modelNum = Encoding.ASCII.GetBytes(data.ModelNumber);
                                Buffer.BlockCopy(modelNum, 0, buffer, 28, Math.Min(8, modelNum.Length));
                        }
                        if (!string.IsNullOrWhiteSpace(data.DateOfManufacture)) {
                                byte[] dateMfg = Encoding.ASCII.GetBytes(data.DateOfManufacture);
                                Buffer.BlockCopy(dateMfg, 0, buffer, 36, Math.Min(9, dateMfg.Length));
                        }
                        if (!string.IsNullOrWhiteSpace(data.HWVersion)) {
                                byte[] hwVersion = Encoding.ASCII.GetBytes(data.HWVersion);
                                Buffer.BlockCopy(hwVersion, 0, buffer, 45, Math.Min(4, hwVersion.Length));
                        }
                        buffer[49] = data.ChannelType;
                        buffer[50] = data.PortCount;
                        for (int i = 0; i < DeviceAliveMessageData.MaxPorts; ++i) {
                                // Port i goes to offset 51 + 2·i, so port 15 lands at 81–82, the
                                // last two bytes. BitConverter writes in the host's byte order.
                                // All 16 slots are written regardless of PortCount.
                                Buffer.BlockCopy(BitConverter.GetBytes(data.PortsAvailable[i]), 0, buffer, 51 + (i * sizeof(ushort)), sizeof(ushort));
                        }

                        return new DeviceNet.Messaging.Message(MessageID.DeviceAlive, buffer);
                }

                DeviceAliveMessageData DeviceNet.Messaging.IMessageFormatter<DeviceAliveMessageData>.Deserialize(DeviceNet.Messaging.Message message) {
                        var ret = new DeviceAliveMessageData();

                        // Payloads longer than 83 bytes are accepted and the surplus is ignored;
                        // shorter ones throw ArgumentException before any field is read.
                        byte[] buffer = message.Payload;

                        // Make sure the payload isn't too short to read the expected data
                        if (buffer.Length < DataLength)
                                throw new ArgumentException("The message payload is not long enough!", "payload");

                        // Copy the buffer into memory
                        ret.ProductName = Encoding.ASCII.GetString(buffer, 0, 20).Trim(new char[] { '\0' });
                        // Trim removes zero bytes only at the ends, so a value written shorter
                        // than its slot reads back as it was sent, while embedded zeros and any
                        // spaces stay.
                        ret.SerialNumber = Encoding.ASCII.GetString(buffer, 20, 8).Trim(new char[] { '\0' });
                        ret.ModelNumber = Encoding.ASCII.GetString(buffer, 28, 8).Trim(new char[] { '\0' });
                        ret.DateOfManufacture = Encoding.ASCII.GetString(buffer, 36, 9).Trim(new char[] { '\0' });
                        ret.HWVersion = Encoding.ASCII.GetString(buffer, 45, 4).Trim(new char[] { '\0' });
                        ret.ChannelType = buffer[49];
                        ret.PortCount = buffer[50];
                        for (int i = 0; i < ret.PortsAvailable.Length; ++i) {
                                // Reads each port in the same host byte order that Serialize uses.
                                // PortCount is not applied, so unused slots come back as whatever
                                // the sender wrote.
                                ret.PortsAvailable[i] = BitConverter.ToUInt16(buffer, 51 + (i * sizeof(ushort)));
                        }

                        return ret;
                }

                /// <summary>
                /// The data length to serialize/deserialize (83 bytes).
                /// </summary>
                private const int DataLength = 83;

                /// <summary>
                /// Default constructor.
                /// </summary>
                public DeviceAliveMessageDataFormatter() { }
        }
}
