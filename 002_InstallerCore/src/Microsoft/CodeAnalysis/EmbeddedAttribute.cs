/*
 * Empty sealed marker attribute that carries no data or behaviour.
 */
using System;

namespace Microsoft.CodeAnalysis
{
#pragma warning disable
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
