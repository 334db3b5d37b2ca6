/*
 * Holds a message ID and payload and writes them into one byte array: a 6-byte header followed by
 * the payload.
 */
using System;
using static System.BitConverter;

namespace DeviceNet.Messaging
{
    internal class Message
    {
        public Message(ushort id, byte[] payload)
        {
            ID = id;
            Payload = payload;
        }

        public ushort ID { get; }

        public int PayloadSize => Payload.Length;

        public byte[] Payload { get; }

        public void Serialize(out byte[] data)
        {
            // The layout is 2 ID bytes, then the payload length as a 4-byte int, then the payload
            // at offset 6, all in BitConverter's machine byte order. For example, a 3-byte payload
            // gives 9 bytes.
            byte[] messageData = new byte[PayloadSize + 6];

            Buffer.BlockCopy(GetBytes(ID), 0, messageData, 0, 2);
            Buffer.BlockCopy(GetBytes(PayloadSize), 0, messageData, 2, 4);
            Buffer.BlockCopy(Payload, 0, messageData, 6, PayloadSize);

            data = messageData;
        }
    }
}
