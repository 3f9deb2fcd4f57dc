/*
 * Builds a three-level severity picker and turns a chosen Severity into a continuous-scale
 * questionnaire question. The constructor's choice order defines the indexes behind FirstChoice,
 * SecondChoice and ThirdChoice. The static AddQuestionsAndAnswers does not use picker state: it
 * lists all three levels from mildest to most severe and marks only the one equal to the given
 * value as selected.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System.Collections.Generic;

namespace Gandalf.ROS.RSR {
  public class SeverityPickerViewModel : BasePickerViewModel<Severity> {
    public SeverityPickerViewModel() {
      CreateAndAddChoice(new StringsIds("ROSNewRSRDefineSeverityLabelChoiceSlightlyAnnoying"), Severity.SlightlyAnnoying, null, null, 0u);
      CreateAndAddChoice(new StringsIds("ROSNewRSRDefineSeverityLabelChoiceAnnoying"), Severity.Annoying, null, null, 0u);
      CreateAndAddChoice(new StringsIds("ROSNewRSRDefineSeverityLabelChoiceHIsUnusable"), Severity.HearingAidUnusable, null, null, 0u);
    }

    /// <summary>
    /// Indexes follow the constructor's order: 0 slightly annoying, 1 annoying, 2 hearing aid
    /// unusable.
    /// </summary>
    public ToggleViewModel<Severity> FirstChoice { get { return Choices[0]; } }
    public ToggleViewModel<Severity> SecondChoice { get { return Choices[1]; } }
    public ToggleViewModel<Severity> ThirdChoice { get { return Choices[2]; } }

    public static RSRQuestionnaireQuestionInfo AddQuestionsAndAnswers(ICollection<RSRQuestionnaireQuestionInfo> questions, Severity answer) {
      var question = new RSRQuestionnaireQuestionInfo();
      question.Answers = new List<RSRQuestionnaireQuestionAnswerInfo>();
      question.QuestionType = RSRQuestionnaireQuestionType.ContinuousScale;
      // Answers are added in ascending severity, matching the picker; if answer equals none of the
      // three, no answer is selected.
      AddAnswer(Severity.SlightlyAnnoying, answer, question, "ROSNewRSRDefineSeverityLabelChoiceSlightlyAnnoying");
      AddAnswer(Severity.Annoying, answer, question, "ROSNewRSRDefineSeverityLabelChoiceAnnoying");
      AddAnswer(Severity.HearingAidUnusable, answer, question, "ROSNewRSRDefineSeverityLabelChoiceHIsUnusable");
      questions.Add(question);
      return question;
    }

    /// <summary>
    /// Example: with selectedAnswer Annoying, only the second answer gets IsSelectedAnswer true;
    /// the fallback text is the resource string under textId.
    /// </summary>
    private static void AddAnswer(Severity value, Severity selectedAnswer, RSRQuestionnaireQuestionInfo question, string textId) {
      RSRQuestionnaireQuestionAnswerInfo answer1 = new RSRQuestionnaireQuestionAnswerInfo();
      answer1.AnswerType = RSRQuestionnaireQuestionAnswerType.FixedTextarea;
      answer1.TextualAnswerFallback = Resources.Strings.ResourceManager.GetString(textId);
      answer1.TextualAnswerId = textId;
      answer1.IsSelectedAnswer = value == selectedAnswer;
      question.Answers.Add(answer1);
    }
  }
}
