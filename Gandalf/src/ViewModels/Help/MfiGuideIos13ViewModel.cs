using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.ViewModels.Help
{
    /// <summary>
    /// Mfi guide ios13 view model.
    /// </summary>
    public class MfiGuideIos13ViewModel : MfiGuideBaseViewModel
    {
        /// <summary>
        /// Gets or sets the icon for the first tip.
        /// </summary>
        /// <value>The first tip icon.</value>
        public IconViewModel TipsIcon1 { get; set; }

        /// <summary>
        /// Gets or sets the icon for the second tip.
        /// </summary>
        /// <value>The second tip icon.</value>
        public IconViewModel TipsIcon2 { get; set; }

        /// <summary>
        /// Gets or sets the icon for the third tip.
        /// </summary>
        /// <value>The third tip icon.</value>
        public IconViewModel TipsIcon3 { get; set; }

        /// <summary>
        /// The constructor fills every label and icon at once, so bindings see them as soon as the
        /// view model exists.
        /// </summary>
        public MfiGuideIos13ViewModel()
        {
            Setup();
        }

        /// <summary>
        /// Setups the View Model.
        /// </summary>
        private void Setup()
        {
            // TipsLabel and AccessiblityLabel properties are declared on MfiGuideBaseViewModel;
            // this class only supplies the iOS 13 strings.
            this.TipsLabel1 = new LabelViewModel()
            {
                Text = new StringsIds("TipsForIphoneIOS13GuidanceItem1"),
                FontStyle = this._bodyLeft
            };

            this.TipsLabel2 = new LabelViewModel()
            {
                Text = new StringsIds("TipsForIphoneIOS13GuidanceItem2"),
                FontStyle = this._bodyLeft
            };

            this.TipsLabel3 = new LabelViewModel()
            {
                Text = new StringsIds("TipsForIphoneIOS13GuidanceItem3"),
                FontStyle = this._bodyLeft
            };

            // GNColor.Empty as NormalColor leaves these icons without a tint colour set here.
            this.TipsIcon1 = new IconViewModel()
            {
                IconName = "icon_ios_settings_s",
                NormalColor = GNColor.Empty,
            };

            this.TipsIcon2 = new IconViewModel()
            {
                IconName = "icon_ios_accessibility_s",
                NormalColor = GNColor.Empty,
            };

            this.TipsIcon3 = new IconViewModel()
            {
                IconName = "icon_ios_hearingaid_s",
                NormalColor = GNColor.Empty,
            };

            // The accessibility labels share the body-left font style with the tips labels, so
            // both lists render alike.
            this.AccessiblityLabel1 = new LabelViewModel()
            {
                Text = new StringsIds("AccessibilityIOS13GuidanceItem1"),
                FontStyle = this._bodyLeft
            };

            this.AccessiblityLabel2 = new LabelViewModel()
            {
                Text = new StringsIds("AccessibilityIOS13GuidanceItem2"),
                FontStyle = this._bodyLeft
            };

            this.AccessiblityLabel3 = new LabelViewModel()
            {
                Text = new StringsIds("AccessibilityIOS13GuidanceItem3"),
                FontStyle = this._bodyLeft
            };
        }
    }
}
