/*
 * Converts values to and from Message objects through the formatter a resolver gives for T; a
 * missing formatter raises an error. Default uses the attribute-based resolver.
 */
namespace DeviceNet.Messaging
{
    internal sealed class MessageSerializer
    {
        public static readonly MessageSerializer Default = new MessageSerializer(Resolvers.MessageAttributeFormatterResolver.Instance);

        private readonly IMessageFormatterResolver resolver;

        public MessageSerializer(IMessageFormatterResolver resolver)
        {
            this.resolver = resolver;
        }

        public Message Serialize<T>(in T data)
        {
            // The formatter is looked up on every call; the attribute resolver caches it per type,
            // so repeat lookups are cheap.
            return resolver.GetFormatterWithVerify<T>().Serialize(data);
        }

        public T Deserialize<T>(Message message)
        {
            return resolver.GetFormatterWithVerify<T>().Deserialize(message);
        }
    }
}
