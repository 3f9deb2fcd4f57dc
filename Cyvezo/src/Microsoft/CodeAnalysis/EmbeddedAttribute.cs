using System;
// ReSharper disable once CheckNamespace


namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Has no members; it carries meaning only by where it is applied.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
