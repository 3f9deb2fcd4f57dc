/*
 * Builds the watch settings page as three on/off switches, each followed by a description, backed
 * by stored user settings. The constructor gets the persistence manager. CreateItems reads each
 * setting and stores a default when none exists, then builds the switches from those values. It
 * also subscribes handlers, so every later change to a switch is written straight back under the
 * same key.
 */
using System;
using System.Collections.ObjectModel;
using Common;
using Gandalf.Classes;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;
using Persistence;
using System.Threading.Tasks;
using System.ComponentModel;
using Gandalf.ViewModels.Common;

namespace Gandalf.ViewModels.More
{
    public class WatchSettingsViewModel : PageViewModelBase
    {
		IPersistenceManager persistenceManager;

        /// <summary>
        /// Returns the base class's PageElements collection unchanged.
        /// </summary>
        protected override ObservableCollection<PageElementViewModel> Elements
        {
            get { return PageElements; }
        }

        public WatchSettingsViewModel()
        {
			var watchClient = Singleton.Get<IPersistenceManager>();
			// Blocks the constructor until the persistence manager task completes, so the field is
			// set before the constructor returns.
			watchClient.Wait();
			persistenceManager = watchClient.Result;

            Title = CreateTitle(new StringsIds("WatchHeaderTitle"));

            // This page shows no footer view.
            Footer.ShowView = false;
        }

        protected async override Task<PageElementViewModel[]> CreateItems()
        {
			// A missing setting is written with a default: crown adjustment on, haptic feedback
			// off and sound enhancer off. The stored state then matches what the switches first
			// show.
			var crownAdjustmentSetting = persistenceManager.GetUserSettingAsBoolNullable("crown_adjustment_preference");
			if (crownAdjustmentSetting == null)
			{
				crownAdjustmentSetting = true;
				persistenceManager.SetUserSetting("crown_adjustment_preference", true);
			}

			var hapticFeedbackSetting = persistenceManager.GetUserSettingAsBoolNullable("haptic_feedback_preference");
			if (hapticFeedbackSetting == null)
			{
				hapticFeedbackSetting = false;
				persistenceManager.SetUserSetting("haptic_feedback_preference", false);
			}

			var soundEnhancerSetting = persistenceManager.GetUserSettingAsBoolNullable("sound_enhancer_preference");
			if (soundEnhancerSetting == null)
			{
				soundEnhancerSetting = false;
				persistenceManager.SetUserSetting("sound_enhancer_preference", false);
			}

			// The crown switch reads a null value as on and the other two read it as off, which
			// matches the defaults above. By this point none of the three values is null.
			var crownAdjustmentViewModel = LabelAndSwitchViewModel.CreateLabelAndSwitchViewModel(new StringsIds("WatchSettingCrownAdjustmentHeader"), SharedThemeManager.LightTheme.Background, crownAdjustmentSetting == null || crownAdjustmentSetting.Value == true);
			var hapticFeedbackViewModel = LabelAndSwitchViewModel.CreateLabelAndSwitchViewModel(new StringsIds("WatchSettingHapticFeedbackHeader"), SharedThemeManager.LightTheme.Background, hapticFeedbackSetting != null && hapticFeedbackSetting.Value == true);
			var soundEnhancerViewModel = LabelAndSwitchViewModel.CreateLabelAndSwitchViewModel(new StringsIds("WatchSettingSoundEnhancerHeader"), SharedThemeManager.LightTheme.Background, soundEnhancerSetting != null && soundEnhancerSetting.Value == true);

			// Each handler ignores changes to other properties and saves only a change of
			// SelectedValue, under the same key that was read above.
			crownAdjustmentViewModel.SwitchViewModel.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
			{
				var control = sender as SwitchViewModel;
				if (e.PropertyName == PropertyUtility.GetPropertyName(() => control.SelectedValue) && control != null)
				{
					persistenceManager.SetUserSetting("crown_adjustment_preference", control.SelectedValue);
				}
			};

			hapticFeedbackViewModel.SwitchViewModel.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
			{
				var control = sender as SwitchViewModel;
				if (e.PropertyName == PropertyUtility.GetPropertyName(() => control.SelectedValue) && control != null)
				{
					persistenceManager.SetUserSetting("haptic_feedback_preference", control.SelectedValue);
				}
			};

			soundEnhancerViewModel.SwitchViewModel.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
			{
				var control = sender as SwitchViewModel;
				if (e.PropertyName == PropertyUtility.GetPropertyName(() => control.SelectedValue) && control != null)
				{
					persistenceManager.SetUserSetting("sound_enhancer_preference", control.SelectedValue);
				}
			};

			// The items are built synchronously and wrapped with Task.FromResult. The order is a
			// divider of height 44, then each switch followed by its description.
			return await Task.FromResult(new PageElementViewModel[]
			{
				new DividerPageElementViewModel
				{
					Height = 44f,
					IndentationLevel = -1f,
					BackgroundColor = SharedThemeManager.LightTheme.Background3
				},

				crownAdjustmentViewModel,
				FooterMessageViewModel.CreateFooterMessageWithText(new StringsIds("WatchSettingCrownAdjustmentDescription")),
				hapticFeedbackViewModel,
				FooterMessageViewModel.CreateFooterMessageWithText(new StringsIds("WatchSettingHapticFeedbackDescription")),
				soundEnhancerViewModel,
				FooterMessageViewModel.CreateFooterMessageWithText(new StringsIds("WatchSettingSoundEnhancerDescription")),

			});
        }
    }
}
