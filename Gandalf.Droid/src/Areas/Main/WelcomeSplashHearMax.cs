/*
 * Dark-themed welcome splash that also tracks the completed logo. It keeps the logo visible on
 * repeat runs. On a first run it stages the intro: the logo fades out at 1.8 s while the person
 * background fades in, the welcome texts appear at 2.1 s, and the question and buttons appear at
 * 2.4 s, each over 500 ms.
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
using Gandalf.Classes;

namespace Gandalf.Droid.Areas.Main
{
    public class WelcomeSplashHearMax : WelcomeSplash
    {
        private ImageView logoComplete;

        public WelcomeSplashHearMax(Context context) : base(context)
        {
        }

        public WelcomeSplashHearMax(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WelcomeSplashHearMax(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public override void SetDisplayMode(bool haveDoneFirstRun)
        {
            // The base call finds the views first, so logoComplete is set before it is used here.
            base.SetDisplayMode(haveDoneFirstRun);
            // The base shows the logo only on a first run. This branch makes it visible on later
            // runs too.
            if (haveDoneFirstRun)
            {
                logoComplete.Visibility = ViewStates.Visible;
            }
        }

        protected override void FindAllViews()
        {
            base.FindAllViews();
            // Looked up on every call, unlike the base lookups that run only while im is null.
            logoComplete = FindViewById<ImageView>(Resource.Id.logo_complete);
        }

        public override void StartAnimation(bool haveDoneFirstRun)
        {
            if (!haveDoneFirstRun)
            {
                // Base step in milliseconds. Multiples 18, 21 and 24 give 1800, 2100 and 2400 ms.
                int time1 = 100;


                AnimateAlphaDown(logoComplete, time1 * 18, 500);
                AnimateAlphaUp(_personBackground, time1 * 18, 500);
                AnimateAlphaUp(_welcomeLabel, time1 * 21, 500);
                AnimateAlphaUp(_introductionText1, time1 * 21, 500);
                AnimateAlphaUp(_introductionText2, time1 * 21, 500);
                AnimateAlphaUp(_hearingAidQuestionText, time1 * 24, 500);
                AnimateAlphaUp(startLetsGetStarted, time1 * 24, 500);
                AnimateAlphaUp(startDemoModeButton, time1 * 24, 500);
            }
        }

        /// <summary>
        /// Makes FindAllViews style the texts with dark font styles. The brand name still uses the
        /// light theme from the base.
        /// </summary>
        public override IAppTheme Theme => SharedThemeManager.DarkTheme;
    }
}
