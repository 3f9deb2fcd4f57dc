/*
 * Light-themed welcome splash that adds six sound wave bars to the base views and animates them on
 * a first run. FindAllViews finds the base views, then the bars. StartAnimation stages the fades
 * in 100 ms steps: the logo from 200 ms, the bars from 100 to 600 ms, im at 700 ms over 150 ms,
 * the person background at 1.8 s, the texts at 2.1 s, and the question and buttons at 2.4 s. It
 * does nothing on repeat runs, and Theme is not overridden, so the base light theme applies.
 */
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
    public class WelcomeSplashSmart3D : WelcomeSplash
    {
        private ImageView soundWave1;
        private ImageView soundWave2;
        private ImageView soundWave3;
        private ImageView soundWave4;
        private ImageView soundWave5;
        private ImageView soundWave6;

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
            // The bars are looked up on every FindAllViews call, not only on the first.
            InitSoundBar();
        }

        private void InitSoundBar()
        {
            soundWave1 = FindViewById<ImageView>(Resource.Id.soundwave1);
            soundWave2 = FindViewById<ImageView>(Resource.Id.soundwave2);
            soundWave3 = FindViewById<ImageView>(Resource.Id.soundwave3);
            soundWave4 = FindViewById<ImageView>(Resource.Id.soundwave4);
            soundWave5 = FindViewById<ImageView>(Resource.Id.soundwave5);
            soundWave6 = FindViewById<ImageView>(Resource.Id.soundwave6);
        }

        public override void StartAnimation(bool haveDoneFirstRun)
        {
            if (!haveDoneFirstRun)
            {
                // Base step in milliseconds. For example, 18 steps give 1800 ms and 24 give 2400
                // ms.
                int time1 = 100;
                 AnimateAlphaUp(logo, time1 * 2, 500);
                 AnimateAlphaUp(im, time1 * 7, 150);
                 AnimateAlphaDown(logo, time1 * 18, 500);
                 AnimateAlphaUp(_personBackground, time1 * 18, 500);
                 AnimateAlphaUp(_welcomeLabel, time1 * 21, 500);
                 AnimateAlphaUp(_introductionText1, time1 * 21, 500);
                 AnimateAlphaUp(_introductionText2, time1 * 21, 500);
                 AnimateAlphaUp(_hearingAidQuestionText, time1 * 24, 500);
                 AnimateAlphaUp(startLetsGetStarted, time1 * 24, 500);
                 AnimateAlphaUp(startDemoModeButton, time1 * 24, 500);

                // The bars run in reverse order, soundWave6 at 100 ms through soundWave1 at 600 ms, so
                // the wave sweeps from soundWave6 toward soundWave1 ahead of im at 700 ms.
                AnimateAlphaUp(soundWave1, time1 * 6, 150);
                AnimateAlphaUp(soundWave2, time1 * 5, 150);
                AnimateAlphaUp(soundWave3, time1 * 4, 150);
                AnimateAlphaUp(soundWave4, time1 * 3, 150);
                AnimateAlphaUp(soundWave5, time1 * 2, 150);
                AnimateAlphaUp(soundWave6, time1 * 1, 150);
            }
        }
        
    }
}
