/*
 * Holds the state of one request flow: the answers gathered over several pages, the per-page
 * summary texts, the server response and the flow state. Because of MemberSerialization.OptIn,
 * only members marked JsonProperty are stored. StartedFromFPR, ComparisonValue and the computed
 * summaries are therefore never serialized. CreateQuestionnaire turns the problem, timing and
 * severity answers into a questionnaire object. The show-summary command opens the summary page
 * using this flow's Id.
 */
using Cloud;
using Common;
using Gandalf.Classes;
using Gandalf.ROS.RSR;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Pages;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gandalf.ROS.Common
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class RsrFlow : PageViewModelNavigationStateBase, ICacheItem
    {
        [JsonProperty]
        public bool IsNew { get; set; }

        [JsonProperty]
        Dictionary<Type, StringsIds> Summaries { get; set; } = new Dictionary<Type, StringsIds>();

        [JsonProperty]
        Dictionary<Type, StringsIds> TrackingSummaries { get; set; } = new Dictionary<Type, StringsIds>();

        MvxCommand CreateShowDetailsCommand()
        {
            return new MvxCommand(() =>
            {
                // The target page receives only the flow Id, not the flow object.
                NavigationHelper.ShowViewModel<SummaryPageViewModel>(new PageViewModelInitArguments() { FlowId = Id });
            });
        }

        [JsonProperty]
        public DateTimeOffset CreatedDate { get; set; }

        [JsonProperty]
        public RSRPreflightResult PreflightResult { get; set; }

        [JsonProperty]
        public RsrProblemDefinition ProblemDefinition { get; set; }

        [JsonProperty]
        public RsrWhenDefinition WhenDefinition { get; set; }

        [JsonProperty]
        public Severity Severity { get; set; }

        [JsonProperty]
        public RsrEarside EarSide { get; set; }

        [JsonProperty]
        public IEnumerable<Int32> ProgramIndeces { get; set; }

        [JsonProperty]
        public StringsIds Title { get; set; }

        /// <summary>
        /// Concatenates every stored text with no separator, so each entry needs its own line
        /// break, as CreateSummaryLine provides.
        /// </summary>
        public StringsIds Summary => new StringsIds(UITestIDs.RsrFlowSummary, String.Join(String.Empty, Summaries.Values.Select(value => value.Text)));
        public StringsIds TrackingSummary => new StringsIds(UITestIDs.RsrFlowTrackingSummary, String.Join(String.Empty, TrackingSummaries.Values.Select(value => value.Text)));

        [JsonProperty]
        public RSRResponseInfo Response { get; set; }

        public void SetSummaryForOwner(Type owner, StringsIds text, StringsIds trackingText)
        {
            // The indexer adds or overwrites, so a repeated call for the same owner replaces both
            // texts without throwing.
            Summaries[owner] = text;
            TrackingSummaries[owner] = trackingText;
        }

        internal StringsIds CreateSummaryLine(StringsIds text)
        {
            // For example, the text "X" yields " • X" followed by a newline.
            return " • " + text + Environment.NewLine;
        }

        [JsonProperty]
        public RsrFlowState FlowState { get; set; }

        public IMvxCommand CreateShowSummaryCommand()
        {
            // Each call returns a new command instance.
            return CreateShowDetailsCommand();
        }

        [JsonProperty]
        public string LeftHiIdAsString { get; set; }

        [JsonProperty]
        public string RightHiIdAsString { get; set; }

        [JsonProperty]
        public StringsIds Message { get; internal set; }

        public bool StartedFromFPR { get; set; }

        public FittingComparisonValue ComparisonValue { get; set; }

        public RSRQuestionnaireInfo CreateQuestionnaire()
        {
            // LanguageId records the UI culture name in effect when the questionnaire is built.
            var result = new RSRQuestionnaireInfo()
            {
                LanguageId = System.Globalization.CultureInfo.CurrentUICulture.Name,
                Questions = new List<RSRQuestionnaireQuestionInfo>(),
            };

            // Questions are appended in a fixed order: problem, then when, then severity together
            // with ear side and program indices.
            DefineProblemViewModel.AddQuestionsAndAnswers(result.Questions, ProblemDefinition);
            DefineWhenViewModel.AddQuestionsAndAnswers(result.Questions, WhenDefinition);
            DefineSeverityViewModel.AddQuestionsAndAnswers(result.Questions, Severity, EarSide, ProgramIndeces);

            return result;
        }

        void AddMessage(List<RSRQuestionnaireQuestionInfo> questions, string message)
        {
            var question = new RSRQuestionnaireQuestionInfo();
            question.Answers = new List<RSRQuestionnaireQuestionAnswerInfo>();
            question.QuestionType = RSRQuestionnaireQuestionType.TextualQuestion;
            // AddQuestionnaireElements treats this title id specially: OtherAnswer holds the
            // free-text message, which is shown under a description heading only when it is not
            // blank.
            question.TitleId = "ROSOtherAnswerTitle";
            var answer = new RSRQuestionnaireQuestionAnswerInfo();
            answer.AnswerType = RSRQuestionnaireQuestionAnswerType.FreeText;
            answer.OtherAnswer = message;
            answer.TextualAnswerId = "ROSOtherAnswerAnswer";
            question.Answers.Add(answer);
            questions.Add(question);
        }

        public RsrFlow() : base()
        {
        }
    }
}
