/*
 * Limits the bond-state alert to at most three showings. The count lives in a persisted user
 * setting, which goes up by one each time DoShowAlert answers true.
 */
using Model.Extensions;
using Persistence;

namespace Gandalf.Managers.BondManager
{
    public class ShowBondAlertUseCase : IShowBondAlertUseCase
    {
        const string BondedTable = "bonded_dialogs";
        const int MaxNumberOfAlerts = 3;
        private readonly IBondingManager _bondingManager;
        readonly IPersistenceManager PersistenceManager;

        public ShowBondAlertUseCase(IBondingManager bondingManager, IPersistenceManager persistenceManager)
        {
            _bondingManager = bondingManager;
            PersistenceManager = persistenceManager;
        }

        public bool DoShowAlert()
        {
            var countAlert = GetCountAlerts();
            // Stored counts 0, 1 and 2 show the alert and are saved as 1, 2 and 3. From 3 on, no
            // alert is shown and the count stays put. A correct bond state never shows the alert
            // or changes the count.
            if (_bondingManager.IsBondStateCorrect() || countAlert >= MaxNumberOfAlerts)
                return false;

            UpdateAlertCount(countAlert);
            return true;
        }

        int GetCountAlerts()
        {
            var result = PersistenceManager.GetUserSettingAsInt(BondedTable);
            // A stored -1 is read as no alerts shown yet.
            if (result == -1)
                return 0;

            return result;
        }

        void UpdateAlertCount(int currentCountAlert)
        {
            PersistenceManager.SetUserSetting(BondedTable, ++currentCountAlert);
        }
    }
}
