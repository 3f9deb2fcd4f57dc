using System;

namespace Gandalf.NavigationFlow
{
    /// <summary>
    /// Marks a class for the navigation flow; it counts as part of the navigation unless false is
    /// passed. A start page (startFlow, or IsStartPage) begins a flow and is not itself a step.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class NavigationFlowAttribute : Attribute
    {
        public NavigationFlowAttribute(bool isPartOfNavigation = true, bool startFlow = false)
        {
            IsPartOfNavigation = isPartOfNavigation;
            IsStartPage = startFlow;
        }

        public bool IsPartOfNavigation { get; private set; }

        public bool IsStartPage { get; set; }
    }
}
