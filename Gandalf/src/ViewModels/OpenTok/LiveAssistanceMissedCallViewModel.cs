/*
 * Startup-rule dialog that tells the user about a missed live-assistance session, showing when it
 * happened from a timestamp kept in user settings. Execute shows the dialog, and its single OK
 * button clears the stored timestamp and raises OnCompletion with false.
 */
using System;
using System.Globalization;
using Gandalf.Classes;
using Gandalf.Managers.StartupManager.Rules;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using Persistence;

namespace Gandalf.ViewModels.OpenTok
{
    public class LiveAssistanceMissedCallViewModel : MvxViewModel, IRuleShowDialog<bool>, IRuleCompletion<bool>
    {
        private readonly IPersistenceManager _persistenceManager;

        public LiveAssistanceMissedCallViewModel(IPersistenceManager persistenceManager)
        {
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
        }

        public event EventHandler<bool> OnCompletion;

        public void Execute()
        {
            DialogButtonViewModel button = DialogViewModelInitArguments.CreateDefaultButton(
                new StringsIds("ROSNewRSRButtonOk"),
                new MvxCommand(() =>
                {
                    _persistenceManager.SetUserSetting("settings.la.missedCall.timestamp", string.Empty);
                    OnCompletion?.Invoke(this, false);
                })
                , true);

            // The stored value is parsed with the invariant culture; an unparseable value makes
            // DateTime.Parse throw before any dialog appears, so Execute needs a valid timestamp
            // already stored.
            var timeStamp = DateTime.Parse(
                _persistenceManager.GetUserSettingAsString("settings.la.missedCall.timestamp"), 
                CultureInfo.InvariantCulture);

            // The time is inserted into the title's placeholder as day-month-year followed by a
            // 24-hour clock time.
            DialogViewModel.ShowDialog(
                new StringsIds("AssistLiveAlertTitle").Replace("{MissedSession.datetime}", timeStamp.ToString("dd-MM-yyyy, HH:mm")),
                new StringsIds("AssistLiveAlertBodyText"),
                new DialogButtonViewModel[] { button },
                float.NaN, 
                DialogPlacement.NotSet, 
                null, 
                false, 
                null,
                true, 
                GNOrientation.Horizontal, 
                UITestIDs.DialogBoxDemoModePricePoint,
                new IconViewModel { IconName = "live_assistance", NormalColor = SharedThemeManager.LightTheme.Element },
                true);
        }
    }
}
