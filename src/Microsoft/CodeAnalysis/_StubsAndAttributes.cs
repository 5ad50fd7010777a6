/*
 * Declares internal, sealed attribute types in the Microsoft.CodeAnalysis and
 * System.Runtime.CompilerServices namespaces. The two nullable attributes only store the byte
 * flags their constructors receive, and AttributeUsage limits where each may appear, at most once
 * per target.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
        public EmbeddedAttribute() { }
    }
}


namespace System.Runtime.CompilerServices
{
    using System;

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Property |
        AttributeTargets.Field |
        AttributeTargets.Event |
        AttributeTargets.Parameter |
        AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// Holds one flag per entry. The single-byte constructor wraps its value in a one-element
        /// array, while the array constructor keeps the array it is given.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flag) => NullableFlags = new byte[] { flag };
        public NullableAttribute(byte[] flag) => NullableFlags = flag;
    }

    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Method |
        AttributeTargets.Interface |
        AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte flag) => Flag = flag;
    }
}
