/*
 * Base welcome screen layout. It looks up its images, texts, buttons and spinner, fills the texts
 * from string resources and styles them with the Theme font styles. SetDisplayMode must run first,
 * because it fills the fields that StartAnimation, HandleButtonClick and the button properties
 * read. On a first run it hides the main text container, shows the frame and logo and sets up both
 * buttons. Subclasses override FindAllViews, StartAnimation and Theme, and use the alpha helpers
 * to stage their intro fades. A button click fades out the question and buttons and shows the
 * spinner.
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
using Android.Support.Percent;
using Gandalf.Droid.Shared.ViewControls.Base;

namespace Gandalf.Droid.Areas.Main
{
    public class WelcomeSplash : PercentRelativeLayout
    {
        protected ImageView im;
        protected ImageView logo;
        protected ImageView _personBackground;
        protected RelativeLayout text_container;
        protected ViewGroup frame;
        protected TextView brand_name;
        protected TextView _welcomeLabel;
        protected TextView _introductionText1;
        protected TextView _introductionText2;
        protected TextView _hearingAidQuestionText;
        private ProgressBar spinner;
        protected Button startLetsGetStarted;
        protected Button startDemoModeButton;

        public WelcomeSplash(Context context) : base(context)
        {
            
        }

        public WelcomeSplash(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public WelcomeSplash(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        /// <summary>
        /// Does nothing here. Subclasses supply the staged fades.
        /// </summary>
        public virtual void StartAnimation(bool haveDoneFirstRun)
        {
        }

        /// <summary>
        /// CreateButtons runs only when haveDoneFirstRun is false. Otherwise startLetsGetStarted
        /// and startDemoModeButton stay null, and so do DemoModeButton and LetsGetStartedButton.
        /// </summary>
        public virtual void SetDisplayMode(bool haveDoneFirstRun)
        {
            FindAllViews();

            if (!haveDoneFirstRun)
            {
                // Same resource id as the logo field found in FindAllViews.
                ImageView logoComplete = FindViewById<ImageView>(Resource.Id.logo_complete);
                
                LinearLayout mainTextContainer = FindViewById<LinearLayout>(Resource.Id.main_text_container);
                mainTextContainer.Visibility = ViewStates.Gone;

                frame.Visibility = ViewStates.Visible;
                logoComplete.Visibility = ViewStates.Visible;
                CreateButtons();
            }

           
            InitViews();
        }

        protected virtual void FindAllViews()
        {
            // The null check on im makes the lookups and text setup run once per view. Later calls
            // reuse the fields.
            if (im == null)
            {
                im = FindViewById<ImageView>(Resource.Id.im);
                logo = FindViewById<ImageView>(Resource.Id.logo_complete);
                _personBackground = FindViewById<ImageView>(Resource.Id.person_background);
                _welcomeLabel = FindViewById<TextView>(Resource.Id.welcome_label);
                // Theme is virtual, and FindAllViews runs from SetDisplayMode after construction,
                // so a subclass's font styles apply here.
                _welcomeLabel.Text = Strings.WelcomeTitle;
                _welcomeLabel.SetTextStyle(Theme.FontStyles.WelcomeTitle);
                _introductionText1 = FindViewById<TextView>(Resource.Id.introduction_text1);
                _introductionText1.Text = Strings.WelcomeHeader;
                _introductionText1.SetTextStyle(Theme.FontStyles.WelcomeHeader);
                _introductionText2 = FindViewById<TextView>(Resource.Id.introduction_text2);
                _introductionText2.Text = Strings.WelcomeBody;
                _introductionText2.SetTextStyle(Theme.FontStyles.WelcomeHeader);
                _hearingAidQuestionText = FindViewById<TextView>(Resource.Id.hearing_aid_question_text);
                _hearingAidQuestionText.Text = Strings.WelcomeSecondaryTitle;
                _hearingAidQuestionText.SetTextStyle(Theme.FontStyles.WelcomeHIQuestion);
                frame = FindViewById<ViewGroup>(Resource.Id.frame);
                text_container = FindViewById<RelativeLayout>(Resource.Id.text_container);
                spinner = FindViewById<ProgressBar>(Resource.Id.welcome_spinner);
            }
        }

        protected void CreateButtons()
        {
            
            
            startLetsGetStarted = FindViewById<Button>(Resource.Id.lets_get_started);
            startLetsGetStarted.Text = Strings.WeclomeMainButton;
            startDemoModeButton = FindViewById<Button>(Resource.Id.demo_mode_button);
            startDemoModeButton.Text = Strings.WelcomeSecondaryLink;
            startDemoModeButton.SetTextStyle(Theme.FontStyles.WelcomeDemoButton);
            // A transparent background leaves the demo button looking like a text link.
            startDemoModeButton.SetBackgroundColor(Android.Graphics.Color.Transparent);
        }

        /// <summary>
        /// Light by default. FindAllViews and CreateButtons style through it, while
        /// InitBrandNameView always uses the light theme.
        /// </summary>
        public virtual IAppTheme Theme => SharedThemeManager.LightTheme;

        private void InitBrandNameView()
        {
            brand_name = FindViewById<TextView>(Resource.Id.welcome_diagnostic_label_top);
            // The brand label may be absent from the layout. The null-conditional call then skips
            // the styling.
            brand_name?.SetTextStyle(SharedThemeManager.LightTheme.FontStyles.WelcomeBrandName);

        }

        private void InitViews()
        {
            InitBrandNameView();
        }

        /// <summary>
        /// Needs the buttons from CreateButtons and the spinner from FindAllViews, so it fits the
        /// first-run path of SetDisplayMode.
        /// </summary>
        public void HandleButtonClick()
        {
            HideButtonsOnClick();
            spinner.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Alpha is set to 0 at once, so the view is invisible during the delay, then fades to 1
        /// over animationTime milliseconds.
        /// </summary>
        protected void AnimateAlphaUp(View view, int delay, int animationTime)
        {
            view.Alpha = 0.0f;

            view.Animate()
                .Alpha(1.0f)
                .SetDuration(animationTime)
                .SetStartDelay(delay)
                .Start();
        }

        /// <summary>
        /// Mirror of AnimateAlphaUp: alpha jumps to 1, then fades to 0 after the delay.
        /// </summary>
        protected void AnimateAlphaDown(View view, int delay, int animationTime)
        {
            view.Alpha = 1.0f;

            view.Animate()
                .Alpha(0.0f)
                .SetDuration(animationTime)
                .SetStartDelay(delay)
                .Start();
        }

        private void HideButtonsOnClick()
        {
            // Zero delay and zero duration hide the question and both buttons at once.
            AnimateAlphaDown(_hearingAidQuestionText, 0, 0);
            AnimateAlphaDown(startLetsGetStarted, 0, 0);
            AnimateAlphaDown(startDemoModeButton, 0, 0);
        }

        /// <summary>
        /// Exposed so the host can wire click handlers to the buttons.
        /// </summary>
        public Android.Widget.Button DemoModeButton => startDemoModeButton;
        public Android.Widget.Button LetsGetStartedButton => startLetsGetStarted;
    }
}
