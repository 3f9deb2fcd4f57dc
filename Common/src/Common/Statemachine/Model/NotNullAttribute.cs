using System;

namespace Common.Statemachine.Model
{
    /// <summary>
    /// Marks a parameter, field or return value that should not be null; only a note to the reader.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.ReturnValue)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
