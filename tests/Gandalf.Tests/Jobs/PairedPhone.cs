using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Gandalf.Droid;
using Gandalf.Tests.Droid;
using HearingInstruments;

namespace Gandalf.Tests.Jobs
{
    /// <summary>
    /// A phone with a pair of instruments paired in its settings, started afresh and taken
    /// through the entry flow to the main screen; disposing ends the app and takes the pair away.
    /// </summary>
    internal sealed class PairedPhone : IDisposable
    {
        private PairedPhone(InstrumentPair pair, Phone phone)
        {
            Pair = pair;
            Phone = phone;
        }

        public InstrumentPair Pair { get; }

        public Phone Phone { get; }

        public MainActivity Main { get; private set; }

        public static async Task<PairedPhone> AtMainScreen(Action<Android.App.Application> beforeStart = null, InstrumentPair pair = null, bool entryFlowOnly = false)
        {
            var paired = new PairedPhone(pair ?? InstrumentPair.Attach(), new Phone(beforeStart));
            try
            {
                if (entryFlowOnly)
                {
                    await paired.Phone.ThroughEntryFlow();
                    return paired;
                }

                paired.Main = await paired.Phone.ToMainScreen();
                return paired;
            }
            catch
            {
                paired.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The shown view of that type with that id on the main screen (its parents shown too).
        /// </summary>
        public Task<T> View<T>(int id) where T : View =>
            Phone.WaitFor(() => Droid.Phone.Views(Main.Window.DecorView).OfType<T>().FirstOrDefault(v => v.Id == id && Shown(v)));

        private static bool Shown(View view) => view == null || (view.Visibility == ViewStates.Visible && Shown(view.Parent as View));

        /// <summary>
        /// A finger down and up at that fraction of the view's width, as on a slider.
        /// </summary>
        public void Touch(View view, float across)
        {
            var now = Environment.TickCount64;
            Phone.Host.RunOnMainSync(() =>
            {
                view.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, across * view.Width, view.Height / 2f, 0));
                view.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Up, across * view.Width, view.Height / 2f, 0));
            });
        }

        /// <summary>
        /// Waits (20 s at most) until the condition holds.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
            {
                await Task.Delay(100);
            }

            Xunit.Assert.True(condition());
        }

        public void Dispose()
        {
            Phone.Dispose();
            Pair.Detach();
        }
    }
}
