// Stand-in for MvvmCross 5.1 (not served): marks a view property that a binding clears when it ends.
using System;

namespace MvvmCross.Binding.Attributes
{
    /// <summary>
    /// When a binding to the marked property is disposed, the property is set to null, so the
    /// view lets go of what the view model gave it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MvxSetToNullAfterBindingAttribute : Attribute
    {
    }
}
