using System;

namespace Gandalf.NavigationFlow
{
    /// <summary>
    /// Marks a class for the navigation flow; it counts as part of the navigation unless false is
    /// passed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NavigationFlowAttribute : Attribute
    {
        public NavigationFlowAttribute(bool isPartOfNavigation = true)
        {
            IsPartOfNavigation = isPartOfNavigation;
        }

        public bool IsPartOfNavigation { get; private set; }
    }
}
