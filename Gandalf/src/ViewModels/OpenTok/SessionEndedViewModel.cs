/*
 * Shows the success page after a live assistance session, with a check icon, a title and a Close
 * footer button. Its lifecycle matches GeneralErrorViewModel. The constructor registers the
 * instance under the VoIP manager's BasicInfoViewModelId, and Init finds the
 * LiveAssistanceViewModel from the entry for the given id. OnClose removes the registration,
 * closes the live assistance view model, and closes this page only when CloseThis is set.
 */
using Gandalf.Managers.VoipManager;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System;

namespace Gandalf.ViewModels.OpenTok
{
    public class SessionEndedViewModel : BasicInfoPageViewModel
    {
        #region fields

        private TAInitArguments InitArguments;
        private LiveAssistanceViewModel _liveSupportViewModel;

        private readonly IVoipManager _voipCallManager;
        private readonly TAStateManager _tAStateManager;

        #endregion fields

        #region properties

        public FooterViewModel FooterViewModel { get; private set; }

        /// <summary>
        /// When false, OnClose closes the live assistance view model but leaves this page open.
        /// </summary>
        public bool CloseThis { get; set; }

        #endregion properties

        #region ctor

        public SessionEndedViewModel(IVoipManager voipManager, TAStateManager tAStateManager)
        {
            this._voipCallManager = voipManager ?? throw new ArgumentNullException(nameof(voipManager));
            this._tAStateManager = tAStateManager ?? throw new ArgumentNullException(nameof(tAStateManager));

            Image = new IconViewModel
            {
                IconName = "con_middle_person_check",
                NormalColor = SharedThemeManager.LightTheme.Success,
            };

            Title = new LabelViewModel
            {
                Text = new StringsIds("LiveAssistanceSuccessTitle"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.Title
            };

            FooterViewModel = FooterViewModelFactory.CreateFooter(ColorStyles.Light);
            FooterViewModel.AddBoldButton(
                iconName: null,
                new StringsIds("ToolbarItemClose"),
                new MvxCommand(OnClose),
                horizontalAlignment: Alignment.Center,
                iconHorizontalAlignment: Alignment.Left);

            // Registers under the same key that OnClose removes.
            _tAStateManager.StartNew(this._voipCallManager.BasicInfoViewModelId).ViewModel = this;
        }

        #endregion ctor

        #region public methods

        public void Init(Guid id)
        {
            // This local hides the injected field and reads the state manager registered as an
            // MvvmCross singleton.
            var _tAStateManager = MvvmCross.Platform.Mvx.GetSingleton<TAStateManager>();

            InitArguments = _tAStateManager[id];

            _liveSupportViewModel = InitArguments.ViewModel as LiveAssistanceViewModel;
        }

        public override void OnClose()
        {
            _tAStateManager.Remove(_voipCallManager.BasicInfoViewModelId);

            // Requires Init to have found a LiveAssistanceViewModel; the field is null otherwise.
            _liveSupportViewModel.LiveSupportVMClose(false);

            Close(_liveSupportViewModel);

            if (CloseThis)
            {
                Close(this);
            }
        }

        #endregion public methods
    }
}
