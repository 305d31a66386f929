/*
 * Internal attribute storing nullability flags as a byte array. It can go once on classes, events,
 * fields, generic parameters, parameters, properties and return values, and it is not inherited.
 */
#pragma warning disable

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Event |
        AttributeTargets.Field |
        AttributeTargets.GenericParameter |
        AttributeTargets.Parameter |
        AttributeTargets.Property |
        AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps a single flag in a one-element array.
        /// </summary>
        public NullableAttribute(byte value)
        {
            this.NullableFlags = new byte[] { value };
        }

        /// <summary>
        /// Stores the passed array reference itself.
        /// </summary>
        public NullableAttribute(byte[] value)
        {
            this.NullableFlags = value;
        }
    }
}
