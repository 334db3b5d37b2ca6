/*
 * Names the formatter class for a type or member, with optional constructor arguments. The
 * attribute resolver reads it from types and hands FormatterType and Arguments to
 * Activator.CreateInstance.
 */
using System;

namespace DeviceNet.Messaging
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Interface |
        AttributeTargets.Struct |
        AttributeTargets.Property |
        AttributeTargets.Field,
        AllowMultiple = false,
        Inherited = true
    )]
    internal class MessageFormatterAttribute : Attribute
    {
        public Type FormatterType { get; private set; }

        public object[] Arguments { get; private set; }

        /// <summary>
        /// With this constructor Arguments stays null, and Activator then calls the formatter's
        /// parameterless constructor.
        /// </summary>
        public MessageFormatterAttribute(Type formatterType)
        {
            this.FormatterType = formatterType;
        }

        /// <summary>
        /// Arguments must match a constructor of the formatter, or the resolver throws.
        /// </summary>
        public MessageFormatterAttribute(Type formatterType, params object[] arguments)
        {
            this.FormatterType = formatterType;
            this.Arguments = arguments;
        }
    }
}
