/*
 * Returns the message formatter for a given payload type T.
 */
namespace DeviceNet.Messaging
{
    internal interface IMessageFormatterResolver
    {
        IMessageFormatter<T> GetFormatter<T>();
    }
}
