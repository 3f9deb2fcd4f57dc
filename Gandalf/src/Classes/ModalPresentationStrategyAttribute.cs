/*
 * Marks a class with a parent view type. A class may carry several of these, and subclasses do not
 * inherit them.
 */
using System;

namespace Gandalf.Classes
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class ModalPresentationStrategyAttribute : Attribute
    {
        public ModalPresentationStrategyAttribute(Type parentViewType)
        {
            ParentViewType = parentViewType;
        }

        public Type ParentViewType { get; }
    }
}
