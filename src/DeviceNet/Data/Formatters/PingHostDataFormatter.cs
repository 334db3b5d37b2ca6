/*
 * Maps PingHostData to a 4-byte message whose payload is the test word and whose message ID alone
 * carries the request or response distinction.
 */
using System;
using DeviceNet.Messaging;

namespace DeviceNet.Data.Formatters
{
    internal class PingHostDataFormatter : IMessageFormatter<PingHostData>
    {
        public static IMessageFormatter<PingHostData> DefaultMessageFormatter
        {
            get => Default;
        }

        private const int DataLength = 4;

        public static readonly PingHostDataFormatter Default = new PingHostDataFormatter();

        Message IMessageFormatter<PingHostData>.Serialize(PingHostData data)
        {
            byte[] payload = new byte[DataLength];
            Buffer.BlockCopy(BitConverter.GetBytes(data.TestWord), 0, payload, 0, 4);
            // IsResponse picks PingHostResponse or PingHost; it is not written into the payload.
            return new Message(data.IsResponse ? MessageID.PingHostResponse : MessageID.PingHost, payload);
        }

        PingHostData IMessageFormatter<PingHostData>.Deserialize(Message message)
        {
            PingHostData retval = new PingHostData();

            byte[] payload = message.Payload;
            if (payload.Length < DataLength)
                throw new ArgumentException("The message payload is not long enough!", nameof(payload));

            // Any ID other than PingHostResponse, PingHost included, reads back as a request.
            retval.IsResponse = message.ID == MessageID.PingHostResponse;
            // Byte order follows the machine, matching BitConverter.GetBytes in Serialize.
            retval.TestWord = BitConverter.ToUInt32(payload, 0);

            return retval;
        }
    }
}
