/*
 * Converts between a typed payload and a Message, in both directions.
 */
namespace DeviceNet.Messaging
{
    internal interface IMessageFormatter<T>
    {
        Message Serialize(T data);
        T Deserialize(Message message);
    }
}
