/*
 * Menu item whose icon shows whether its NudgeInformation has been shown, giving DeSelectedIcon
 * before and SelectedIcon after. The constructor builds both icons, the NudingItem setter
 * subscribes to the item's ShownComplete event, and that event raises a change for Icon so views
 * read it again.
 */
using System;
using Gandalf.Nudging;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;

namespace Gandalf
{
    public class MenuItemNudgeViewModel : MenuSimpleItemViewModel
    {
        NudgeInformation item;
        IconViewModel selectedIcon;
        IconViewModel deSelectedIcon;

        public MenuItemNudgeViewModel(Type destinationViewModelType, object parameterValues = null) : base(destinationViewModelType, parameterValues)
        {
            SelectedIcon = new IconViewModel()
                           {
                               IconName = "icon_dot_check_selected_s",
                               NormalColor = GNColor.FromHex("16AC2C")
                           };
            DeSelectedIcon = new IconViewModel()
                             {
                                 IconName = "icon_dot_nudge_default_s",
                                 NormalColor = SharedThemeManager.LightTheme.Element
                             };
        }

        public NudgeInformation NudingItem
        {
            get { return item; }
            set
            {
                item = value;
                // Each assignment adds a subscription on the new item; the handler only raises
                // Icon again, and Icon is recomputed from the item's Shown flag.
                item.ShownComplete += (sender, e) => { RaisePropertyChanged(() => Icon); };
            }
        }

        public IconViewModel Icon
        {
            get
            {
                // Reads NudingItem, so it must be set before Icon is read; with a null item this
                // throws NullReferenceException.
                if (!NudingItem.Shown)
                {
                    return DeSelectedIcon;
                }
                return SelectedIcon;
            }
        }

        public IconViewModel SelectedIcon
        {
            get { return selectedIcon; }
            set
            {
                selectedIcon = value;
                RaisePropertyChanged(() => SelectedIcon);
            }
        }

        public IconViewModel DeSelectedIcon
        {
            get { return deSelectedIcon; }
            set
            {
                deSelectedIcon = value;
                RaisePropertyChanged(() => DeSelectedIcon);
            }
        }
    }
}
