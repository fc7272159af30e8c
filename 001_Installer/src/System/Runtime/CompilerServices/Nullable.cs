/*
 * Declares the attribute types the C# compiler uses to record nullable-reference annotations, in
 * the namespaces it looks for, so annotations work where the target framework lacks them. Warnings
 * are turned off for the whole file.
 */
#pragma warning disable
namespace System.Runtime.CompilerServices
{
	[AttributeUsage(
	    AttributeTargets.Class |
	    AttributeTargets.Event |
	    AttributeTargets.Property |
	    AttributeTargets.Field |
	    AttributeTargets.Parameter |
	    AttributeTargets.ReturnValue |
	    AttributeTargets.GenericParameter,
	    AllowMultiple = false,
	    Inherited = false)]
	internal sealed class NullableAttribute : Attribute
	{
		/// <summary>
		/// Holds one byte per type position: 0 means oblivious, 1 not annotated and 2 annotated.
		/// </summary>
		public readonly byte[] NullableFlags;

		public NullableAttribute(byte b)
		{
			// The single-byte form applies the same flag to every position of the type.
			NullableFlags = new[] { b };
		}

		public NullableAttribute(byte[] b)
		{
			NullableFlags = b;
		}
	}

	[AttributeUsage(
	    AttributeTargets.Class |
	    AttributeTargets.Struct |
	    AttributeTargets.Method |
	    AttributeTargets.Interface |
	    AttributeTargets.Delegate,
	    AllowMultiple = false,
	    Inherited = false)]
	internal sealed class NullableContextAttribute : Attribute
	{
		/// <summary>
		/// Default flag for the members inside the marked type or method that carry no
		/// NullableAttribute of their own.
		/// </summary>
		public readonly byte Flag;

		public NullableContextAttribute(byte b)
		{
			Flag = b;
		}
	}
}

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// The compiler recognizes this marker for attribute types that an assembly embeds for its own
    /// use.
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
#pragma warning restore
