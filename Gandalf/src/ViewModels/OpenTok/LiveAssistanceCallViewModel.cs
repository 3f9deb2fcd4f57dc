/*
 * Builds the incoming live-assistance call screen: a white centered title and a white body line
 * naming the caller.
 */
using System;
using Gandalf.Classes;
using Gandalf.Managers.VoipManager;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Gandalf.ViewModels.OpenTok
{
    public class LiveAssistanceCallViewModel : BaseViewModel
    {
        private LabelViewModel _title;
        private LabelViewModel _labelFromName;
        private readonly IVoipManager _voipManager;

        public LabelViewModel Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public LabelViewModel LabelFromName
        {
            get { return _labelFromName; }
            set { SetProperty(ref _labelFromName, value); }
        }

        public LiveAssistanceCallViewModel(IVoipManager voipManager)
        {
            // A null manager throws ArgumentNullException at once. The manager must also have an
            // ActiveCall with a Payload at this point, because the caller name is read from it
            // below.
            _voipManager = voipManager ?? throw new ArgumentNullException(nameof(voipManager));
            Title = new LabelViewModel
            {
                Text = new StringsIds("AssistLiveCallNotificationTitle"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter,
                NormalColor = GNColor.WhiteColor
            };

            // The "[HCP.name]" placeholder in the localized text is replaced with the active
            // call's caller name.
            LabelFromName = new LabelViewModel
            {
                Text = new StringsIds("AssistLiveCallNotificationText").Replace("[HCP.name]", _voipManager.ActiveCall.Payload.CallerName),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered,
                NormalColor = GNColor.WhiteColor
            };
        }

        /// <summary>
        /// Adds nothing beyond the base bundle handling.
        /// </summary>
        protected override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
        }
    }
}
