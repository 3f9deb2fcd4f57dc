/*
 * Shows the welcome dialog as a startup rule: Execute displays it with a decline and an accept
 * button, and each button records the answer with the tracker before raising OnCompletion with
 * false or true. The two private handlers are reached only through the button commands built in
 * Execute.
 */
using System;
using System.Collections.Generic;
using Gandalf.Classes;
using Gandalf.Managers.StartupManager.Rules;
using MvvmCross.Core.ViewModels;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ViewModels
{
    public class OnboardingDialog : MvxViewModel, IRuleShowDialog<bool>, IRuleCompletion<bool>
    {
        private readonly Persistence.IPersistenceManager _persistenceManager;
        private readonly ITracker _tracker;

        public OnboardingDialog(Persistence.IPersistenceManager persistenceManager, ITracker tracker)
        {
            _persistenceManager = persistenceManager;
            _tracker = tracker;
        }

        public event EventHandler<bool> OnCompletion;

        /// <summary>
        /// Buttons appear in list order, decline first and accept second; each MvxCommand calls the
        /// handler below, so nothing is reported until a button is pressed.
        /// </summary>
        public void Execute()
        {
            var yesPleaseButton = DialogViewModelInitArguments.CreateDefaultButton(
                new StringsIds("NudgingIntro1YesButton"),
                new MvxCommand(this.OnBoardingYesPlease));

            var noThanksButton = DialogViewModelInitArguments.CreateDefaultButton(
                new StringsIds("ConsentPopupButtonNoThanks"),
                new MvxCommand(this.OnBoardingNoThanks));

            DialogViewModel.ShowDialog(
                new StringsIds("WelcomeTitle"),
                new StringsIds("HelpOnboardingScreenBodyShort"),
                new List<DialogButtonViewModel>()
                {
                    noThanksButton,
                    yesPleaseButton
                },
                UITestIDs.DialogBoxAppQuickTour);
        }

        /// <summary>
        /// The tracking call runs first, so the answer is recorded even when no one has subscribed
        /// to OnCompletion.
        /// </summary>
        private void OnBoardingNoThanks()
        {
            _tracker.GuidingTipsEvent().ReceiveOnBoarding(false);
            OnCompletion?.Invoke(this, false);
        }

        private void OnBoardingYesPlease()
        {
            _tracker.GuidingTipsEvent().ReceiveOnBoarding(true);
            OnCompletion?.Invoke(this, true);
        }
    }
}
