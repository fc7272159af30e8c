/*
 * Attribute in System.Runtime.CompilerServices that records nullability flags as a byte array on a
 * class, property, field, event, parameter, return value or generic parameter.
 */
using System;

namespace System.Runtime.CompilerServices
{
#pragma warning disable S2344
    [AttributeUsage(AttributeTargets.Class
                    | AttributeTargets.Property
                    | AttributeTargets.Field
                    | AttributeTargets.Event
                    | AttributeTargets.Parameter
                    | AttributeTargets.ReturnValue
                    | AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
#pragma warning restore
    {
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Wraps the single flag in a one-element array, so NullableFlags has the same shape
        /// whichever constructor is used.
        /// </summary>
        public NullableAttribute(byte flag)
        {
            NullableFlags = new byte[] { flag };
        }

        public NullableAttribute(byte[] flags)
        {
            NullableFlags = flags;
        }
    }
}
