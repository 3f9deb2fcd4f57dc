// Stand-in for MvvmCross 5.1 (not served): where a fragment view is shown.
using System;

namespace MvvmCross.Droid.Shared.Attributes
{
    /// <summary>
    /// The fragment is shown in the view with id FragmentContentId of an activity whose view
    /// model is a ParentActivityViewModelType. A fragment may name several such activities.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxFragmentAttribute : Attribute
    {
        public MvxFragmentAttribute(Type parentActivityViewModelType, int fragmentContentId, bool addToBackStack = false)
        {
            ParentActivityViewModelType = parentActivityViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
        }

        public Type ParentActivityViewModelType { get; }

        public int FragmentContentId { get; }

        public bool AddToBackStack { get; }
    }
}
