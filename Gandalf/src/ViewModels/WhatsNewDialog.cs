/*
 * Shows a what's-new dialog as a startup rule: Execute displays it with two buttons and
 * OnCompletion reports the choice, false or true, with no tracking. Nothing is reported until a
 * button is pressed.
 */
using System;
using System.Collections.Generic;
using Gandalf.Classes;
using Gandalf.Managers.StartupManager.Rules;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels
{
    public class WhatsNewDialog : MvxViewModel, IRuleShowDialog<bool>, IRuleCompletion<bool>
    {
        public void Execute()
        {
            // Going by strings and commands, not variable names: the first button shows the
            // no-thanks text and reports false, the second shows the yes text and reports true.
            var yesPleaseButton = DialogViewModelInitArguments.CreateDefaultButton(
                new StringsIds("NudgingIntroNoThanksButton"),
                new MvxCommand(this.OnBoardingNoThanks));

            var noTanksButton = DialogViewModelInitArguments.CreateDefaultButton(
                new StringsIds("NudgingIntro1YesButton"),
                new MvxCommand(this.OnBoardingYesPlease));

            DialogViewModel.ShowDialog(
                new StringsIds("WhatsNewDialogHeader"),
                new StringsIds("WhatsNewDialogBody"),
                new List<DialogButtonViewModel>()
                {
                    yesPleaseButton,
                    noTanksButton
                },
                UITestIDs.DialogBoxAppWhatsNew);
        }

        public event EventHandler<bool> OnCompletion;

        private void OnBoardingNoThanks()
        {
            OnCompletion?.Invoke(this, false);
        }

        private void OnBoardingYesPlease()
        {
            OnCompletion?.Invoke(this, true);
        }
    }
}
