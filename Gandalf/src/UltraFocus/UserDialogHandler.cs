/*
 * Shows a one-button notice dialog and checks the UltraFocusDialogRule. Services are resolved from
 * the MvvmCross container at construction, so they must be registered first. The OK button calls
 * DismissErrorDialog, which closes the dialog and clears DialogIsVisible. CheckUFRule awaits the
 * rule and starts the startup manager only when it matches.
 */
using System;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Managers;
using Gandalf.Managers.StartupManager.Rules;
using Model;
using Gandalf.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.UltraFocus
{	
	public class UserDialogHandler : MvxViewModel
	{
		private MvxCommand _closeDialogCommand;
        IProgramManager _programManager;
        private IHearingModel _hearingModel;
        IStartupManager _startupManager;

        public bool DialogIsVisible { get; private set; }

		public UserDialogHandler()
		{
            _programManager = Mvx.Resolve<IProgramManager>();
            _hearingModel = Mvx.Resolve<IHearingModel>();
            _startupManager = Mvx.Resolve<IStartupManager>();
		}

		public void ShowUserDialog()
        {
            _closeDialogCommand = new MvxCommand(() =>
            {
                DismissErrorDialog();
            });
            var okButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ResponseOptionsOKCaption"), _closeDialogCommand);

            DialogViewModel.ShowDialog(new StringsIds("BeastOneHearingAidNotificationTitle"), new StringsIds("BeastOneHearingAidNotificationBody"), new DialogButtonViewModel[] { okButton }, UITestIDs.DialogBoxFavoriteDelete);

            DialogIsVisible = true;
        }

		public void DismissErrorDialog()
        {
            DialogViewModel.Close();
            DialogIsVisible = false;
        }

        public async Task CheckUFRule()
        {
            var useUltraFocusRule = await _startupManager.GetRule<UltraFocusDialogRule>().IsMatchAsync();

            if (useUltraFocusRule)
            {
                _startupManager.Start();
            }
        }
    }
}
