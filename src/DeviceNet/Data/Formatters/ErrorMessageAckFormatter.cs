/*
 * Converts ErrorMessageAckData to and from a 4-byte ErrorAck payload that carries only the
 * transaction ID. A shared instance is available through Default.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DeviceNet.Data.Formatters {
        internal class ErrorMessageAckFormatter : DeviceNet.Messaging.IMessageFormatter<ErrorMessageAckData> {
                [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes",
                    Justification = "Idiomatic way of doing this.")]
                public static DeviceNet.Messaging.IMessageFormatter<ErrorMessageAckData> DefaultMessageFormatter { get { return Default; } }
                public static readonly ErrorMessageAckFormatter Default = new ErrorMessageAckFormatter();
                /// <summary>
                /// Exactly the size of one uint, the transaction ID.
                /// </summary>
                private const int DataLength = 4;

                DeviceNet.Messaging.Message DeviceNet.Messaging.IMessageFormatter<ErrorMessageAckData>.Serialize(ErrorMessageAckData data) {
                        // The ID is copied as the 4 bytes BitConverter yields, in the host's byte
                        // order, and Deserialize reads it back the same way.
                        byte[] buffer = new byte[DataLength];
                        // Serialize the message to the buffer array
                        Buffer.BlockCopy(BitConverter.GetBytes(data.TransactionID), 0, buffer, 0, 4);
                        return new DeviceNet.Messaging.Message(MessageID.ErrorAck, buffer);
                }

                ErrorMessageAckData DeviceNet.Messaging.IMessageFormatter<ErrorMessageAckData>.Deserialize(DeviceNet.Messaging.Message message) {
                        ErrorMessageAckData d = new ErrorMessageAckData();
                        byte[] buffer = message.Payload;
                        // Payloads of at least 4 bytes are accepted and only the first 4 are read;
                        // shorter ones throw ArgumentException.
                        if (buffer.Length < DataLength)
                                throw new ArgumentException("The message payload is not long enough!", "payload");
                        d.TransactionID = BitConverter.ToUInt32(buffer, 0);
                        return d;
                }

                public ErrorMessageAckFormatter() { }
        }
}
