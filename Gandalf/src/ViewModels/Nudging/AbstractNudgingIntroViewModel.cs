/*
 * Builds the first page of the nudging introduction. It has a title, a fixed column of message
 * elements ending in an image, and a footer with a decline button and a continue button to the
 * tips page. Constructing the page writes a user setting that records the intro as shown. Before
 * navigation, the page makes itself root of the nudging flow's shared state if no root is set yet.
 */
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.Nudging;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Persistence;

namespace Gandalf.ViewModels.Nudging
{
    public abstract class AbstractNudgingIntroViewModel : ROSPageViewModel<NudgingStateManager, NudgingState>
    {
        IPersistenceManager _persistenceManager;

        public AbstractNudgingIntroViewModel() : base()
        {
            // Result blocks the constructor until the singleton lookup task has completed.
            _persistenceManager = global::Common.Singleton.Get<IPersistenceManager>().Result;

            // Declining switches nudging off through the resolved manager and closes only this
            // page. Its can-execute check always returns true.
            SimplePageButtonCommand onDoNothingCommand = new SimplePageButtonCommand((param) =>
            {
                Mvx.Resolve<INudgingManager>().NudgingEnabled = false;
                Close(this);
            },
            (param) => true);

            ToolbarButtonViewModel negative = CreateButton(onDoNothingCommand, CreateAlternateButtonLabel(new StringsIds("NudgingIntroNoThanksButton")));
            Footer.AddButton(negative);

            ToolbarButtonViewModel positive = CreateContinueButton<NudgingIntroTipsViewModel>(Alignment.Right, true, null);
            Footer.AddButton(positive);

            Title = CreateTitle(new StringsIds("NudgingIntroHeader"));
            
            // This is written when the page is constructed, not on a button press, so the flag is
            // stored even if the user leaves without choosing.
            _persistenceManager.SetUserSetting("settings.nudging.intro.shown", true);
        }

        protected override Task<PageElementViewModel[]> CreateItems()
        {
            StringsIds captionHeader = new StringsIds("NudgingIntroCaptionHeader1"); 
            StringsIds body = new StringsIds("NudgingIntroBody1");

            // Entries built from a default StringsIds carry no string id of their own. The array
            // is complete before it is returned, so Task.FromResult hands it back without any
            // awaiting.
            PageElementViewModel[] tmpViewModels = new PageElementViewModel[] {
                MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                MessagePageElementViewModel.CreateHeaderWithText(captionHeader),
                MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                MessagePageElementViewModel.CreateHeaderMessageWithText(body),
                MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                MessagePageElementViewModel.CreateDefaultWithText(new StringsIds()),
                ImagePageElementViewModel.CreateWithImage("image", SharedThemeManager.DarkTheme.Brand, ViewContentMode.Center)
            };

            return Task.FromResult(tmpViewModels);
        }

        protected override void NavigationWillOccur()
        {
            // Only a page that navigates while RootViewModel is still null sets it. Later pages
            // leave it pointing at that first one.
            if (StateData.RootViewModel == null)
                StateData.RootViewModel = this;
        }
    }
}
