/*
 * Builds the summary section of a favorite's details from one Favorite object. The view model gets
 * the program manager and the smart-adjustment manager from the MvvmCross container and fills its
 * labels, icon, volume sliders, sound-enhancer sliders, up to three smart-button toggles, a gain
 * summary and a TSG section from that favorite. The volume labels and sliders come from the
 * microphone volume model, so that model must be prepared before they are read. Smart buttons are
 * built only if the favorite has a non-blank active smart-button key.
 */
using System.Collections.ObjectModel;
using CyveZo.App.Tracking;
using Resources;
using Model;
using Gandalf.Favorites;
using MvvmCross.Platform;
using Gandalf.Classes;
using Gandalf.Home;
using Gandalf.Home.SmartAdjust;
using Gandalf.ViewModels.Common;
using System;

namespace Gandalf.ViewModels.Favorites
{
    public class SectionSummaryViewModel : SectionContentViewModel
    {
        /// <summary>
        /// Taken from the container singleton; it gives both the program name for BasedOnText and
        /// the hearing system passed to the gain summary.
        /// </summary>
        private ProgramManager programManager;

        private Gandalf.Home.SmartAdjust.ISmartAdjustmentManager smartAdjustmentManager;

        public LabelViewModel BasedOnText { get; set; }

        public IconViewModel BasedOnIcon { get; set; }

        public LabelViewModel VolumeText { get; set; }

        public LabelViewModel VolumeLeftText { get; set; }

        public LabelViewModel VolumeRightText { get; set; }

        /// <summary>
        /// Read-only: both volume models are created once in the constructor and never replaced.
        /// </summary>
        public VolumeSliderViewModel MicrophoneVolumes { get { return microphoneVolumes; } }

        public VolumeSliderViewModel DeviceVolumes { get { return deviceVolumes; } }

        public AdvancedFeatureSliderViewModel LeftVolumeSlider { get; set; }

        public AdvancedFeatureSliderViewModel RightVolumeSlider { get; set; }

        public GainViewModel FavoritesGainViewModel { get; set; }

        public LabelViewModel SoundEnhancerTitle { get; set; }

        public SoundEnhancerSliderViewModel FavoritesSoundEnhancerSliders { get; set; }
        private VolumeSliderViewModel microphoneVolumes;
        private VolumeSliderViewModel deviceVolumes;
        public LabelViewModel SmartButtonSectionTitle { get; set; }
        public ToggleViewModel<SmartAdjustmentDefinition> FirstSmartButton { get; set; }
        public ToggleViewModel<SmartAdjustmentDefinition> SecondSmartButton { get; set; }
        public ToggleViewModel<SmartAdjustmentDefinition> ThirdSmartButton { get; set; }

        private TSGFavoriteDetailsViewModel tsgFavoriteSection;
        public TSGFavoriteDetailsViewModel TSGFavoriteSection
        {
            get => tsgFavoriteSection;
            set => SetProperty(ref tsgFavoriteSection, value);
        }

