/*
 * Decides whether a nudge item is shown. Certain functional tips are hidden when RSRDisabled is
 * set or when their feature is not enabled in any standard-features program of the current hearing
 * system. The class follows CurrentHearingSystemChanged so that checks use whichever system is
 * current.
 */
using Common;
using Gandalf.Nudging;
using Model;

namespace Gandalf.Helpers
{
    public class FeatureFilterHelper : IFeatureFilterHelper
    {
        private readonly IHearingModel _model;
        private IHearingSystem HearingSystem;


        public FeatureFilterHelper(IHearingModel model)
        {

            _model = model;
            AttachToHearingSystem(_model.CurrentHearingSystem);
            _model.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;

        }

        ~FeatureFilterHelper()
        {
            // Unsubscribes from the model's event when the instance is finalized.
            _model.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
        }

        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            AttachToHearingSystem(newHearingSystem);
        }

        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {

            HearingSystem = newHearingSystem;
        }

        public bool IsItemFeatured(NudgeInformation item)
        {
            if (item.NudgeKey == "NudgingFunctionalTip1Week10" && Model.HearingInstrumentCheckerJSON.HearingInstrumentCheckerData.RSRDisabled == true)
            {
                return false;
            }
            else if (item.NudgeKey == "NudgingFunctionalTip1Week8" && HearingSystem.IsFeatureEnabledForAnyStdFeaturesPrograms("Speech.Focus") != true)
            {
                return false;
            }
            else if (item.NudgeKey == "NudgingFunctionalTip2Week8" && HearingSystem.IsFeatureEnabledForAnyStdFeaturesPrograms("Pnr.Mode") != true)
            {
                return false;
            }
            // This week-5 tip and the week-8 second tip both depend on Pnr.Mode, and a feature
            // counts as enabled only when the check returns true.
            if (item.NudgeKey == "NudgingFunctionalTip1Week5" && HearingSystem.IsFeatureEnabledForAnyStdFeaturesPrograms("Pnr.Mode") != true)
            {
                return false;
            }
            if (item.NudgeKey == "NudgingFunctionalTip1Week6" && HearingSystem.IsFeatureEnabledForAnyStdFeaturesPrograms("WindNoiseReduction") != true)
            {
                return false;
            }



            // Any key not matched above is always shown.
            return true;
        }
    }
}
