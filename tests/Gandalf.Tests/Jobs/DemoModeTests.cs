/*
 * Two tests drive a fresh Phone through the consent popup by tapping the texts for three string
 * keys in turn: decline, then OK, then no thanks. That sequence lands on MainActivity in demo
 * mode. The first test checks the demo flag on the IHearingModel resolved from Mvx and a visible
 * demo label, then flips the More tab's demo switch to get back to the terms. The second opens the
 * new-fitting request from the personal tab and waits for both demo-mode texts.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.Widget;
using Gandalf.Classes;
using Gandalf.Droid;
using Gandalf.Droid.Areas.Terms;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.MenuList.Views;
using Gandalf.Tests.App;
using Gandalf.Tests.Droid;
using Model;
using MvvmCross.Platform;
using Xunit;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// Demo mode, as a user reaches it and leaves it: declining the terms, then the More tab's
    /// switch.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class DemoModeTests
    {
        [Fact]
        public async Task DecliningTheTermsShowsTheDemoAndItsSwitchAsksForTheTermsAgain()
        {
            using var phone = new Phone();
            await phone.Tap(new StringsIds("ConsentPopupToolbarItemDecline").Text);
            await phone.Tap(new StringsIds("ConsentPopupButtonOK").Text);
            await phone.Tap(new StringsIds("ConsentPopupButtonNoThanks").Text);
            // WaitFor keeps calling the lambda until it returns something other than null, so the
            // as-cast yields the activity once MainActivity is on top.
            var main = await phone.WaitFor(() => phone.Host.TopActivity as MainActivity);
            Assert.True(Mvx.Resolve<IHearingModel>().DemoMode);
            // The view tree is read inside RunOnMainSync, so the label's visibility is checked on
            // the main thread.
            phone.Host.RunOnMainSync(() => Assert.Contains(Phone.Views(main.Window.DecorView).OfType<DemoLabelView>(), d => d.Visibility == Android.Views.ViewStates.Visible));

            // The switch row is picked by the label text inside it, not by its position among the
            // MenuSwitchItemView rows.
            var demoSwitch = await phone.WaitFor(() => Phone.Views(main.Window.DecorView).OfType<MenuSwitchItemView>()
                .FirstOrDefault(m => Phone.Views(m).OfType<TextView>().Any(t => t.Text == new StringsIds("MoreApplicationDemoModelText").Text)));
            phone.Click(Phone.Views(demoSwitch).OfType<Switch>().Single());

            await phone.WaitFor(() => phone.Host.TopActivity as TermsActivity);
            // By the time the terms screen is on top, the demo flag must already be cleared.
            Assert.False(Mvx.Resolve<IHearingModel>().DemoMode);
        }

        [Fact]
        public async Task InTheDemoARequestForNewSettingsOffersToStayInTheDemoOrLeaveIt()
        {
            using var phone = new Phone();
            await phone.Tap(new StringsIds("ConsentPopupToolbarItemDecline").Text);
            await phone.Tap(new StringsIds("ConsentPopupButtonOK").Text);
            await phone.Tap(new StringsIds("ConsentPopupButtonNoThanks").Text);
            await phone.WaitFor(() => phone.Host.TopActivity as MainActivity);

            await phone.Tap(new StringsIds("TabBarPersonalTitle").Text);
            await phone.Tap(new StringsIds("MyCyvezoAssistMenuTitleRequestNewFitting").Text);
            await phone.Shown(new StringsIds("ROSNewRSRLabelDemoYouAreInDemoMode2").Text);
            await phone.Shown(new StringsIds("ROSNewRSRButtonExitDemoMode").Text);
        }
    }
}
