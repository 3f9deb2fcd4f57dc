/// This empty class is to provides support for the "IsReadonly" advanced C# features.
using System;

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// The compiler uses this marker for attribute types it embeds itself, which the target
    /// framework does not provide.
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Assembly |
        AttributeTargets.Module |
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Enum |
        AttributeTargets.Interface |
        AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
