/*
 * Maps PingResponseData to an 8-byte PingResponse message and back;
 * DeviceTcpChannel.IsConnectedPing checks its result and inverse test data.
 */
using System;
using DeviceNet.Messaging;

namespace DeviceNet.Data.Formatters
{
    public class PingResponseDataFormatter : IMessageFormatter<PingResponseData>
    {
        private const int DataLength = 8;

        public static readonly PingResponseDataFormatter Default = new PingResponseDataFormatter();

        Message IMessageFormatter<PingResponseData>.Serialize(PingResponseData data)
        {
            byte[] payload = new byte[DataLength];
            // Result as a uint at offset 0, inverse test data at offset 4, both in the machine's
            // byte order.
            Buffer.BlockCopy(BitConverter.GetBytes((uint)data.Result), 0, payload, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(data.TestDataInverse), 0, payload, 4, 4);
            return new Message(MessageID.PingResponse, payload);
        }

        PingResponseData IMessageFormatter<PingResponseData>.Deserialize(Message message)
        {
            PingResponseData retval = new PingResponseData();

            byte[] payload = message.Payload;
            // Only a minimum length is checked, and a result value outside PingResult is cast
            // through unchanged.
            if (payload.Length < DataLength)
                throw new ArgumentException("The message payload is not long enough!", nameof(payload));

            retval.Result = (PingResult)BitConverter.ToUInt32(payload, 0);
            retval.TestDataInverse = BitConverter.ToUInt32(payload, 4);

            return retval;
        }
    }
}
