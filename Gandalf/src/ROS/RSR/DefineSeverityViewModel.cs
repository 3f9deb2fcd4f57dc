/*
 * Builds the severity page of the support-request questions. CreateItems makes the severity, ear
 * side and program pickers. NavigationWillOccur later reads those pickers into StateData, along
 * with display and test summaries, so nothing is stored if navigation happens before CreateItems
 * has run. The footer offers cancel with confirmation, back, and continue to the summary page. The
 * static AddQuestionsAndAnswers works the other way: it turns stored answers into questionnaire
 * questions by handing each one to its picker's own static method.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData.Models;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.ROS.RSR
{
    /// <summary>
    /// The last question step: how bad the problem is, on which ear and in which programs. Each
    /// picker blocks the continue button until it has a selection.
    /// </summary>
    [NavigationFlow(true)]
    public class DefineSeverityViewModel : RsrPageViewModel
    {
        /// <summary>
        /// Null until CreateItems assigns all three together; NavigationWillOccur relies on that.
        /// </summary>
        SeverityPickerViewModel severityPicker;
        EarSidePickerViewModel earSidePicker;
        ProgramPickerViewModel programPicker;

        public DefineSeverityViewModel()
        {
            Footer.AddButton(CreateRsrCancelButtonWithConfirmation());
            Footer.AddButton(CreateGoToPreviousButton());
            Footer.AddButton(CreateContinueButton<SummaryPageViewModel>());
        }

        /// <summary>
        /// Adds the severity, ear side and program questions in that order.
        /// </summary>
        internal static void AddQuestionsAndAnswers(ICollection<RSRQuestionnaireQuestionInfo> questions, Severity severity, RsrEarside earSide, IEnumerable<int> programIndices)
        {
            SeverityPickerViewModel.AddQuestionsAndAnswers(questions, severity);
            EarSidePickerViewModel.AddQuestionsAndAnswers(questions, earSide);
            // A null program list is passed on as an empty sequence, so the program question gets
            // no selected programs.
            ProgramPickerViewModel.AddQuestionsAndAnswers(questions, programIndices ?? Enumerable.Empty<int>());
        }

        protected override string LeaveView()
        {
            return "DefineSeverity";
        }

        protected override Task<PageElementViewModel[]> CreateItems()
        {
            severityPicker = new SeverityPickerViewModel();
            earSidePicker = new EarSidePickerViewModel();
            programPicker = new ProgramPickerViewModel();

            // The array order is the screen order: two caption headers, then each picker under its
            // own header, with dividers between them.
            return Task.FromResult(new PageElementViewModel[]
                {
                    MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),
                    MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds("ROSNewRSRDefineSeverityTitle")),
                    severityPicker,
                    new DividerPageElementViewModel(),
                    MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds("ROSNewRSRDefineEarsideTitle")),
                    earSidePicker,
                    new DividerPageElementViewModel(),
                    MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds("ROSNewRSRProgramPickerTitle")),
                    programPicker,
                });
        }

        /// <summary>
        /// Stores the three answers and one summary line for each.
        /// </summary>
        protected override void NavigationWillOccur()
        {
            // Testing only severityPicker is enough because CreateItems sets the three pickers at
            // the same time.
            if (StateData == null || severityPicker == null)
            {
                return;
            }

            StateData.Severity = severityPicker.SelectedChoice;
            StateData.EarSide = earSidePicker.SelectedChoice;
            // ToList makes a new list, so later changes to the picker's selection do not reach
            // StateData.
            StateData.ProgramIndeces = programPicker.SelectedValues.ToList();

            // summary collects the displayed text of every selected choice in picker order.
            // summaryRoundTrip holds only the severity and ear side, as UI test ids with enum
            // names; the programs are left out of it.
            var summary = new StringsIds();
            var summaryRoundTrip = new StringsIds();
            foreach (var text in SelectedTexts(severityPicker).Concat(SelectedTexts(earSidePicker)).Concat(SelectedTexts(programPicker)))
            {
                summary += StateData.CreateSummaryLine(text);
            }
            summaryRoundTrip += StateData.CreateSummaryLine(new StringsIds(UITestIDs.RsrSeverity, StateData.Severity.ToString()));
            summaryRoundTrip += StateData.CreateSummaryLine(new StringsIds(UITestIDs.RsrEarside, StateData.EarSide.ToString()));
            StateData.SetSummaryForOwner(typeof(DefineSeverityViewModel), summary, summaryRoundTrip);
        }

        static IEnumerable<StringsIds> SelectedTexts<T>(BasePickerViewModel<T> picker)
        {
            // Yields the text of each selected choice in the order the picker lists them.
            return picker.ChoiceElements.Where(x => x.IsSelected).Select(x => x.TextViewModel.Text);
        }
    }
}
