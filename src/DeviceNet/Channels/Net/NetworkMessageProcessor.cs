/*
 * Reassembles messages from raw byte chunks received over the network. Post queues each chunk in a
 * dataflow buffer that feeds a TransformManyBlock running FrameMessages; complete messages pass to
 * a second buffer exposed as an observable, and nulls go to a null target. A single MessageFrame
 * carries partial header and payload state across chunks, which relies on the transform block's
 * default of handling one chunk at a time. Each frame is a 6-byte header, a UInt16 message ID and
 * an Int32 payload length, followed by the payload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks.Dataflow;
using DeviceNet.Messaging;

namespace DeviceNet.Channels.Net {
    internal class NetworkMessageProcessor {
        private readonly BufferBlock<RawMessage> rawMessageQueue;
        private readonly BufferBlock<NetworkMessage> messageQueue;
        private readonly IPropagatorBlock<RawMessage, NetworkMessage> rawMessageProcessor;

        private readonly MessageFrame messageFrame;

        public IObservable<NetworkMessage> NetworkMessageObservable { get; }

        
        public NetworkMessageProcessor() {
            messageFrame = new MessageFrame(6);
            
            rawMessageQueue = new BufferBlock<RawMessage>();
            rawMessageProcessor =
                new TransformManyBlock<RawMessage, NetworkMessage>(FrameMessages);
            messageQueue = new BufferBlock<NetworkMessage>();

            
            rawMessageQueue.LinkTo(rawMessageProcessor);
            // Only non-null messages reach the output queue; the NullTarget link takes anything
            // else so it cannot block the transform block's output.
            rawMessageProcessor.LinkTo(messageQueue, x => (x != null));
            rawMessageProcessor.LinkTo(DataflowBlock.NullTarget<NetworkMessage>());

            NetworkMessageObservable = messageQueue.AsObservable();
        }


        /// <summary>
        /// reset drops any partial message before this chunk is parsed.
        /// </summary>
        public void Post(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, byte[] data, bool reset)
        {
            rawMessageQueue.Post(new RawMessage(localEndPoint, remoteEndPoint, data, reset));
        }

        
        private IEnumerable<NetworkMessage> FrameMessages(RawMessage msg)
        {
            // Chunks without a sender or data yield nothing and leave the framing state untouched.
            if (msg.RemoteEndPoint == null || msg.Data == null)
            {
                return Enumerable.Empty<NetworkMessage>();
            }

            var remoteEndPoint = msg.RemoteEndPoint;
            var data = msg.Data;

            var frame = messageFrame;
            if (msg.Reset)
            {
                frame.Reset();
            }

            var offset = 0;
            
            // A chunk from a different sender than the one mid-frame discards the partial message;
            // the initial endpoint is Any:0, so the first real chunk also resets.
            if (!frame.RemoteEndPoint.Equals(remoteEndPoint))
            {
                frame.Reset();
                frame.RemoteEndPoint = remoteEndPoint;
            }
            
            var arrayLength = data.Length;
            var remainingBytes = arrayLength - offset;

            var processed = new List<NetworkMessage>();

            // A header that announces an empty payload still needs one pass of the Payload state.
            while ((remainingBytes = arrayLength - offset) > 0 || (frame.State == FrameMessageState.Payload && frame.PayloadFinished))
            {
                switch (frame.State)
                {
                    case FrameMessageState.Header:
                    {
                        // Header bytes can arrive split across chunks: with 4 bytes in one chunk
                        // and 2 in the next, the first pass stores 4 and stays in Header, and the
                        // next pass completes it.
                        var bytesToCopy = Math.Min(frame.RemainingHeaderByteCount, remainingBytes);
                        Buffer.BlockCopy(data, offset, frame.HeaderBuffer, frame.HeaderBufferOffset, bytesToCopy);

                        offset += bytesToCopy;
                        frame.HeaderBufferOffset += bytesToCopy;
                        // The return value is ignored here; a negative announced length resets the
                        // frame, and the following bytes are read as a new header.
                        frame.NextState();
                        break;
                    }
                        
                    case FrameMessageState.Payload:
                    {
                        var bytesToCopy = Math.Min(frame.RemainingPayloadByteCount, remainingBytes);
                        // bytesToCopy is 0 on the empty-payload pass, so nothing is grown or
                        // copied before NextState emits the message.
                        frame.EnsurePayloadCapacity(frame.PayloadBufferOffset + bytesToCopy);
                        Buffer.BlockCopy(data, offset, frame.PayloadBuffer, frame.PayloadBufferOffset, bytesToCopy);

                        offset += bytesToCopy;
                        frame.PayloadBufferOffset += bytesToCopy;

                        if (frame.NextState())
                        {
                            // The message ID is the first two header bytes in machine byte order;
                            // the emitted Message keeps the frame's current payload array.
                            processed.Add(new NetworkMessage(msg.LocalEndPoint, frame.RemoteEndPoint,
                                new Message(BitConverter.ToUInt16(frame.HeaderBuffer, 0), frame.PayloadBuffer)));
                        }

                        break;
                    }
                }
            }

            return processed;
        }
        
        private class RawMessage
        {
            public IPEndPoint LocalEndPoint { get; }
            public IPEndPoint RemoteEndPoint { get; }
            public byte[] Data { get; }
            public bool Reset { get; }
            
            public RawMessage(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, byte[] data, bool reset) {
                LocalEndPoint = localEndPoint;
                RemoteEndPoint = remoteEndPoint;
                Data = data;
                Reset = reset;
            }
        }

        private class MessageFrame
        {
            public IPEndPoint RemoteEndPoint { get; set; }

            public byte[] HeaderBuffer { get; }
            public int HeaderBufferOffset { get; set; }
            
            public byte[] PayloadBuffer { get; set; }
            public int PayloadBufferOffset { get; set; }
            public int PayloadLength { get; set; }

            
            public FrameMessageState State { get; set; }

            public int RemainingHeaderByteCount => HeaderBuffer.Length - HeaderBufferOffset;

            public bool HeaderFinished => HeaderBufferOffset >= HeaderBuffer.Length;

            public int RemainingPayloadByteCount => PayloadLength - PayloadBufferOffset;

            public bool PayloadFinished => PayloadBufferOffset >= PayloadLength;

            /// <summary>
            /// Grows by doubling, capped at PayloadLength, and copies only the filled prefix. With
            /// a 1000-byte payload arriving 100 bytes at a time, sizes go 100, 200, 400, 800, 1000,
            /// so the finished buffer is exactly the announced length.
            /// </summary>
            public void EnsurePayloadCapacity(int required)
            {
                if (PayloadBuffer.Length >= required)
                {
                    return;
                }

                var newSize = Math.Min(PayloadLength, Math.Max(required, PayloadBuffer.Length * 2));
                var buffer = new byte[newSize];
                Buffer.BlockCopy(PayloadBuffer, 0, buffer, 0, PayloadBufferOffset);
                PayloadBuffer = buffer;
            }

            

            public MessageFrame(int headerLength)
            {
                RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                HeaderBuffer = new byte[headerLength];
                State = FrameMessageState.Header;
            }
            
            /// <summary>
            /// Returns true when the header completes with a valid length, or when the payload
            /// completes. Reset clears only offsets and state, so after a true return the caller
            /// can still read the header ID and the payload buffer.
            /// </summary>
            public bool NextState()
            {
                switch (State)
                {
                    case FrameMessageState.Header:
                    {
                        if (HeaderFinished)
                        {
                            const int payloadLengthOffset = 2;
                            // Header bytes 2 to 5 hold the payload length as a machine-order
                            // Int32.
                            var payloadLength = BitConverter.ToInt32(HeaderBuffer, payloadLengthOffset);

                            if (payloadLength < 0)
                            {
                                Reset();
                                return false;
                            }

                            PayloadLength = payloadLength;
                            // A fresh empty buffer per message: growth always allocates a new
                            // array, so a payload already handed out in a Message is never
                            // overwritten.
                            PayloadBuffer = Array.Empty<byte>();

                            State = FrameMessageState.Payload;
                            return true;
                        }
                            
                        break;
                    }

                    case FrameMessageState.Payload:
                    {
                        if (PayloadFinished)
                        {
                            Reset();
                            return true;
                        }
                            
                        break;
                    }
                }

                return false;
            }

            public void Reset()
            {
                HeaderBufferOffset = 0;
                PayloadBufferOffset = 0;
                    
                State = FrameMessageState.Header;
            }
        }
        
        private enum FrameMessageState
        {
            Header,
            Payload
        }
    }
}
