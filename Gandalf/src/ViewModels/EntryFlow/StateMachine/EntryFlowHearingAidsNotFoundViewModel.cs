/*
 * Backs an overlay that tells the user no hearing aids were found. The constructor builds the
 * labels and one bordered button whose command closes the overlay, then subscribes to the shared
 * entry-flow events. Both ways of closing, the button and the pairing-dialog event, go through
 * CloseVM, which detaches the handler before asking the navigation service to close this view
 * model. An instance therefore stays attached to the events from construction until one of those
 * two paths runs.
 */
using Gandalf.Classes;
using Gandalf.Extensions;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using System;

namespace Gandalf.ViewModels.EntryFlow.StateMachine
{
    /// <summary>
    /// Overlay shown when no hearing aids were found; it closes from its button or when the pairing
    /// dialog is about to appear.
    /// </summary>
    public class EntryFlowHearingAidsNotFoundViewModel : MvxViewModel
    {
        #region PrivateFields
        private readonly IEntryFlowEvents _entryFlowEvents;
        private readonly IMvxNavigationService _navigationService;
        #endregion

        #region Constructors
        public EntryFlowHearingAidsNotFoundViewModel(IEntryFlowEvents entryFlowEvents, IMvxNavigationService navigationService)
        {
            _entryFlowEvents = entryFlowEvents;
            _navigationService = navigationService;
            // The command must exist before the button factory call below receives it; reordering
            // would hand the button a null command.
            CloseOverlayCommand = new MvxCommand(() => CloseVM());
            // Each text key comes from nameof of the property it fills, so renaming a property
            // also changes the string key it looks up.
            NoHearingAidsTitle = new LabelViewModel { Text = new StringsIds(nameof(NoHearingAidsTitle)), FontStyle = SharedThemeManager.LightTheme.FontStyles.NoHearingAidsFoundTitle };
            NoHearingAidsBodyText = new LabelViewModel { Text = new StringsIds(nameof(NoHearingAidsBodyText)), FontStyle = SharedThemeManager.LightTheme.FontStyles.NoHearingAidsBodyText };
            NoHearingAidsLsItem1 = new LabelViewModel { Text = new StringsIds(nameof(NoHearingAidsLsItem1)), FontStyle = SharedThemeManager.LightTheme.FontStyles.NoHearingAidsLineText};
            NoHearingAidsLsItem2 = new LabelViewModel { Text = new StringsIds(nameof(NoHearingAidsLsItem2)), FontStyle = SharedThemeManager.LightTheme.FontStyles.NoHearingAidsLineText };
            NoHearingAidsLsItem3 = new LabelViewModel { Text = new StringsIds(nameof(NoHearingAidsLsItem3)), FontStyle = SharedThemeManager.LightTheme.FontStyles.NoHearingAidsLineText };
            NoHearingAidsMainButton = ButtonViewModelFactory.CreateButton(null, new StringsIds(nameof(NoHearingAidsMainButton)), CloseOverlayCommand, ColorStyles.Light);
            // The button gets a 1-unit border in the theme's brand color, the same color its label
            // text receives below.
            NoHearingAidsMainButton.ShowBorder = true;
            NoHearingAidsMainButton.BorderColor = SharedThemeManager.LightTheme.Brand;
            NoHearingAidsMainButton.BorderWidth = 1;
            // Assigning TextColor here also changes the shared theme style unless the FontStyles
            // getter returns a copy.
            var foundAndReadyFontStyle = SharedThemeManager.LightTheme.FontStyles.NoHearingAidsTryAgainButtonText;
            foundAndReadyFontStyle.TextColor = SharedThemeManager.LightTheme.Brand;
            NoHearingAidsMainButton.Label.FontStyle = foundAndReadyFontStyle;
            // Subscribing comes last, after every property is built; the handler is removed only
            // through CloseVM.
            Subscribe();
        }
        #endregion

        /// <summary>
        /// Sender and arguments are ignored, so any raising of this event closes the overlay.
        /// </summary>
        private void EntryFlowEvents_OnWillDisplayPairingDialog(object sender, EventArgs e)
        {
            CloseVM();
        }

        /// <summary>
        /// Unsubscribing first keeps the shared event hub from holding this instance after it
        /// closes, and avoids a second close.
        /// </summary>
        private void CloseVM()
        {
            Unsubscribe();
            _navigationService.Close(this);
        }

        private void Subscribe()
        {
            _entryFlowEvents.OnWillDisplayPairingDialog += EntryFlowEvents_OnWillDisplayPairingDialog;
        }

        private void Unsubscribe()
        {
            _entryFlowEvents.OnWillDisplayPairingDialog -= EntryFlowEvents_OnWillDisplayPairingDialog;
        }

        public LabelViewModel NoHearingAidsTitle { get; }
        public LabelViewModel NoHearingAidsBodyText { get; }
        public LabelViewModel NoHearingAidsLsItem1 { get; }
        public LabelViewModel NoHearingAidsLsItem2 { get; }
        public LabelViewModel NoHearingAidsLsItem3 { get; }
        public ButtonViewModel NoHearingAidsMainButton { get; }

        public MvxCommand CloseOverlayCommand { get; private set; }
        /// <summary>
        /// A fixed name, the same for every instance and not taken from the theme.
        /// </summary>
        public string VideoPath { get { return "Searching_Light"; } }
        public GNColor CircleColor
        {
            get
            {
                // Parsed from the hex string anew on each read rather than cached.
                return GNColor.FromHex("DDDDDD");
            }
        }
    }
}
