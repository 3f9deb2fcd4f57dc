/*
 * Builds the "when does it happen" page from three selectable headers and keeps at most one of
 * them selected. On navigation it writes the chosen RsrWhenDefinition and its summary lines into
 * StateData. Every label key is LabelPrefix plus an enum member name; the page, its choices and
 * the static AddQuestionsAndAnswers all build keys this way, so renaming a member changes its
 * string key. CreateItems fills the headers array, and Header_SelectedChanged and
 * NavigationWillOccur both read it.
 */
using System;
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
    /// The step after the problem: when it happens. "All the time" is one answer; the environments
    /// and the sounds are headers that open their own answers below them. One answer is kept.
    /// </summary>
    [NavigationFlow(true)]
    public class DefineWhenViewModel : RsrPageViewModel
    {
        /// <summary>
        /// Appending a member name gives the key; for example, SoundsWind becomes
        /// ROSNewRSRDefineWhenChoiceLabelSoundsWind.
        /// </summary>
        const string LabelPrefix = "ROSNewRSRDefineWhenChoiceLabel";

        /// <summary>
        /// The order of this array, and of Sounds, is the order of the answers under their header.
        /// </summary>
        static readonly RsrWhenDefinition[] Environments =
        {
            RsrWhenDefinition.EnvironmentQuiet,
            RsrWhenDefinition.EnvironmentSmallGroupOfPeople,
            RsrWhenDefinition.EnvironmentOutdoors,
            RsrWhenDefinition.EnvironmentListeningToMusic,
            RsrWhenDefinition.EnvironmentNoise,
            RsrWhenDefinition.EnvironmentPhoneCall,
            RsrWhenDefinition.EnvironmentStreamingAudio,
        };

        static readonly RsrWhenDefinition[] Sounds =
        {
            RsrWhenDefinition.SoundsLoud,
            RsrWhenDefinition.SoundsSoft,
            RsrWhenDefinition.SoundsSpeech,
            RsrWhenDefinition.SoundsOwnVoice,
            RsrWhenDefinition.SoundsWind,
        };

        /// <summary>
        /// Starts empty rather than null, so NavigationWillOccur before CreateItems finds no
        /// selected header and returns.
        /// </summary>
        MultipleChoiceHeaderPageElementViewModel<RsrWhenDefinition>[] headers = new MultipleChoiceHeaderPageElementViewModel<RsrWhenDefinition>[0];

        public DefineWhenViewModel()
        {
            Footer.AddButton(CreateRsrCancelButtonWithConfirmation());
            Footer.AddButton(CreateGoToPreviousButton());
            Footer.AddButton(CreateContinueButton<DefineSeverityViewModel>());

            // The lambda reads PageElements only when the strategy calls it, so it sees the
            // elements that CreateItems produces later.
            NavigationStrategy = new AnySelectedItemStrategy(() => PageElements);
        }

        /// <summary>
        /// Adds one question with every answer but Undefined; only the given one is marked selected.
        /// </summary>
        internal static void AddQuestionsAndAnswers(ICollection<RSRQuestionnaireQuestionInfo> questions, RsrWhenDefinition selectedAnswer)
        {
            var question = new RSRQuestionnaireQuestionInfo();
            question.Answers = new List<RSRQuestionnaireQuestionAnswerInfo>();
            question.QuestionType = RSRQuestionnaireQuestionType.MultipleChoice;
            // Enum.GetValues returns members sorted by their underlying values, so the answers
            // follow that order, not the order on the page.
            foreach (RsrWhenDefinition value in Enum.GetValues(typeof(RsrWhenDefinition)))
            {
                if (value == RsrWhenDefinition.Undefined)
                {
                    continue;
                }

                var answer = new RSRQuestionnaireQuestionAnswerInfo();
                answer.AnswerType = RSRQuestionnaireQuestionAnswerType.Text;
                // ResourceManager.GetString looks the key up in the current UI culture and returns
                // null when the resource has no such entry.
                answer.TextualAnswerFallback = Resources.Strings.ResourceManager.GetString(LabelPrefix + value);
                answer.TextualAnswerId = LabelPrefix + value;
                // When selectedAnswer is Undefined, no answer is marked.
                answer.IsSelectedAnswer = value == selectedAnswer;
                question.Answers.Add(answer);
            }
            questions.Add(question);
        }

        protected override string LeaveView()
        {
            return "DefineWhen";
        }

        protected override Task<PageElementViewModel[]> CreateItems()
        {
            // The first header is itself the AllThetime answer and has no children. The other two
            // carry Undefined and open the environment or sound choices beneath them.
            headers = new[]
            {
                new MultipleChoiceHeaderPageElementViewModel<RsrWhenDefinition>(new StringsIds(LabelPrefix + RsrWhenDefinition.AllThetime), RsrWhenDefinition.AllThetime),
                new MultipleChoiceHeaderPageElementViewModel<RsrWhenDefinition>(new StringsIds(LabelPrefix + "Environment"), RsrWhenDefinition.Undefined, Environments.Select(CreateChoice).ToArray()),
                new MultipleChoiceHeaderPageElementViewModel<RsrWhenDefinition>(new StringsIds(LabelPrefix + "Sounds"), RsrWhenDefinition.Undefined, Sounds.Select(CreateChoice).ToArray()),
            };
            foreach (var header in headers)
            {
                // This subscription is what keeps at most one header selected.
                header.SelectedChanged += Header_SelectedChanged;
            }

            return Task.FromResult(new PageElementViewModel[]
                {
                    MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),
                    MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds("ROSNewRSRDefineWhenTitle")),
                    MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds("ROSNewRSRDefineWhenLabel")),
                }.Concat(headers).ToArray());
        }

        static ChoicePageElementViewModel<RsrWhenDefinition> CreateChoice(RsrWhenDefinition value)
        {
            return new ChoicePageElementViewModel<RsrWhenDefinition>(new StringsIds(LabelPrefix + value), value);
        }

        /// <summary>
        /// Selecting a header turns the other headers off, which also closes their answers.
        /// </summary>
        void Header_SelectedChanged(object sender, EventArgs e)
        {
            // Only a header turning on acts. If turning the others off raises this event again,
            // the IsSelected test makes those calls do nothing.
            if (sender is MultipleChoiceHeaderPageElementViewModel<RsrWhenDefinition> selected && selected.IsSelected)
            {
                foreach (var header in headers.Where(x => x != selected && x.IsSelected))
                {
                    header.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Stores the answer (a header's value follows its selected answer) and its summary line.
        /// </summary>
        protected override void NavigationWillOccur()
        {
            // Header_SelectedChanged leaves at most one header selected, so the first one found is
            // the answer.
            var selected = headers.FirstOrDefault(x => x.IsSelected);
            if (StateData == null || selected == null)
            {
                return;
            }

            StateData.WhenDefinition = selected.SelectedValue;
            // Uses the chosen child's text, or the header's own text for AllThetime, which has no
            // children.
            var text = (selected.SelectedChild ?? selected).Text.Text;
            // Stores a display line and a round-trip line that pairs the UI test id with the enum
            // name.
            StateData.SetSummaryForOwner(typeof(DefineWhenViewModel),
                StateData.CreateSummaryLine(text),
                StateData.CreateSummaryLine(new StringsIds(UITestIDs.RsrWhen, selected.SelectedValue.ToString())));
        }
    }
}
