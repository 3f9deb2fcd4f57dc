/*
 * A page element that shows a toggle label with an arrow icon and reveals a list of details
 * elements when expanded. Toggling IsExpanded, directly or through ExpandCollapsCommand, raises a
 * change for CurrentIcon. It also copies DetailsElements into ChildElements, or empties
 * ChildElements when collapsed. The details are copied only at the moment of expanding, so
 * replacing DetailsElements while expanded does not update the shown children until the element is
 * collapsed and expanded again.
 */
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Common.Pages
{
    public class ExpandableInfoViewModel : PageElementViewModel
    {
        public ExpandableInfoViewModel()
        {
            // Each execution flips the state, so the command alone drives both expanding and
            // collapsing.
            ExpandCollapsCommand = new MvxCommand(() => IsExpanded = !IsExpanded);
        }

        private LabelViewModel toggleItemLabel = CreateDefaultToggleItemLabel();

        public LabelViewModel ToggleItemLabel
        {
            get
            {
                return toggleItemLabel;
            }
            set
            {
                SetProperty(ref toggleItemLabel, value);
            }
        }

        private PageElementViewModel[] detailsElements;

        public PageElementViewModel[] DetailsElements
        {
            get
            {
                // Never returns null, so callers such as the expand step can iterate without a
                // check; a null value is still stored and reported as empty.
                return detailsElements ?? new PageElementViewModel[0];
            }
            set
            {
                SetProperty(ref detailsElements, value);
            }
        }

        private IconViewModel collapsedIcon = CreateDefaultCollapsedIcon();

        public IconViewModel CollapsedIcon
        {
            get
            {
                return collapsedIcon;
            }
            set
            {
                SetProperty(ref collapsedIcon, value);
            }
        }

        private IconViewModel expandedIcon = CreateDefaultExpandedIcon();

        public IconViewModel ExpandedIcon
        {
            get
            {
                return expandedIcon;
            }
            set
            {
                SetProperty(ref expandedIcon, value);
            }
        }

        private bool isExpanded;

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                // Runs only when the value actually changes, so setting true twice does not add
                // the details a second time.
                if (SetProperty(ref isExpanded, value))
                {
                    // CurrentIcon has no setter of its own and depends on isExpanded, so its
                    // change is raised by hand here.
                    RaisePropertyChanged(() => CurrentIcon);
                    if (value)
                    {
                        foreach (var detailsElement in DetailsElements)
                            ChildElements.Add(detailsElement);
                    }
                    else
                    {
                        // NOTE: Iterating in reverse order, because after each removal
                        // the index of the following elements changes (i.e. goes down).
                        for (int i = ChildElements.Count - 1; i >= 0; i--)                        
                            ChildElements.RemoveAt(i);
                    }
                }
            }
        }

        public IMvxCommand ExpandCollapsCommand { get; }

        /// <summary>
        /// Picks between the two icon properties at read time, so replacing ExpandedIcon or
        /// CollapsedIcon changes what it returns without a separate notification.
        /// </summary>
        public IconViewModel CurrentIcon
        {
            get
            {
                return isExpanded
                    ? ExpandedIcon
                    : CollapsedIcon;
            }
        }

        private static LabelViewModel CreateDefaultToggleItemLabel()
        {
            // Line spacing is forced to zero for the toggle label.
            var fontStyle = SharedThemeManager.LightTheme.FontStyles.BodyRight;
            fontStyle.LineSpace = 0; 
            return new LabelViewModel
            {
                FontStyle = fontStyle,
                Text = new Classes.StringsIds("RFUmoreInfoButtonText"),
            };
        }

        private static IconViewModel CreateDefaultCollapsedIcon()
        {
            return ROS.Common.RosStylingHelper.CreateTintedIcon(imageName: "icon_arrow_right_s");
        }

        private static IconViewModel CreateDefaultExpandedIcon()
        {
            return ROS.Common.RosStylingHelper.CreateTintedIcon(imageName: "icon_arrow_down_s");
        }
    }
}
