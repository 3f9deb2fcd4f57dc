/*
 * A welcome splash that always reports the dark theme and fades its intro views in two groups, but
 * only on a first run.
 */
using Android.Content;
using Android.Util;
using Gandalf.Classes;

namespace Gandalf.Droid.Areas.Main
{
    public class WelcomeSplashSkin : WelcomeSplash
    {
        public WelcomeSplashSkin(Context context) : base(context) { }
        public WelcomeSplashSkin(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WelcomeSplashSkin(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

        public override void StartAnimation(bool haveDoneFirstRun)
        {
            if (haveDoneFirstRun)
            {
                return;
            }

            // The welcome label and the two introduction texts share a second argument of 1000.
            // The question text and both buttons get 1300, so they follow the first group, and all
            // of them get 500.
            var delay = 100;
            AnimateAlphaUp(_welcomeLabel, delay * 10, 500);
            AnimateAlphaUp(_introductionText1, delay * 10, 500);
            AnimateAlphaUp(_introductionText2, delay * 10, 500);

            AnimateAlphaUp(_hearingAidQuestionText, delay * 13, 500);
            AnimateAlphaUp(startLetsGetStarted, delay * 13, 500);
            AnimateAlphaUp(startDemoModeButton, delay * 13, 500);
        }

        public override IAppTheme Theme
        {
            get { return SharedThemeManager.DarkTheme;}
        }
    }
}
