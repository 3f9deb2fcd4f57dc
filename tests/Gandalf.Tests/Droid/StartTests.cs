using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Gandalf.Classes;
using Gandalf.Droid;
using Gandalf.Droid.Areas.EntryFlow;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Areas.Terms;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Tests.App;
using MvvmCross.Platform.Core;
using Xunit;

namespace Gandalf.Tests.Droid
{
    /// <summary>
    /// The app's own start on the Android stand-in, as a phone starts it: the application on a
    /// fresh data folder, its OnCreate (Setup, App.Initialize), the launcher (SplashScreen, then
    /// AppStart and the startup rules), the screens built from the app's views and layouts.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class StartTests
    {
        [Fact]
        public async Task AFreshStartShowsTheTermsAndAcceptingThemOpensTheEntryFlow()
        {
            var home = Environment.GetEnvironmentVariable("HOME");
            var host = new Instrumentation();
            var data = Directory.CreateTempSubdirectory().FullName;
            MvxSingleton.ClearAllSingletons();
            Application.DataFolder = data;
            try
            {
                var application = host.NewApplication(typeof(GandalfApplication));
                host.CallApplicationOnCreate(application);
                application.StartActivity(new Intent(application, typeof(SplashScreen)).AddFlags(ActivityFlags.NewTask));

                var agree = new StringsIds("ConsentPopupToolbarItemAgree").Text;
                var accept = await WaitFor(host, () => host.TopActivity is TermsActivity terms
                    ? Views(terms.Window.DecorView).OfType<ButtonControl>().FirstOrDefault(b => b.Enabled && Views(b).OfType<TextView>().Any(t => t.Text == agree))
                    : null);
                Assert.Contains(Views(host.TopActivity.Window.DecorView), v => v is HtmlMessageControl);

                host.RunOnMainSync(() => accept.PerformClick());

                var title = await WaitFor(host, () => host.TopActivity is EntryFlowFragmentActivity entry && !entry.IsFinishing
                    ? entry.FindViewById(Resource.Id.content_layout)?.FindViewById<TextView>(Resource.Id.titleLabel)
                    : null);
                Assert.False(string.IsNullOrEmpty(title.Text));
                Assert.DoesNotContain(host.Activities, a => a is TermsActivity || a is SplashScreen);
            }
            finally
            {
                host.Finish();
                MvxSingleton.ClearAllSingletons();
                Application.DataFolder = null;
                Environment.SetEnvironmentVariable("HOME", home);
                Directory.Delete(data, true);
            }
        }

        /// <summary>
        /// Asks on the main thread until there is an answer (20 s at most).
        /// </summary>
        private static async Task<T> WaitFor<T>(Instrumentation host, Func<T> find) where T : class
        {
            for (var i = 0; i < 200; i++)
            {
                T found = null;
                host.RunOnMainSync(() => found = find());
                if (found != null)
                {
                    return found;
                }

                await Task.Delay(100);
            }

            throw new TimeoutException("not shown; on top: " + host.TopActivity?.GetType().Name);
        }

        private static System.Collections.Generic.IEnumerable<View> Views(View view) =>
            new[] { view }.Concat(view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Views(group.GetChildAt(i))) : Enumerable.Empty<View>());
    }
}