        /// <summary>
        /// All setup happens here, so every property shown reflects the favorite as it was at
        /// construction.
        /// </summary>
        public SectionSummaryViewModel(Favorite favorite, ITracker tracker)
        {
            tsgFavoriteSection = new TSGFavoriteDetailsViewModel(tracker);
            programManager = Mvx.GetSingleton<ProgramManager>();
            smartAdjustmentManager = Mvx.GetSingleton<Gandalf.Home.SmartAdjust.ISmartAdjustmentManager>();

            microphoneVolumes = new VolumeSliderViewModel();
            deviceVolumes = new VolumeSliderViewModel();
            // These must run before VolumeLeftText, VolumeRightText and the two slider properties
            // below, which read values from microphoneVolumes.
            microphoneVolumes.PrepareMicrophoneSliders(favorite);
            deviceVolumes.PrepareDeviceSliders(favorite);

            // The resource text has trailing whitespace trimmed, so exactly one space separates it
            // from the program name. ProgramIndex goes through int because the favorite's field
            // and the ProgramIndex enum are different types.
            this.BasedOnText = new LabelViewModel()
            {
                Text = new StringsIds("FavoriteDetailsSectionHeaderSubtitleBasedOn", Resources.Strings.FavoriteDetailsSectionHeaderSubtitleBasedOn.TrimEnd() + " " + programManager.GetProgramName((ProgramIndex)(int)favorite.ProgramIndex)),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            this.BasedOnIcon = new IconViewModel()
            {
                IconName = Gandalf.Utils.ImageResourceFactory.ImageFromEnvironmentID(favorite.ProgramEnvironmentId, IconSize.IconExtraSmall),
                NormalColor = SharedThemeManager.LightTheme.Element

            };

            this.VolumeText = new LabelViewModel()
            {
                Text = new StringsIds("FavoriteDetailsSummaryVolumeSectionHeader"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            // Left and right texts come from the microphone sliders; deviceVolumes is only exposed
            // through DeviceVolumes.
            this.VolumeLeftText = new LabelViewModel()
            {
                Text = microphoneVolumes.LeftVolumeSlider.FeatureValue.Text,
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            this.VolumeRightText = new LabelViewModel()
            {
                Text = microphoneVolumes.RightVolumeSlider.FeatureValue.Text,
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            this.SmartButtonSectionTitle = new LabelViewModel()
            {
                Text = new StringsIds("HelpChapterTitleQuickButtons"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            // These share the instances inside microphoneVolumes rather than copies, so changes made through
            // either reference are visible to both.
            this.LeftVolumeSlider = microphoneVolumes.LeftVolumeSlider;
            this.RightVolumeSlider = microphoneVolumes.RightVolumeSlider;

            this.SoundEnhancerTitle = new LabelViewModel()
            {
                Text = new StringsIds("HelpChapterTitleSoundEnhancer"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            this.SetupSoundEnhancer(favorite);

            // If the key is null, empty or whitespace, no smart-button toggles are built, so
            // FirstSmartButton, SecondSmartButton and ThirdSmartButton stay null.
            if(!string.IsNullOrWhiteSpace(favorite.ActiveSmartButtonKey))
            {
                // Looks up the adjustment set for the favorite's own program index and environment
                // id, not the set active on the device.
                var smartButtons = this.smartAdjustmentManager.GetAdjustmentFromEnvironment((int)favorite.ProgramIndex, (int)favorite.ProgramEnvironmentId).Adjustments;
                // The first two builders index entries 0 and 1 without checking, so the adjustment
                // list must hold at least two entries or ObservableCollection's indexer throws
                // ArgumentOutOfRangeException.
                this.CreateToggleButton1(smartButtons, favorite);
                this.CreateToggleButton2(smartButtons, favorite);
                this.CreateToggleButton3(smartButtons, favorite);
            }
            // Gain is built after the smart buttons, using the program manager's current hearing
            // system to decide whether a middle band is shown.
            this.FavoritesGainViewModel = new GainViewModel(favorite, programManager.hearingSystem, tracker);
            tsgFavoriteSection.ReflectFromFavorite(favorite);
        }
        void SetupSoundEnhancer(Favorite favorite)
        {
            // IocConstruct lets the MvvmCross container supply the constructor dependencies; the
            // new instance is then filled from the favorite.
            FavoritesSoundEnhancerSliders = Mvx.IocConstruct<SoundEnhancerSliderViewModel>();
            FavoritesSoundEnhancerSliders.ReflectFromFavorite(favorite);
        }
        /// <summary>
        /// The button label comes from the definition's Key, but selection below is decided by its
        /// Id.
        /// </summary>
        void CreateToggleButton1(ObservableCollection<SmartAdjustmentDefinition> SmartButtons, Favorite favorite)
        {
            var smartButtonName = new StringsIds(SmartButtons[0].Key).Replace(" ", "\n");
            this.FirstSmartButton = new ToggleViewModel<SmartAdjustmentDefinition>(smartButtonName, SmartButtons[0]);
            // Selected only when this definition's Id equals the favorite's active key exactly,
            // using ordinal string equality.
            this.FirstSmartButton.IsSelected = (SmartButtons[0].Id == favorite.ActiveSmartButtonKey);
        }
        void CreateToggleButton2(ObservableCollection<SmartAdjustmentDefinition> SmartButtons, Favorite favorite)
        {
            var smartButtonName = new StringsIds(SmartButtons[1].Key).Replace(" ", "\n");
            this.SecondSmartButton = new ToggleViewModel<SmartAdjustmentDefinition>(smartButtonName, SmartButtons[1]);
            this.SecondSmartButton.IsSelected = (SmartButtons[1].Id == favorite.ActiveSmartButtonKey);
        }
        void CreateToggleButton3(ObservableCollection<SmartAdjustmentDefinition> SmartButtons, Favorite favorite)
        {
            // The third entry is optional: with exactly two adjustments ThirdSmartButton stays
            // null, and any entries past index 2 are never shown.
            if (SmartButtons.Count > 2)
            {
                var smartButtonName = new StringsIds(SmartButtons[2].Key).Replace(" ", "\n");
                this.ThirdSmartButton = new ToggleViewModel<SmartAdjustmentDefinition>(smartButtonName, SmartButtons[2]);
                this.ThirdSmartButton.IsSelected = (SmartButtons[2].Id == favorite.ActiveSmartButtonKey);
            }
        }
    }
}
