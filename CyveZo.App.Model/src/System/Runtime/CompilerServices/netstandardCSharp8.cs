/*
 * Supplies internal copies of attribute types that newer C# language features refer to, so that
 * code using those features builds on frameworks that lack them.
 */
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
    internal sealed class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        public RefSafetyRulesAttribute(int version) => Version = version;
    }


    internal sealed class IsReadOnlyAttribute : Attribute { }
}

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute { }
}
