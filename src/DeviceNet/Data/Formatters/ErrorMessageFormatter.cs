/*
 * Converts ErrorMessageData to and from a 9-byte Error payload. The transaction ID is in bytes 0–3
 * and the error code in 4–7, both in host byte order, and the severity is in byte 8. A shared
 * instance is available through Default.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DeviceNet.Data.Formatters {
        internal class ErrorMessageFormatter : DeviceNet.Messaging.IMessageFormatter<ErrorMessageData> {
                [SuppressMessage("Microsoft.Design", "CA1000:DoNotDeclareStaticMembersOnGenericTypes",
                    Justification = "Idiomatic way of doing this.")]
                public static DeviceNet.Messaging.IMessageFormatter<ErrorMessageData> DefaultMessageFormatter { get { return Default; } }

                public static readonly ErrorMessageFormatter Default = new ErrorMessageFormatter();

                private const int DataLength = 9;

                DeviceNet.Messaging.Message DeviceNet.Messaging.IMessageFormatter<ErrorMessageData>.Serialize(ErrorMessageData data) {
                        byte[] buffer = new byte[DataLength];
                        // Serialize the message to the buffer array
                        Buffer.BlockCopy(BitConverter.GetBytes(data.TransactionID), 0, buffer, 0, 4);
                        Buffer.BlockCopy(BitConverter.GetBytes(data.ErrorCode), 0, buffer, 4, 4);
                        // Severity takes a single byte, so its value must fit in 0–255 to read
                        // back as sent.
                        buffer[8] = (byte)data.Severity;
                        return new DeviceNet.Messaging.Message(MessageID.Error, buffer);
                }

                ErrorMessageData DeviceNet.Messaging.IMessageFormatter<ErrorMessageData>.Deserialize(DeviceNet.Messaging.Message message) {
                        ErrorMessageData d = new ErrorMessageData();
                        byte[] buffer = message.Payload;
                        // Longer payloads are accepted with the extra bytes ignored; shorter ones
                        // throw before any field is read.
                        if (buffer.Length < DataLength)
                                throw new ArgumentException("The message payload is not long enough!", "payload");

                        d.TransactionID = BitConverter.ToUInt32(buffer, 0);
                        d.ErrorCode = BitConverter.ToUInt32(buffer, 4);
                        // The byte is cast straight to ErrorSeverity with no range check, so a
                        // value with no named member comes through as an unnamed enum value.
                        d.Severity = (ErrorSeverity)buffer[8];
                        return d;
                }

                public ErrorMessageFormatter() { }
        }
}
