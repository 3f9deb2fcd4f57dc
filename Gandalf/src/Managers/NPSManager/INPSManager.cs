/*
 * Holds a survey's selected score and free text, says whether the flow may start, and shows,
 * starts or resets it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Gandalf.Managers.StartupManager.Rules;
using Gandalf.ViewModels.NPS;

namespace Gandalf.Managers.NPSManager
{
    public interface INPSManager
    {
        int SelectedScore { get; set; }
        string NPSFreeText { get; set; }
        bool HasHighNPS { get; }
        INPSFlowEvents NPSFlowEvents { get; }
        bool IsNPSEnabled { get; }
        int FreeTextCharLimit { get; }

        bool CanStartNPSFlow();
        List<NPSOptions> GetRatingDetailsList();
        Task ShowNPSDialogAsync();
        void ResetNPSValues();
        /// <summary>
        /// Returns Task&lt;Task&gt;, so awaiting the outer task yields an inner task that must
        /// itself be awaited to see the flow end.
        /// </summary>
        Task<Task> StartNPSFlow();
    }
}
