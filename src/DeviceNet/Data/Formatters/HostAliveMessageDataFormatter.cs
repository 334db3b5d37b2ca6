/*
 * Converts host-alive data to and from a fixed 49-byte HostAlive message: three ASCII text fields
 * in zero-padded slots followed by a group number byte, with a shared Default instance serving
 * both directions.
 */
using System;
using DeviceNet.Messaging;

namespace DeviceNet.Data.Formatters
{
    internal class HostAliveMessageDataFormatter : IMessageFormatter<HostAliveMessageData>
    {
        public static IMessageFormatter<HostAliveMessageData> DefaultMessageFormatter
        {
            get => Default;
        }

        private const int DataLength = 49;

        public static readonly IMessageFormatter<HostAliveMessageData> Default = new HostAliveMessageDataFormatter();

        Message IMessageFormatter<HostAliveMessageData>.Serialize(HostAliveMessageData data)
        {
            // Layout: product name in bytes 0–19, target name in 20–39, serial number in 40–47,
            // group number at 48. Longer text is cut, so a 25-character product name keeps its
            // first 20 characters.
            byte[] payload = new byte[DataLength];

            // Null, empty or blank strings leave their slot all zeros.
            if (!String.IsNullOrWhiteSpace(data.ProductName))
            {
                byte[] productName = System.Text.Encoding.ASCII.GetBytes(data.ProductName);
                Buffer.BlockCopy(productName, 0, payload, 0, Math.Min(20, productName.Length));
            }

            if (!String.IsNullOrWhiteSpace(data.TargetName))
            {
                byte[] targetName = System.Text.Encoding.ASCII.GetBytes(data.TargetName);
                Buffer.BlockCopy(targetName, 0, payload, 20, Math.Min(20, targetName.Length));
            }

            if (!String.IsNullOrWhiteSpace(data.SerialNumber))
            {
                byte[] serialNumber = System.Text.Encoding.ASCII.GetBytes(data.SerialNumber);
                Buffer.BlockCopy(serialNumber, 0, payload, 40, Math.Min(8, serialNumber.Length));
            }

            payload[48] = data.GroupNumber;

            return new Message(MessageID.HostAlive, payload);
        }

        HostAliveMessageData IMessageFormatter<HostAliveMessageData>.Deserialize(Message message)
        {
            HostAliveMessageData retval = new HostAliveMessageData();

            byte[] payload = message.Payload;
            // Only a minimum length is enforced; bytes past offset 48 are ignored.
            if (payload.Length < DataLength)
                throw new ArgumentException("The message payload is not long enough!", nameof(payload));

            // Trim strips the zero padding from both ends, so text written by Serialize returns
            // unchanged unless it was cut or held characters ASCII cannot represent.
            retval.ProductName = System.Text.Encoding.ASCII.GetString(payload, 0, 20).Trim('\0');
            retval.TargetName = System.Text.Encoding.ASCII.GetString(payload, 20, 20).Trim('\0');
            retval.SerialNumber = System.Text.Encoding.ASCII.GetString(payload, 40, 8).Trim('\0');
            retval.GroupNumber = payload[48];

            return retval;
        }
    }
}
