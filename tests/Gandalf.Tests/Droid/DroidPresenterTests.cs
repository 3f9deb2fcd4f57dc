/*
 * Sets up a minimal MvvmCross environment for each test: a fresh IoC container, a views container,
 * a navigation serializer, and a fake top activity that returns a bare Host activity.
 * DroidPresenter is then built over the app's Setup assembly. Each test maps view models to views,
 * calls Show or Close, and checks the dialogs on the host's fragment manager, the intents the test
 * Application records as started, or whether the host is finishing. Dialog changes run on the main
 * looper, so those tests wait until a marker posted after them has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Gandalf.Droid;
using Gandalf.Droid.Areas.EntryFlow;
using Gandalf.Droid.Areas.Terms;
using Gandalf.Droid.Cross;
using Gandalf.Tests.App;
using Gandalf.Tests.Model;
using Gandalf.ViewModels;
using Gandalf.ViewModels.EntryFlow;
using Gandalf.ViewModels.Terms;
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.IoC;
using Xunit;

namespace Gandalf.Tests.Droid
{
    /// <summary>
    /// The Android presenter over the activity on top: dialogs over it, the entry flow in its own
    /// activity, other view models in theirs; and the view dispatcher's close and back reports.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class DroidPresenterTests
    {
        /// <summary>
        /// Host stands in as whatever activity is on top.
        /// </summary>
        private readonly Host _top = new Host();
        private readonly MvxViewsContainer _views = new MvxViewsContainer();
        private readonly DroidPresenter _presenter;

        public DroidPresenterTests()
        {
            // A main thread of their own: an app's start in this process ends its own with it.
            Looper.PrepareMainLooper();
            // The container is set up again for every test, since xUnit creates a new instance of
            // the class per test.
            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton<IMvxViewsContainer>(_views);
            Mvx.RegisterSingleton<IMvxNavigationSerializer>(new MvxNavigationSerializer());
            var top = Fake<IMvxAndroidCurrentTopActivity>.Create();
            top.Fake.Returns["Activity"] = _top;
            Mvx.RegisterSingleton(top.Object);
            // The presenter is given the app's Setup assembly.
            _presenter = new DroidPresenter(new[] { typeof(Setup).Assembly });
        }

        [Fact]
        public async Task ADialogShowsOverTheActivityOnTopAndClosesThere()
        {
            _views.Add(typeof(QuestionViewModel), typeof(QuestionDialog));
            var viewModel = new QuestionViewModel();
            var loader = Fake<IMvxViewModelLoader>.Create();
            // The loader returns this very instance, so the test can check that the dialog holds
            // it.
            loader.Fake.Returns["LoadViewModel"] = viewModel;
            Mvx.RegisterSingleton(loader.Object);

            _presenter.Show(new MvxViewModelRequest(typeof(QuestionViewModel), null, null));
            // The dialog is added through the main looper, so its fragment appears only after the
            // posted marker has run.
            await MainLooperDone();
            Assert.Same(viewModel, _top.SupportFragmentManager.Fragments.OfType<QuestionDialog>().Single().ViewModel);
            // A dialog is shown as a fragment; no activity for it appears among the started
            // intents.
            Assert.Empty(Started.Where(i => i.Component?.ClassName == Java.Lang.Class.FromType(typeof(QuestionDialog)).Name));

            _presenter.Close(viewModel);
            await MainLooperDone();
            Assert.Empty(_top.SupportFragmentManager.Fragments.OfType<QuestionDialog>());
        }

        [Fact]
        public void AnEntryFlowPageStartsTheEntryFlowActivityOverTheOthersWithThePageToShow()
        {
            _views.Add(typeof(EntryFlowViewModel), typeof(EntryFlowFragmentActivity));
            _views.Add(typeof(EntryFlowPrepareViewModel), typeof(EntryFlowPrepareFragment));

            _presenter.Show(new MvxViewModelRequest(typeof(EntryFlowPrepareViewModel), null, null));

            var intent = Started.Last();
            Assert.Equal(Java.Lang.Class.FromType(typeof(EntryFlowFragmentActivity)).Name, intent.Component.ClassName);
            // ClearTop is set on the entry flow intent, which the test name reads as starting it
            // over the other activities.
            Assert.True(intent.Flags.HasFlag(ActivityFlags.ClearTop));
            // For this page the MvxLaunchData extra holds the page's own request, not a request
            // for EntryFlowViewModel.
            var page = Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<MvxViewModelRequest>(intent.GetStringExtra("MvxLaunchData"));
            Assert.Equal(typeof(EntryFlowPrepareViewModel), page.ViewModelType);
        }

        [Fact]
        public void AnotherEntryFlowPageStartsTheEntryFlowActivityWithThePagesParameters()
        {
            _views.Add(typeof(EntryFlowViewModel), typeof(EntryFlowFragmentActivity));
            _views.Add(typeof(EntryFlowRebootViewModel), typeof(EntryFlowRebootFragment));

            _presenter.Show(new MvxViewModelRequest(typeof(EntryFlowRebootViewModel), new MvxBundle(new Dictionary<string, string> { ["side"] = "left" }), null));

            // For the reboot page the launch data is a request for EntryFlowViewModel, and it
            // carries the page's "side" parameter.
            var activity = Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<MvxViewModelRequest>(Started.Last().GetStringExtra("MvxLaunchData"));
            Assert.Equal(typeof(EntryFlowViewModel), activity.ViewModelType);
            Assert.Equal("left", activity.ParameterValues["side"]);
        }

        [Fact]
        public void ClosingAnEntryFlowPageFinishesItsActivity()
        {
            _views.Add(typeof(EntryFlowRebootViewModel), typeof(EntryFlowRebootFragment));

            // GetUninitializedObject creates the view model without running its constructor. The
            // test only needs its type.
            _presenter.Close((EntryFlowRebootViewModel)RuntimeHelpers.GetUninitializedObject(typeof(EntryFlowRebootViewModel)));

            Assert.True(_top.IsFinishing);
        }

        [Fact]
        public void AnyOtherViewModelStartsItsOwnActivity()
        {
            _views.Add(typeof(TermsViewModel), typeof(TermsActivity));

            _presenter.Show(new MvxViewModelRequest(typeof(TermsViewModel), null, null));

            Assert.Equal(Java.Lang.Class.FromType(typeof(TermsActivity)).Name, Started.Last().Component.ClassName);
        }

        [Fact]
        public void BackAndCloseTellTheListenersWhichViewModelLeaves()
        {
            var dispatcher = new DroidViewDispatcher(_presenter);
            ViewModelEventArgs closed = null;
            dispatcher.CloseCalled += (sender, e) => closed = e;
            var viewModel = new QuestionViewModel();

            // The type reported comes from the second argument, while the instance passed is
            // reported as the view model.
            dispatcher.OnDroidBackPressed(viewModel, typeof(TermsViewModel));
            Assert.Equal(typeof(TermsViewModel), closed.ViewModelType);
            Assert.Same(viewModel, closed.ViewModel);

            // A close hint reports the type of the view model it carries.
            dispatcher.ChangePresentation(new MvxClosePresentationHint(new QuestionViewModel()));
            Assert.Equal(typeof(QuestionViewModel), closed.ViewModelType);
        }

        /// <summary>
        /// This is the test Application, which records every intent it is asked to start.
        /// </summary>
        private static System.Collections.Generic.IReadOnlyList<Intent> Started => ((Application)Application.Context).StartedActivities;

        /// <summary>
        /// A Handler on the main looper handles posts in order, so once the marker runs, work
        /// posted before it has run too. The wait fails after five seconds.
        /// </summary>
        private static Task MainLooperDone()
        {
            var done = new TaskCompletionSource<bool>();
            new Handler(Looper.MainLooper).Post(() => done.SetResult(true));
            return done.Task.WaitAsync(TimeSpan.FromSeconds(5));
        }

        private sealed class Host : GNBaseActivity
        {
        }

        /// <summary>
        /// A view model of its own, so the dialog tests can map it to QuestionDialog.
        /// </summary>
        public sealed class QuestionViewModel : MvxViewModel
        {
        }

        /// <summary>
        /// A dialog fragment bound to QuestionViewModel, which the presenter shows over the top
        /// activity.
        /// </summary>
        public sealed class QuestionDialog : MvxDialogFragment<QuestionViewModel>
        {
        }
    }
}
