/*
 * Holds a single byte flag for a class, struct, method, interface or delegate, where
 * NullableAttribute holds an array.
 */
using System;

namespace System.Runtime.CompilerServices
{
#pragma warning disable S2344
    [AttributeUsage(AttributeTargets.Class
                    | AttributeTargets.Struct
                    | AttributeTargets.Method
                    | AttributeTargets.Interface
                    | AttributeTargets.Delegate,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed partial class NullableContextAttribute : Attribute
#pragma warning restore
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }
}
