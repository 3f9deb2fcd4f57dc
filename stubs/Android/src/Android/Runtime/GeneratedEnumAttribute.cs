// Stand-in for Mono.Android (not served): Android.Runtime.GeneratedEnumAttribute, marks an int the binding made an enum.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
