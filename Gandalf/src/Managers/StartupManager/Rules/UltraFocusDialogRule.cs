/*
 * Startup rule for the UltraFocus dialog. It is driven by the environment the program manager
 * reports as selected and by the Running or Standby states of the hearing instruments. The match
 * checks run in a fixed order and the first decisive one wins. While the dialog is visible the
 * rule never matches but may dismiss the dialog. Executing only asks the dialog handler, built
 * through the MvvmCross container, to show the dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.UltraFocus;
using Model;
using MvvmCross.Platform;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class UltraFocusDialogRule : IRuleAsync
    {
        const uint UltraFocusEnvironmentId = 15;

        readonly IProgramManager _programManager;
        readonly Persistence.IPersistenceManager _persistenceManager;
        readonly Model.IHearingModel _hearingModel;
        
        UserDialogHandler _userDialogHandler;

        public UltraFocusDialogRule(IProgramManager programManager, Persistence.IPersistenceManager persistenceManager, Model.IHearingModel hearingModel)
        {
            _programManager = programManager ?? throw new ArgumentNullException(nameof(programManager));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _userDialogHandler = Mvx.IocConstruct<UserDialogHandler>();
            
        }
        public bool ShowInDemoMode => true;

        public Task<bool> ExecuteAsync()
        {
            _userDialogHandler.ShowUserDialog();
            return Task.FromResult(true);
        }

        public Task<bool> IsMatchAsync()
        {
            // These three early exits also skip the dialog branch, so a visible dialog isn't
            // dismissed while any of them applies.
            if (_persistenceManager.EntryFlowCompleted() == false)
            {
                return Task.FromResult(false);
            }
            if(_hearingModel.CurrentHearingSystem.AnyConnectedHearingInstruments()==false) 
            {
                return Task.FromResult(false);
            }
            if(_programManager.IsHiInTwoDifferentPrograms())
            { 
                return Task.FromResult(false);
            }
            if (_userDialogHandler.DialogIsVisible)
            {
                // This is equivalent to: another environment is selected, or every instrument is
                // Running. Example: UltraFocusEnvironmentId with left Running and right Standby
                // keeps the dialog shown.
                if(_programManager.GetCurrentSelectedEnvironmentID() != UltraFocusEnvironmentId || 
                    (_programManager.GetCurrentSelectedEnvironmentID() == UltraFocusEnvironmentId && 
                     _hearingModel.CurrentHearingSystem.HearingInstruments.All(x => x.State == Model.HearingInstrumentState.Running)))
                {
                    _userDialogHandler.DismissErrorDialog();
                }
                return Task.FromResult(false);
            }
            // This is checked after the dialog branch, so an ongoing program change doesn't block
            // dismissing a visible dialog.
            if (_programManager.IsProgramChangeOngoing)
            {
                return Task.FromResult(false);
            }
            // This check and the next one match when UltraFocusEnvironmentId is selected and
            // exactly one side is Running while the other is in Standby. Both Running or both
            // Standby doesn't match.
            if(_programManager.GetCurrentSelectedEnvironmentID()==UltraFocusEnvironmentId && 
               _hearingModel.CurrentHearingSystem.HILeft.State == Model.HearingInstrumentState.Running && 
               _hearingModel.CurrentHearingSystem.HIRight.State == Model.HearingInstrumentState.Standby)
            {
                return Task.FromResult(true);
            }
            if(_programManager.GetCurrentSelectedEnvironmentID()==UltraFocusEnvironmentId && 
               _hearingModel.CurrentHearingSystem.HIRight.State == Model.HearingInstrumentState.Running &&
               _hearingModel.CurrentHearingSystem.HILeft.State == Model.HearingInstrumentState.Standby)
            {
                return Task.FromResult(true);
            }
            // If any paired instrument's charger state is CuffIn, the rule matches when either
            // side's available program information has UltraFocusEnvironmentId, whatever
            // environment is currently selected.
            if(_hearingModel.CurrentHearingSystem.GetPairedHearingInstruments().Any(x=>x.BatteryChargerState == Model.HIBatteryChargerState.CuffIn))
            {
                if(_programManager.AvailableProgramInformationLeft.EnvironmentId == UltraFocusEnvironmentId ||
                   _programManager.AvailableProgramInformationRight.EnvironmentId == UltraFocusEnvironmentId)
                {
                    return Task.FromResult(true);
                }
            }
            return Task.FromResult(false);
        }
    }
}
