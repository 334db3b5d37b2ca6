/*
 * Fetches a formatter from a resolver and turns two failure modes into clearer errors. A
 * type-initializer failure is unwrapped to its innermost exception. A null formatter raises
 * FormatterNotRegisteredException, naming the type and the resolver.
 */
using System;

namespace DeviceNet.Messaging
{
    // Exception from Verify
    internal class FormatterNotRegisteredException : Exception
    {
        public FormatterNotRegisteredException(string message) : base(message)
        {
        }
    }

    internal static class MessageFormatterResolverExtensions
    {
        public static IMessageFormatter<T> GetFormatterWithVerify<T>(this IMessageFormatterResolver resolver)
        {
            IMessageFormatter<T> formatter;
            try
            {
                formatter = resolver.GetFormatter<T>();
            }
            catch (TypeInitializationException ex)
            {
                Exception e = ex;
                // The attribute resolver builds formatters in a static constructor, so its errors
                // arrive wrapped; this walks down to the deepest inner exception and throws that
                // one.
                while (e.InnerException != null) { e = e.InnerException; }
                throw e;
            }
            if (formatter == null)
            {
                throw new FormatterNotRegisteredException(typeof(T).FullName + " is not registered in this resolver. resolver:" + resolver.GetType().Name);
            }

            return formatter;
        }
    }
}
