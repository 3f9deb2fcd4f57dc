/*
 * Drives a small indicator badge made of a label, a theme-coloured background, a corner radius,
 * padding and a hidden flag, and each of these raises a property change for bound views. The
 * constructor builds the label, subscribes to the static
 * DemoModeHelper.HideDemoModeIndicatorChanged event and works out the hidden state straight away.
 * Each later event recomputes that state through UpdateHidden. ForceHidden and Dispose both remove
 * the subscription, because a static event holds a reference to this instance and keeps updating
 * it.
 */
using System;
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;
using Gandalf.CloudEnvironment;
using Gandalf.ViewModels.Common;
using Resources;

namespace Gandalf.ViewModels
{
    /// <summary>
    /// The ViewModel for the sticky indicator that shows when the app is in Demo Mode.
    /// </summary>
    public class DemoModeViewModel : MvxViewModel, IDisposable
    {
        /// <summary>
        /// Replaced only in the constructor. UpdateHidden changes its Text in place, so the
        /// DemoLabel change notification is not raised again after construction.
        /// </summary>
        LabelViewModel demoLabel;
        GNColor backgroundColor;

        /// <summary>
        /// Defaults that stay in place until a caller or binding sets CornerRadius or Padding.
        /// Nothing else in this class changes them.
        /// </summary>
        float cornerRadius = 4;
        float padding = 3;

        /// <summary>
        /// Written only through IsHidden, by UpdateHidden or by ForceHidden.
        /// </summary>
        bool isHidden;
        #region Constructors

        public DemoModeViewModel()
        {
            DemoLabel = new LabelViewModel()
            {
                Text = new StringsIds("SettingsDemoModeTabIndicator"),
                FontStyle = new FontStyle()
                {
                    Name = CommonConfig.FontName,
                    TextColor = GNColor.WhiteColor,
                    Size = 12f,
                    HorizontalAlignment = Alignment.Center
                }
            };

            // The colour is read once here, and nothing in this class updates BackgroundColor
            // again.
            var theme = SharedThemeManager.LightTheme;
            BackgroundColor = theme.Brand;

            // Subscribing before the call below means the state already in effect is applied now,
            // and any later helper change is applied by the handler.
            DemoModeHelper.HideDemoModeIndicatorChanged += DemoModeHelper_HideDemoModeIndicatorChanged;

            UpdateHidden();
        }

        #endregion //Constructors

        #region Properties

        public LabelViewModel DemoLabel
        {
            get { return demoLabel; }
            set { demoLabel = value; RaisePropertyChanged("DemoLabel"); }
        }

