/*
 * Builds the first RSR questionnaire step, where the user ticks one or more problem categories as
 * choice elements bound to RsrProblemDefinition flags. The constructor sets a cancel, back and
 * continue footer and a navigation strategy over PageElements. Init may then replace that footer
 * when the flow was started from FPR. Before navigation, NavigationWillOccur ORs the ticked flags
 * into StateData.ProblemDefinition, takes the first ticked label as the title and stores two
 * summaries. The static AddQuestionsAndAnswers rebuilds the same seven choices as a
 * multiple-choice questionnaire question, marking the answers whose flags are set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;

namespace Gandalf.ROS.RSR
{
    [NavigationFlow(true)]
    public class DefineProblemViewModel : RsrPageViewModel
    {
        /// <summary>
        /// Carries the values Init copies into StateData when the flow starts from FPR.
        /// </summary>
        public class DefineProblemViewModelInitArguments
        {
            public bool StartedFromFPR
            {
                get;
                set;
            }

            public FittingComparisonValue ComparisonValue
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Init runs on an already constructed instance. When StartedFromFPR is false it changes
        /// nothing, so the constructor's footer stays.
        /// </summary>
        public void Init(DefineProblemViewModelInitArguments args)
        {
            if (args.StartedFromFPR)
            {
                DefaultInitRSRFlow(3, 0);

                StateData.StartedFromFPR = args.StartedFromFPR;
                StateData.ComparisonValue = args.ComparisonValue;

                // Clearing drops all three constructor buttons, so this entry path has no back
                // button and shows a centered continue button.
                Footer.ButtonList.Clear();
                Footer.AddButton(CreateRsrCancelButtonWithConfirmation());
                Footer.AddButton(CreateContinueButton<DefineWhenViewModel>(alignment: Alignment.Center));
            }
        }

        public DefineProblemViewModel()
        {
            Footer.AddButton(CreateRsrCancelButtonWithConfirmation());
            Footer.AddButton(CreateGoToPreviousButton());
            Footer.AddButton(CreateContinueButton<DefineWhenViewModel>());

            NavigationStrategy = new AnySelectedItemStrategy(() => PageElements);
        }

        /// <summary>
        /// Appends one multiple-choice question whose seven answers follow the same order and flags
        /// as the choices in CreateItems. For example, selectedAnswers = TooLoud | Static marks
        /// exactly those two answers as selected.
        /// </summary>
        internal static void AddQuestionsAndAnswers(ICollection<RSRQuestionnaireQuestionInfo> questions, RsrProblemDefinition selectedAnswers)
        {
            var question = new RSRQuestionnaireQuestionInfo();
            question.Answers = new List<RSRQuestionnaireQuestionAnswerInfo>();
            question.QuestionType = RSRQuestionnaireQuestionType.MultipleChoice;
            question.TitleId = Resources.Strings.ROSNewRSRDefineProblemStepOneTitle;
            AddAnswer(selectedAnswers, question, "ROSNewRSRDefineProblemStepOneChoiceLabelTooLoud", RsrProblemDefinition.TooLoud);
            AddAnswer(selectedAnswers, question, "ROSNewRSRDefineProblemStepOneChoiceLabelTooSoft", RsrProblemDefinition.TooSoft);
            AddAnswer(selectedAnswers, question, "ROSNewRSRDefineProblemStepOneChoiceLabelMuffled", RsrProblemDefinition.Muffled);
            AddAnswer(selectedAnswers, question, "ROSNewRSRDefineProblemStepOneChoiceLabelStatic", RsrProblemDefinition.Static);
            AddAnswer(selectedAnswers, question, "ROSNewRSRDefineProblemStepOneChoiceLabelTooSharp", RsrProblemDefinition.TooSharp);
            AddAnswer(selectedAnswers, question, "ROSNewRSRDefineProblemStepOneChoiceLabelFluctuation", RsrProblemDefinition.Fluctuation);
            AddAnswer(selectedAnswers, question, "ROSNewRSRDefineProblemChoiceLabelOther", RsrProblemDefinition.Other);
            questions.Add(question);
        }

        private static void AddAnswer(RsrProblemDefinition selectedAnswers, RSRQuestionnaireQuestionInfo question, string id, RsrProblemDefinition flag)
        {
            var answer = new RSRQuestionnaireQuestionAnswerInfo();
            answer.AnswerType = RSRQuestionnaireQuestionAnswerType.Text;
            // The answer keeps the resource key in TextualAnswerId and carries that key's resolved
            // text as a fallback.
            answer.TextualAnswerFallback = Resources.Strings.ResourceManager.GetString(id);
            answer.TextualAnswerId = id;
            // Selection is read from the flags value, not from any page element, so this works
            // without a page instance.
            answer.IsSelectedAnswer = selectedAnswers.HasFlag(flag);
            question.Answers.Add(answer);
        }

        protected override string LeaveView()
        {
            return "DefineProblem";
        }

        /// <summary>
        /// notHappenInDemoMode is false only when StateData exists and StartedFromFPR is false. A
        /// null StateData or an FPR start leaves it true.
        /// </summary>
        protected override void OnItemsCreatedAsync()
        {
            base.OnInitComplete();
            bool notHappenInDemoMode = true;
            if (StateData != null && !StateData.StartedFromFPR)
            {
                notHappenInDemoMode = false;
            }

            DefaultOnItemsCreatedFlow(AddDemoModeElements, notHappenInDemoMode);
        }

        void AddDemoModeElements()
        {
        }

        /// <summary>
        /// Returns a header, the step title, a label, and seven choice elements, each tied to one
        /// RsrProblemDefinition flag.
        /// </summary>
        protected override async Task<PageElementViewModel[]> CreateItems()
        {
            CheckForCreateItemsAsyc();
            return await Task.FromResult(new PageElementViewModel[]
                {
                    MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),
                    MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds("ROSNewRSRDefineProblemStepOneTitle")),
                    MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds("ROSNewRSRDefineProblemStepOneLabel")),
                    new ChoicePageElementViewModel<RsrProblemDefinition>(new StringsIds("ROSNewRSRDefineProblemStepOneChoiceLabelTooLoud"), RsrProblemDefinition.TooLoud),
                    new ChoicePageElementViewModel<RsrProblemDefinition>(new StringsIds("ROSNewRSRDefineProblemStepOneChoiceLabelTooSoft"), RsrProblemDefinition.TooSoft),
                    new ChoicePageElementViewModel<RsrProblemDefinition>(new StringsIds("ROSNewRSRDefineProblemStepOneChoiceLabelMuffled"), RsrProblemDefinition.Muffled),
                    new ChoicePageElementViewModel<RsrProblemDefinition>(new StringsIds("ROSNewRSRDefineProblemStepOneChoiceLabelStatic"), RsrProblemDefinition.Static),
                    new ChoicePageElementViewModel<RsrProblemDefinition>(new StringsIds("ROSNewRSRDefineProblemStepOneChoiceLabelTooSharp"), RsrProblemDefinition.TooSharp),
                    new ChoicePageElementViewModel<RsrProblemDefinition>(new StringsIds("ROSNewRSRDefineProblemStepOneChoiceLabelFluctuation"), RsrProblemDefinition.Fluctuation),
                    new ChoicePageElementViewModel<RsrProblemDefinition>(new StringsIds("ROSNewRSRDefineProblemChoiceLabelOther"), RsrProblemDefinition.Other)
                });
        }

        protected override void NavigationWillOccur()
        {
            // Resetting first keeps the |= below from adding flags left over from an earlier visit
            // to this page.
            if (StateData != null)
            {
                StateData.ProblemDefinition = RsrProblemDefinition.None;
                StateData.Title = null;
            }

            var summary = new StringsIds();
            var summaryRoundTrip = new StringsIds();
            StringsIds title = null;

            // Each selected choice adds its flag, its visible label line to summary, and a line
            // naming UITestIDs.RsrProblem and the flag's enum name to summaryRoundTrip. If TooSoft
            // and Muffled are ticked, ProblemDefinition becomes TooSoft | Muffled, the title is
            // the TooSoft label, and each summary gets two lines.
            foreach (var choice in SelectedItems)
            {
                if (StateData != null)
                {
                    StateData.ProblemDefinition |= choice.SelectedValue;
                }

                // The title comes from the first selected element in PageElements order. With
                // nothing selected it stays null.
                if (title == null)
                {
                    title = choice.Text.Text;
                }

                if (StateData != null)
                {
                    summary += StateData.CreateSummaryLine(choice.Text.Text);
                    summaryRoundTrip += StateData.CreateSummaryLine(new Classes.StringsIds(UITestIDs.RsrProblem, choice.SelectedValue.ToString()));
                }
            }

            if (StateData != null)
            {
                StateData.Title = title;
                // Both summaries are stored under this type so they can be told apart from other
                // steps' summaries.
                StateData.SetSummaryForOwner(typeof (DefineProblemViewModel), summary, summaryRoundTrip);
            }
        }

        /// <summary>
        /// Lazily walks PageElements in order and yields only selected RsrProblemDefinition
        /// choices. It is evaluated again on every enumeration, so it reflects the current
        /// selection state.
        /// </summary>
        IEnumerable<ChoicePageElementViewModel<RsrProblemDefinition>> SelectedItems
        {
            get
            {
                foreach (PageElementViewModel element in PageElements)
                {
                    var choicePageElement = element as ChoicePageElementViewModel<RsrProblemDefinition>;
                    if (choicePageElement != null && choicePageElement.IsSelected)
                    {
                        yield return choicePageElement;
                    }
                }
            }
        }
    }
}
