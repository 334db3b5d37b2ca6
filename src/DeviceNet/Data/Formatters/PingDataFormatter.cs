/*
 * Maps PingData to an 8-byte Ping message and back: the ping type as a uint at offset 0 and the
 * test data at offset 4, both in the machine's byte order.
 */
using System;
using DeviceNet.Messaging;

namespace DeviceNet.Data.Formatters
{
    internal class PingDataFormatter : IMessageFormatter<PingData>
    {
        public static IMessageFormatter<PingData> DefaultMessageFormatter
        {
            get => Default;
        }

        private const int DataLength = 8;

        public static readonly PingDataFormatter Default = new PingDataFormatter();

        Message IMessageFormatter<PingData>.Serialize(PingData data)
        {
            byte[] payload = new byte[DataLength];
            // The enum is cast to uint so it fills exactly four bytes.
            Buffer.BlockCopy(BitConverter.GetBytes((uint)data.PingType), 0, payload, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(data.TestData), 0, payload, 4, 4);
            return new Message(MessageID.Ping, payload);
        }

        PingData IMessageFormatter<PingData>.Deserialize(Message message)
        {
            PingData retval = new PingData();

            byte[] payload = message.Payload;
            // Longer payloads are accepted with their extra bytes ignored, and the type is cast
            // back without checking that it is a defined PingType.
            if (payload.Length < DataLength)
                throw new ArgumentException("The message payload is not long enough!", nameof(payload));

            retval.PingType = (PingType)BitConverter.ToUInt32(payload, 0);
            retval.TestData = BitConverter.ToUInt32(payload, 4);

            return retval;
        }
    }
}
