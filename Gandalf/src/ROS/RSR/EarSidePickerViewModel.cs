/*
 * Builds a three-option ear-side picker (left, both, right) and turns a chosen RsrEarside into a
 * questionnaire question. The constructor adds the choices in a fixed order, which the index-based
 * LeftChoice, BothChoice and RightChoice properties rely on. It then disables the options the
 * currently paired instruments cannot support. AddQuestionsAndAnswers is static and ignores picker
 * state: it emits one answer per ear side and marks only the one equal to the given value as
 * selected.
 */
using Gandalf.Classes;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Model;
using MvvmCross.Platform;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using System.Collections.Generic;
using System.Linq;

namespace Gandalf.ROS.RSR {
  public class EarSidePickerViewModel : BasePickerViewModel<RsrEarside> {
    public EarSidePickerViewModel() {
      CreateAndAddChoice(new StringsIds("ROSNewRSRDefineEarsideLabelLeft"), RsrEarside.Left, "ros_ear_left_s", null, 0u);
      CreateAndAddChoice(new StringsIds("ROSNewRSRDefineEarsideLabelBoth"), RsrEarside.Both, "ros_ear_both_s", null, 0u);
      CreateAndAddChoice(new StringsIds("ROSNewRSRDefineEarsideLabelRight"), RsrEarside.Right, "ros_ear_right_s", null, 0u);
      // Must run after all three choices exist, since it reaches them through the index-based
      // properties.
      ConfigureChoicesEnabledState();
    }

    /// <summary>
    /// Indexes 0, 1 and 2 follow the order of the CreateAndAddChoice calls in the constructor, so
    /// reordering those calls changes what each property returns.
    /// </summary>
    public ToggleViewModel<RsrEarside> LeftChoice { get { return Choices[0]; } }
    public ToggleViewModel<RsrEarside> BothChoice { get { return Choices[1]; } }
    public ToggleViewModel<RsrEarside> RightChoice { get { return Choices[2]; } }

    public static RSRQuestionnaireQuestionInfo AddQuestionsAndAnswers(ICollection<RSRQuestionnaireQuestionInfo> questions, RsrEarside answer) {
      var question = new RSRQuestionnaireQuestionInfo();
      question.Answers = new List<RSRQuestionnaireQuestionAnswerInfo>();
      question.QuestionType = RSRQuestionnaireQuestionType.ContinuousScale;
      // Answers are always listed left, both, right; if answer equals none of these three, no
      // answer is selected.
      AddAnswer(RsrEarside.Left, answer, question, "ROSNewRSRDefineEarsideLabelLeft");
      AddAnswer(RsrEarside.Both, answer, question, "ROSNewRSRDefineEarsideLabelBoth");
      AddAnswer(RsrEarside.Right, answer, question, "ROSNewRSRDefineEarsideLabelRight");
      questions.Add(question);
      return question;
    }

    private static void AddAnswer(RsrEarside value, RsrEarside selectedAnswer, RSRQuestionnaireQuestionInfo question, string textId) {
      RSRQuestionnaireQuestionAnswerInfo answer = new RSRQuestionnaireQuestionAnswerInfo();
      answer.AnswerType = RSRQuestionnaireQuestionAnswerType.FixedTextarea;
      // The fallback text is the resource string stored under the same id that goes into
      // TextualAnswerId.
      answer.TextualAnswerFallback = Resources.Strings.ResourceManager.GetString(textId);
      answer.TextualAnswerId = textId;
      answer.IsSelectedAnswer = value == selectedAnswer;
      question.Answers.Add(answer);
    }

    private void ConfigureChoicesEnabledState() {
      var instruments = Mvx.GetSingleton<IHearingModel>().CurrentHearingSystem.GetPairedHearingInstruments().ToArray();
      // With no paired instruments all three choices are disabled; with two or more, every choice
      // keeps its current enabled state.
      if (instruments == null || instruments.Length < 1) {
        LeftChoice.IsEnabled = false;
        BothChoice.IsEnabled = false;
        RightChoice.IsEnabled = false;
      }
      else if (instruments.Length < 2) {
        //Disable TwoEars when 1 HI is paired
        var instrument = instruments.First();
        // Example: a single instrument with Side Left disables Right, leaving only Left enabled;
        // any other side value disables Left, leaving only Right.
        if (instrument.Side == HearingInstrumentSide.Left)
          RightChoice.IsEnabled = false;
        else
          LeftChoice.IsEnabled = false;
        BothChoice.IsEnabled = false;
      }
    }
  }
}
