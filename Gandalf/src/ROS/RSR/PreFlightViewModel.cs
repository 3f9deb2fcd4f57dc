/*
 * Pre-flight step of the RSR flow that asks three yes/no questions, each tied to an
 * RSRPreflightResult value and preset to No. Continue leads to ContactDispenserViewModel if any
 * answer is Yes, otherwise to DefineProblemViewModel. Before navigating, the values of all Yes
 * answers are OR-ed into StateData.PreflightResult for the later steps.
 */
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels;
using System;
using System.Linq;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using System.Collections.Generic;
using UITestIDs = Gandalf.UITestIDs;
using Model;
using System.Threading.Tasks;

namespace Gandalf.ROS.RSR
{
    [NavigationFlow(true)]
    public class PreFlightViewModel : RsrPageViewModel
    {
        public PreFlightViewModel()
        {
            this.Footer.AddButton(CreateCancelButton(Alignment.Right));
            this.Footer.AddButton(CreateGoToPreviousButton(Alignment.Left));
            this.Footer.AddButton(CreateDynamicContinueButton(GetNextViewModelType,
                Alignment.Right, true));
            // The strategy gets a delegate, so it reads the page elements as they are when it
            // checks, not as they were at construction.
            this.NavigationStrategy = new AllItemsSelectedStrategy(() => this.PageElements);

            this.WizardStatusViewModel.ShowView = true;
        }

        /// <summary>
        /// Lazily evaluated: every use walks the page elements again, so it always reflects the
        /// current answers.
        /// </summary>
        private IEnumerable<YesNoPageElementViewModel<RSRPreflightResult>> YesAnswers
        {
            get
            {
                foreach (var item in this.PageElements)
                {
                    var yesNoElement = item as YesNoPageElementViewModel<RSRPreflightResult>;
                    if (yesNoElement != null && yesNoElement.SelectedAnswer == true)
                    {
                        yield return yesNoElement;
                    }
                }
            }
        }

        Type GetNextViewModelType()
        {
            // Example: a Yes only to the hearing-changed question leads to
            // ContactDispenserViewModel; all No leads to DefineProblemViewModel.
            return this.YesAnswers.Any() ? typeof(ContactDispenserViewModel) : typeof(DefineProblemViewModel);
        }

        protected override void NavigationWillOccur()
        {
            // Resetting first keeps answers from an earlier visit, before going back and changing
            // them, out of the result.
            StateData.PreflightResult = RSRPreflightResult.None;

            // combine (with boolean OR) all the answers into one object
            foreach (var yesAnswer in this.YesAnswers)
            {
                // Example: Yes to the first and third questions gives HearingHasChanged |
                // HearingAidsDoNotFit.
                StateData.PreflightResult |= yesAnswer.Value;
            }
        }

        protected override string LeaveView()
        {
            return "BeforeWeBegin";
        }

        protected override async Task<PageElementViewModel[]> CreateItems()
        {
            // Builds the elements on a thread-pool thread; only the first question has ShowLabels
            // set.
            return await Task.Run(() => new PageElementViewModel[] {

                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),
                MessagePageElementViewModel.CreateCaptionHeaderWithText( new StringsIds ("ROSNewRsrLabelBeforeWeBeginTitle")),
                MessagePageElementViewModel.CreateHeaderMessageWithText( new StringsIds ("ROSNewRsrLabelBeforeWeBeginMessage")),
                new YesNoPageElementViewModel<RSRPreflightResult>(new StringsIds("ROSNewRsrLabelHearingNotChanged"), RSRPreflightResult.HearingHasChanged)
                {
                    ShowLabels = true,
                    SelectedAnswer = false,
                },
                new YesNoPageElementViewModel<RSRPreflightResult>(new StringsIds("ROSNewRsrLabelHearingAidsNotBroken"), RSRPreflightResult.HearingAidsAreFaulty)
                {
                    SelectedAnswer = false,
                },
                new YesNoPageElementViewModel<RSRPreflightResult>(new StringsIds("ROSNewRsrLabelHearingAidsFitInEars"), RSRPreflightResult.HearingAidsDoNotFit)
                {
                    SelectedAnswer = false,
                },
                });
        }
    }
}
