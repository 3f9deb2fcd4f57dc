/*
 * Event hub for the survey dialogs: each user step has an event and a Raise method. The payloads
 * carry the rating, the chosen details or the free text between dialogs.
 */
using System;
using System.Collections.Generic;
using Gandalf.Managers.StartupManager.Rules;

namespace Gandalf.ViewModels.NPS
{
	public interface INPSFlowEvents
	{
        event EventHandler<int> UserSelectedNPSRatingAndContinued;
        void RaiseUserSelectedNPSRatingAndContinued(int rating);

        event EventHandler UserClickedNotNow;
        void RaiseUserClickedNotNow();

        /// <summary>
        /// Declared as EventHandler&lt;object&gt; while the Raise method takes
        /// List&lt;NPSOptions&gt;, so handlers must cast the argument back; GoBackToNPSRatingDialog
        /// does the same.
        /// </summary>
        event EventHandler<object> UserCheckedNPSRatingDetailsAndContinued;
        void RaiseUserCheckedNPSRatingDetailsAndContinued(List<NPSOptions> ratingDetails);

        event EventHandler<object> GoBackToNPSRatingDialog;
        void RaiseGoBackToNPSRatingDialog(List<NPSOptions> ratingDetails);

        event EventHandler<string> GoBackToNPSRatingDetailsDialog;
        void RaiseGoBackToNPSRatingDetailsDialog(string freeText);

        event EventHandler<string> UserSubmittedNPSAnswers;
        void RaiseUserSubmittedNPSAnswers(string freeText);

        event EventHandler NPSFlowCompleted;
        void RaiseNPSFlowCompleted();
	}
}
