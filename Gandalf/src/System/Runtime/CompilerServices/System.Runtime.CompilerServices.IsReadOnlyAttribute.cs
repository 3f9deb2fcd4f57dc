/// This empty class is to provides support for the "IsReadonly" advanced C# features.
using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared locally so the compiler can emit readonly metadata on a .NET Standard 2.0 target,
    /// which lacks this type.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Parameter, Inherited = false, AllowMultiple = false)]
    sealed class IsReadOnlyAttribute : Attribute
    {
    }
}
