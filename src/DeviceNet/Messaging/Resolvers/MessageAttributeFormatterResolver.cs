/*
 * Resolves a formatter for a type from the MessageFormatterAttribute on that type. Each formatter
 * is built once per type and kept in a generic static class. The first GetFormatter call for a T
 * runs FormatterCache<T>'s static constructor. A type without the attribute leaves the field null,
 * which the verifying extension reports as not registered. The constructor is private, so Instance
 * is the object callers use.
 */
using System;
using System.Reflection;

namespace DeviceNet.Messaging.Resolvers
{
    internal sealed class MessageAttributeFormatterResolver : IMessageFormatterResolver
    {
        private MessageAttributeFormatterResolver()
        {
        }

        public static IMessageFormatterResolver Instance = new MessageAttributeFormatterResolver();

        public IMessageFormatter<T> GetFormatter<T>()
        {
            return FormatterCache<T>.formatter;
        }

        private static class FormatterCache<T>
        {
            /// <summary>
            /// Set only by the static constructor; it stays null when T has no attribute.
            /// </summary>
            public static readonly IMessageFormatter<T> formatter;

            static FormatterCache()
            {
                var atr = typeof(T).GetTypeInfo().GetCustomAttribute<MessageFormatterAttribute>();
                if (atr == null)
                {
                    return;
                }

                try
                {
                    // An open generic formatter is closed over T: a formatter declared as
                    // Formatter<> on type X is created as Formatter<X>.
                    if (atr.FormatterType.IsGenericType && !atr.FormatterType.GetTypeInfo().IsConstructedGenericType)
                    {
                        formatter = (IMessageFormatter<T>)Activator.CreateInstance(atr.FormatterType.MakeGenericType(typeof(T)), atr.Arguments);
                    }
                    else
                    {
                        formatter = (IMessageFormatter<T>)Activator.CreateInstance(atr.FormatterType, atr.Arguments);
                    }
                }
                catch (Exception ex)
                {
                    // throw the exception in static constructor so just throw whole exception
                    throw new InvalidOperationException("Can not create formatter from MessageFormatterAttribute, check the target formatter is public and has constructor with right argument. FormatterType:" + atr.FormatterType.Name, ex);
                }
            }
        }
    }
}
