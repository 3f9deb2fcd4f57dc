using Android.Runtime;
using Android.Util;
using Android.Content;
using Android.Widget;
using Android.Graphics.Drawables;
using MvvmCross.Binding.Droid.Views;
using FFImageLoading;
using Android.Graphics.Drawables.Shapes;
using Android.Graphics;
using Android.Views;
using Resources;
using Gandalf.Droid.Extensions;
using Java.Util;

namespace Gandalf.Droid.Areas.Main
{
    /// <summary>
    /// Welcome screen variant with six sound-wave bars that fade in one after another beside the
    /// logo.
    /// </summary>
    public class WelcomeSplashSmart3D : WelcomeSplash
    {
        private ImageView im1;
        private ImageView im2;
        private ImageView im3;
        private ImageView im4;
        private ImageView im5;
        private ImageView im6;

        public WelcomeSplashSmart3D(Context context) : base(context)
        {
        }

        public WelcomeSplashSmart3D(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WelcomeSplashSmart3D(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected override void FindAllViews()
        {
            base.FindAllViews();
            InitSoundBar();
        }

        private void InitSoundBar()
        {
            im1 = FindViewById<ImageView>(Resource.Id.soundwave1);
            im2 = FindViewById<ImageView>(Resource.Id.soundwave2);
            im3 = FindViewById<ImageView>(Resource.Id.soundwave3);
            im4 = FindViewById<ImageView>(Resource.Id.soundwave4);
            im5 = FindViewById<ImageView>(Resource.Id.soundwave5);
            im6 = FindViewById<ImageView>(Resource.Id.soundwave6);
        }

        /// <summary>
        /// Nothing animates after the first run; the screen is then shown as laid out.
        /// </summary>
        public override void StartAnimation(bool haveDoneFirstRun)
        {
            if (!haveDoneFirstRun)
            {
                // Base step in milliseconds; delays below are multiples of it, e.g. time1 * 18 =
                // 1800 ms.
                int time1 = 100;
                 AnimateAlphaUp(logo, time1 * 2, 500);
                 AnimateAlphaUp(im, time1 * 7, 150);
                 // The logo fades in at 200 ms and out at 1800 ms, and the person background fades
                 // in at the same time.
                 AnimateAlphaDown(logo, time1 * 18, 500);
                 AnimateAlphaUp(_personBackground, time1 * 18, 500);
                 AnimateAlphaUp(_welcomeLabel, time1 * 21, 500);
                 AnimateAlphaUp(_introductionText1, time1 * 21, 500);
                 AnimateAlphaUp(_introductionText2, time1 * 21, 500);
                 // Question and buttons come last, at 2400 ms, once the texts from 2100 ms are
                 // visible.
                 AnimateAlphaUp(_hearingAidQuestionText, time1 * 24, 500);
                 AnimateAlphaUp(startLetsGetStarted, time1 * 24, 500);
                 AnimateAlphaUp(startDemoModeButton, time1 * 24, 500);

                // The bars run in reverse order, im6 at 100 ms through im1 at 600 ms, so the wave
                // sweeps from im6 toward im1 ahead of im at 700 ms.
                AnimateAlphaUp(im1, time1 * 6, 150);
                AnimateAlphaUp(im2, time1 * 5, 150);
                AnimateAlphaUp(im3, time1 * 4, 150);
                AnimateAlphaUp(im4, time1 * 3, 150);
                AnimateAlphaUp(im5, time1 * 2, 150);
                AnimateAlphaUp(im6, time1 * 1, 150);
            }
        }
        
    }
}
