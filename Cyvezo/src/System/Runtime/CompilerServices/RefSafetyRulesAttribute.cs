// ReSharper disable once CheckNamespace
using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Applies only to modules, at most once each, and is not inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        /// <summary>
        /// Holds the constructor argument unchanged.
        /// </summary>
        public readonly int Version;

        public RefSafetyRulesAttribute(int version)
        {
            Version = version;
        }
    }
}
