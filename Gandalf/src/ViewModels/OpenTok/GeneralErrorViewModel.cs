/*
 * Shows a generic live assistance error page with an icon, four text labels and one Close footer
 * button. The constructor registers the instance in the TAStateManager under the VoIP manager's
 * BasicInfoViewModelId. Init then looks up the entry for a given id to find the
 * LiveAssistanceViewModel. Closing removes the registration, calls LiveSupportVMClose(false) on
 * that view model, closes it, and closes this page as well only when CloseThis is set. Init must
 * therefore have run before the Close button is used.
 */
using Gandalf.Managers.VoipManager;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;
using System;

namespace Gandalf.ViewModels.OpenTok
{
    public class GeneralErrorViewModel : BasicInfoPageViewModel
    {
        #region fields

        /// <summary>
        /// Entry read in Init; only its ViewModel is used.
        /// </summary>
        private TAInitArguments InitArguments;
        private LiveAssistanceViewModel _liveSupportViewModel;

        private readonly IVoipManager _voipCallManager;
        private readonly TAStateManager _tAStateManager;
        #endregion fields

        #region properties

        private LabelViewModel _errorGeneralHeader2;
        private LabelViewModel _errorGeneralBody;
        private LabelViewModel _errorGeneralBody2;

        public FooterViewModel FooterViewModel { get; private set; }

        /// <summary>
        /// When false, OnClose closes the live assistance view model but leaves this page open.
        /// </summary>
        public bool CloseThis { get; set; }

        public LabelViewModel ErrorGeneralHeader2
        {
            get { return _errorGeneralHeader2; }
            protected set
            {
                _errorGeneralHeader2 = value;
                RaisePropertyChanged(() => ErrorGeneralHeader2);
            }
        }

        public LabelViewModel ErrorGeneralBody
        {
            get { return _errorGeneralBody; }
            protected set
            {
                _errorGeneralBody = value;
                RaisePropertyChanged(() => ErrorGeneralBody);
            }
        }

        public LabelViewModel ErrorGeneralBody2
        {
            get { return _errorGeneralBody2; }
            protected set
            {
                _errorGeneralBody2 = value;
                RaisePropertyChanged(() => ErrorGeneralBody2);
            }
        }

        #endregion properties

        #region ctor

        public GeneralErrorViewModel(IVoipManager voipManager, TAStateManager tAStateManager)
        {
            this._voipCallManager = voipManager ?? throw new ArgumentNullException(nameof(voipManager));
            this._tAStateManager = tAStateManager ?? throw new ArgumentNullException(nameof(tAStateManager));

            // GNColor.Empty leaves the icon without a tint colour.
            Image = new IconViewModel
            {
                IconName = "tele_problem",
                NormalColor = GNColor.Empty,
            };

            Title = new LabelViewModel
            {
                Text = new StringsIds("LiveAssistanceErrorGeneralHeader"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter
            };

            ErrorGeneralHeader2 = new LabelViewModel
            {
                Text = new StringsIds("LiveAssistanceErrorGeneralHeader2"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter
            };

            ErrorGeneralBody = new LabelViewModel
            {
                Text = new StringsIds("LiveAssistanceErrorGeneralBody"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.Title
            };

            ErrorGeneralBody2 = new LabelViewModel
            {
                Text = new StringsIds("LiveAssistanceErrorGeneralBody2"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.Title
            };

            FooterViewModel = FooterViewModelFactory.CreateFooter(ColorStyles.Light);
            // The Close button runs OnClose.
            FooterViewModel.AddBoldButton(
                iconName: null,
                new StringsIds("ToolbarItemClose"),
                new MvxCommand(OnClose),
                horizontalAlignment: Alignment.Center,
                iconHorizontalAlignment: Alignment.Left);

            // StartNew creates the entry under the VoIP manager's id and this page stores itself
            // in it, so OnClose can remove the same key later.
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

            // Null when the entry's view model is not a LiveAssistanceViewModel; OnClose
            // dereferences it.
            _liveSupportViewModel = InitArguments.ViewModel as LiveAssistanceViewModel;
        }

        public override void OnClose()
        {
            // Removes the entry the constructor created before the live assistance view model is
            // closed.
            _tAStateManager.Remove(_voipCallManager.BasicInfoViewModelId);

            // The live assistance view model runs its own close logic with false before it is
            // closed here.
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