        public GNColor BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; RaisePropertyChanged("BackgroundColor"); }
        }

        public float CornerRadius
        {
            get { return cornerRadius; }
            set { cornerRadius = value; RaisePropertyChanged("CornerRadius"); }
        }

        public float Padding
        {
            get { return padding; }
            set { padding = value; RaisePropertyChanged("Padding"); }
        }
        
        public bool IsHidden
        {
            get { return isHidden; }
            private set { isHidden = value; RaisePropertyChanged("IsHidden"); }
        }

        #endregion //Properties.

        #region Callbacks

        /// <summary>
        /// Updates the the <see cref="IsHidden"/> Property based on the current value of the <see cref="DemoModeHelper"/> static class.
        /// </summary>
        private void UpdateHidden()
        {
            // This local shadows the field. The field is written once at the end through IsHidden,
            // so each call raises a single change notification.
            bool isHidden;

            isHidden = DemoModeHelper.HideDemoModeIndicator;

            // Example: the helper asks to hide and the current environment's CloudUrl equals
            // DemoModeHelper.CloudURL, so isHidden stays true and the label is left as it is. If
            // the two URLs differ, ForceHideDemoIndicator decides instead and the label shows a
            // URL code.
            if (isHidden)
            {
                var currentEnvironment = CloudConstants.GetCloudEnvironmentData(Settings.Environment);
                if (currentEnvironment.CloudUrl != DemoModeHelper.CloudURL)
                {
                    // If there is a specific URL set then they are behind a
                    // different APIM than prod.  Don't hide it.
                    isHidden = DemoModeHelper.ForceHideDemoIndicator;
                    // Each known CloudURL maps to a short code shown through UITestIDs.CloudURL,
                    // and any other URL gets "-". The match is exact string equality, so a URL
                    // that differs only in case or in its trailing slash falls through to the last
                    // branch.
                    if (DemoModeHelper.CloudURL == "https://evlapis.hearingcloud.example/")
                    {
                        DemoLabel.Text = new StringsIds(UITestIDs.CloudURL, "evl");
                    }
                    else if (DemoModeHelper.CloudURL == "https://verapis.hearingcloud.example/")
                    {
                        DemoLabel.Text = new StringsIds(UITestIDs.CloudURL, "ver");
                    }
                    else if (DemoModeHelper.CloudURL == "https://eduservices.hearingcloud.example/")
                    {
                        DemoLabel.Text = new StringsIds(UITestIDs.CloudURL, "edu");
                    }
                    else if (DemoModeHelper.CloudURL == "https://tstapis.hearingcloud.example/")
                    {
                        DemoLabel.Text = new StringsIds(UITestIDs.CloudURL, "tst");
                    }
                    else if (DemoModeHelper.CloudURL == "https://alpapis.hearingcloud.example/")
                    {
                        DemoLabel.Text = new StringsIds(UITestIDs.CloudURL, "alp");
                    }
                    else if (DemoModeHelper.CloudURL == "https://apis.hearingcloud.example/")
                    {
                        DemoLabel.Text = new StringsIds(UITestIDs.CloudURL, "prod");
                    }
                    else if (DemoModeHelper.CloudURL == "https://devgateway.hearingcloud.example/")
                    {
                        DemoLabel.Text = new StringsIds(UITestIDs.CloudURL, "dev");
                    }
                    else if (DemoModeHelper.CloudURL == "https://intapis.hearingcloud.example/")
                    {
                        DemoLabel.Text = new StringsIds(UITestIDs.CloudURL, "int");
                    }
                    else if (DemoModeHelper.CloudURL == "https://stgapis.hearingcloud.example/")
                    {
                        DemoLabel.Text = new StringsIds(UITestIDs.CloudURL, "stg");
                    }
                    else
                    {
                        DemoLabel.Text = new StringsIds(UITestIDs.CloudURL, "-");
                    }
                }
            }
            else
            {
                // When the indicator is not hidden, the standard text is restored in case an
                // earlier call replaced it with a URL code.
                DemoLabel.Text = new StringsIds("SettingsDemoModeTabIndicator");
            }

            IsHidden = isHidden;
        }

        /// <summary>
        /// Forces the demo mode indicator to be hidden.
        /// </summary>
        public void ForceHidden()
        {
            // Unsubscribing first keeps a later helper event from running UpdateHidden and showing
            // the indicator again.
            DemoModeHelper.HideDemoModeIndicatorChanged -= DemoModeHelper_HideDemoModeIndicatorChanged;

            IsHidden = true;
        }

        private void DemoModeHelper_HideDemoModeIndicatorChanged(object sender, EventArgs e)
        {
            UpdateHidden();
        }

        #endregion //Callbacks.

        #region IDisposable

        private bool isDisposed = false;

        public void Dispose()
        {
            // Dispose(bool) only unsubscribes, so suppressing finalization before it changes no
            // outcome.
            GC.SuppressFinalize(this);

            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            // Repeated calls return here, so the unsubscribe runs at most once.
            if (isDisposed)
            {
                return;
            }

            //Clean up any managed members here.
            if (disposing)
            {
                // Removing a handler that ForceHidden already removed has no effect, so both paths
                // can run on the same instance.
                DemoModeHelper.HideDemoModeIndicatorChanged -= DemoModeHelper_HideDemoModeIndicatorChanged;
            }

            isDisposed = true;
        }

        ~DemoModeViewModel()
        {
            // Passes false so the static event is not touched from the finalizer.
            Dispose(false);
        }

        #endregion
    }
}
