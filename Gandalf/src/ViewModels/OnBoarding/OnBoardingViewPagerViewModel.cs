/*
 * Hosts the onboarding tour in a closable frame with a header and the tour's footer, and reports
 * how the tour ended through OnCompletion. It reports false when the close command is used and
 * true when the tour's got-it button fires. Init must run before FooterVM is read, because Init
 * creates the tour and its footer.
 */
using System;
using Gandalf.Classes;
using Gandalf.Managers.StartupManager.Rules;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.OnBoarding
{
	public class OnBoardingViewPagerViewModel : MvxViewModel, IRuleCompletion<bool>
    {
		public FrameBackground Background { get; } = new FrameBackground();
        public OnBoardingViewPagerViewModel()
        {
			CloseViewCommand = new MvxCommand(() =>
            {
                // Subscribers are told of completion before the view model closes itself.
                OnCompletion?.Invoke(this, false);
                Close(this);
            });
            HeaderVM = HeaderViewModelFactory.CreateHeader(new StringsIds("HelpOnboardingTourTitle"), ColorStyles.Dark);
            HeaderVM.AddCloseButton(this);
        }

		public event EventHandler<bool> OnCompletion;

		public void Init()
		{
			// The tour's got-it button calls back into CloseParentView, which reports completion
			// as true.
			OnBoardingItems = new OnBoardingItemsViewModel
			{
				CloseAction = CloseParentView,
			};

            OnBoardingItems.FooterViewModel = OnBoardingItems.CreateFooter();
		}

		public IMvxCommand CloseViewCommand { get; private set; }

		public OnBoardingItemsViewModel OnBoardingItems { get; set; }

        public FooterViewModel FooterVM { get { return (OnBoardingItems.FooterViewModel); }} 

		public void CloseParentView()
		{
			OnCompletion?.Invoke(this, true);
			Close(this);
		}
		public HeaderViewModel HeaderVM { get; private set; }
	}
}
