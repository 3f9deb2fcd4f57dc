/*
 * Drives a menu built from groups of item view models and turns a selection into an action. There
 * are two entry points: HandleTap, addressed by group and item index, and the MenuItemClick
 * command, which receives the item itself and is disabled for items marked UserDisabled. Both pick
 * one action per item through a fixed order of checks: run the item's command, open consent
 * details with the item's position, open fitting rating with a Menu caller, or navigate to the
 * item's destination type with its parameters.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Gandalf.Consent.ViewModels;
using Gandalf.ROS.Common;
using Gandalf.Classes;
using Gandalf.ViewModels;
using Gandalf.ViewModels.FittingRating;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Gandalf.ViewModels.More;
using Gandalf.ViewModels.Terms;

namespace Gandalf
{
	public class MenuViewModel : MvxViewModel
	{
        /// <summary>
        /// Used only by HandleTap, to record entry to the terms screen.
        /// </summary>
        readonly ITracker _tracker;

        bool _showInGroups;

	    public bool ShowInGroups
	    {
            get { return _showInGroups; }
            set { if (value == _showInGroups) return; _showInGroups = value; RaisePropertyChanged(nameof(ShowInGroups)); }
	    }

	    public ObservableCollection<MenuItemGroupViewModel> Groups
	    {
            get { return _groups; }
	        set { SetProperty(ref _groups, value); }
	    }

	    ObservableCollection<MenuItemGroupViewModel> _groups = new ObservableCollection<MenuItemGroupViewModel>();

        public MvxCommand<MenuItemViewModel> MenuItemClick { get; set; }

	    public MenuViewModel(ITracker tracker)
	    {
            _tracker = tracker;
            MenuItemClick = new MvxCommand<MenuItemViewModel>(OnMenuItemClick, CanClickItem);
	    }
        
        public virtual void HandleTap (int groupIndex, int itemIndex)
        {
			// Out-of-range indexes throw from the collection indexers, and items without a
			// destination type are ignored.
			var viewModel = Groups [groupIndex].Items [itemIndex];

			if (viewModel.DestinationViewModelType == null)
				return;

            if (viewModel.DestinationViewModelType == typeof(TermsViewModel))
            {
                _tracker.TermsAndConditionEvent().EnterFrom("FromMenu");
            }

			// Order matters: a shortcut is handled before the destination checks, and a command
			// item whose destination is the consent screen opens that screen instead of running
			// its command.
			if (viewModel is ShortcutViewModel)
            {
                (viewModel as ShortcutViewModel)?.SelectedCommand?.Execute();
            }
            else if (viewModel.DestinationViewModelType == typeof(ConsentDetailsViewModel))
            {
                // The position inside its group is passed, not a position across all groups.
                var parameters = new ConsentPageViewModelInitArguments()
                {
                    Item = itemIndex
                };
                ShowViewModel<ConsentDetailsViewModel>(parameters);
            }
            else if (viewModel is CommandMenuItemViewModel item)
            {
                if (item.Command.CanExecute(null))
                    item.Command.Execute(null);
            }
	        else if (viewModel.DestinationViewModelType == typeof(FittingRatingParentViewModel))
	        {
	            var vm = new FittingRatingParentViewModel.Source {Caller = "Menu"};
                ShowViewModel<FittingRatingParentViewModel>(vm);
	        }
			else
			{
				ShowViewModel(viewModel.DestinationViewModelType, viewModel.ParameterValues);
			}
        }

        private bool CanClickItem(MenuItemViewModel item)
	    {
            return !item.UserDisabled;
	    }

        private void OnMenuItemClick(MenuItemViewModel item)
        {
	        // Ignores a null item and an item with neither a destination nor parameters, such as
	        // ActivityMenuItemViewModel.
	        if (item == null || (item.DestinationViewModelType == null && item.ParameterValues == null))
	            return;
            
	        if (item.DestinationViewModelType == typeof(ConsentDetailsViewModel))
	        {
	            // Finds the item's position by Text, not by reference: in a group [A, B, C]
	            // clicking C gives 2; the first group and item with equal Text win, and no match
	            // gives 0.
	            var menyItem = Groups.FirstOrDefault(g => g.Items.Any(menuItem => menuItem.Text == item.Text));

                int? index = menyItem?.Items.IndexOf(menyItem.Items.FirstOrDefault(g => g.Text == item.Text));

                var parameters = new ConsentPageViewModelInitArguments()
                {
                    Item = index ?? 0
                };
                ShowViewModel<ConsentDetailsViewModel>(parameters);
                return;
	        }
            else if (item.DestinationViewModelType == typeof(BondedDeviceDialogViewModel))
	        {
	            // The dialog is shown, then control returns, so this item does not also get the
	            // generic navigation or command handling.
	            DialogButtonViewModel button1 = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ErrorGettingConnectedIgnoreButtonText"), new MvxCommand(CloseDialog));
	            // The button commands are passed to the dialog; the settings button resolves
	            // IDeviceBondedHandler from the MvvmCross container only when it is clicked.
	            DialogButtonViewModel button2 = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ErrorGettingGoToSettingsButtonText"), new MvxCommand(OpenBluetoothSettings));
	            var title = new StringsIds("ErrorGettingConnectedBluetoothAlreadyConnectedTitle");
                var body = new StringsIds("ErrorGettingConnectedBluetoothAlreadyConnectedBody");
                DialogViewModel.ShowDialog(title, body, new[] { button1, button2}, UITestIDs.DialogBoxHiAlreadyConnected);
                return;
	        }

            // Command items run with a null parameter, and only when CanExecute(null) is true.
            if (item is CommandMenuItemViewModel)
	        {
	            CommandMenuItemViewModel cmd = item as CommandMenuItemViewModel;
	            if (cmd.Command.CanExecute(null))
	                cmd.Command.Execute(null);
	        }
            else if (item.DestinationViewModelType == typeof(FittingRatingParentViewModel))
            {
                var parent = new FittingRatingParentViewModel.Source {Caller = "Menu"};
                ShowViewModel<FittingRatingParentViewModel>(parent);
            }
			else
			{
				ShowViewModel(item.DestinationViewModelType, item.ParameterValues);
			}
		}

	    private void CloseDialog()
	    {
	    }

	    private void OpenBluetoothSettings()
	    {
	        Mvx.GetSingleton<IDeviceBondedHandler>().ShowDeviceBondedInfo();
	    }
	}
}
