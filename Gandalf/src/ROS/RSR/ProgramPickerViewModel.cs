/*
 * Builds a multi-select picker of hearing programs, with an all-programs entry first, and turns a
 * selection into a multiple-choice questionnaire question. GetPrograms walks the paired
 * instruments and merges their manual, streaming and auto programs. It keeps one entry per program
 * index and filters by index range and by instrument and platform capabilities. Both the
 * constructor and AddQuestionsAndAnswers call GetPrograms, so the question's answers come from the
 * program list at the time it is built, not from the picker's choices.
 */
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Model;
using MvvmCross.Platform;
using CyveZo.XPlatform.CloudCommonData;
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using CyveZo.XPlatform.CloudCommonData.Models;

namespace Gandalf.ROS.RSR {
  public class ProgramPickerViewModel : BasePickerViewModel<int> {
    private struct ProgramChoiceInfo {
      public string Name;
      public int ProgIdx;
      public string Icon;
      public uint EnvironmentID;
    }

    /// <summary>
    /// Sentinel choice value for the all-programs entry; AddQuestionsAndAnswers treats it as
    /// matching every program.
    /// </summary>
    private const int AllProgramsIndex = -1;

    public ProgramPickerViewModel() {
      SelectionManager.AllowMultiSelect = true;
      
      // Added before any program so it sits at index 0, which AllPrograms and the Programs
      // enumeration (starting at 1) depend on.
      CreateAndAddChoice(new StringsIds("ROSNewRSRProgramPickerButtonAllPrograms"), AllProgramsIndex, null, null, 0u);

      foreach(var info in GetPrograms())
        AddProgram(info);
      
      // Only the all-programs choice gets this flag.
      AllPrograms.ClearsSelectionOnSelect = true;      
    }

    private void AddProgram(ProgramChoiceInfo info) {
      CreateAndAddChoice(new StringsIds(UITestIDs.ProgramName, info.Name), info.ProgIdx, info.Icon, null, info.EnvironmentID);
    }

    private static IEnumerable<ProgramChoiceInfo> GetPrograms() {
      var info = new List<ProgramChoiceInfo>();

      var manager = Mvx.GetSingleton<ProgramManager>();
      var hearingModel = Singleton.Get<IHearingModel>().Result;
      // Tracks program indices already handled, so a program present on both instruments yields
      // only one choice, taken from the first instrument enumerated.
      HashSet <ProgramIndex> piHash = new HashSet<ProgramIndex>();

      foreach(var instrument in hearingModel.CurrentHearingSystem.GetPairedHearingInstruments()) {
        // With duplicate indices, the first occurrence in this order (manual, streaming, auto) is
        // the one considered.
        var programs = instrument.ManualPrograms.ToList();
        programs.AddRange(instrument.StreamingPrograms);
        programs.AddRange(instrument.AutoPrograms.ToList());

          foreach (var program in programs)
          {
              if (!piHash.Contains(program.Index))
              {
                  // handle each program once
                  piHash.Add(program.Index);

                  // The numeric index drives the filter. Below 4 needs IsFitted, 5 is never added,
                  // and 6 to 8 need IsAvailable. 9 needs RunningOnDroid false and no mix-in
                  // support, and 10 needs no mix-in support. 4 and anything above 10 are not
                  // added.
                  var pi = Convert.ToInt32(program.Index);
                  
                  var programInfoList = manager.GetProgramInfoList;
                  // The choice value and icon come from the manager's program info, so ProgIdx is
                  // programInfo.Index rather than the instrument program's index.
                  var programInfo = manager.GetProgram(programInfoList, program);

                  if (pi < 4)
                  {
                      if (program.IsFitted)
                          info.Add(new ProgramChoiceInfo { Name = program.Name, ProgIdx = programInfo.Index, Icon = programInfo.IconExtraSmall, EnvironmentID = program.UnifiedEnvironmentId });
                  }
                  else if (pi != 5)
                  {
                      if (pi >= 6 && pi <= 8)
                      {
                          if (program.IsAvailable)
                              info.Add(new ProgramChoiceInfo { Name = program.Name, ProgIdx = programInfo.Index, Icon = programInfo.IconExtraSmall, EnvironmentID = program.UnifiedEnvironmentId });
                      }
                      else if (pi == 9)
                      {
                          if (!hearingModel.RunningOnDroid && !instrument.MixInSupported)
                              info.Add(new ProgramChoiceInfo { Name = programInfo.NameHi, ProgIdx = programInfo.Index, Icon = programInfo.IconExtraSmall, EnvironmentID = program.UnifiedEnvironmentId });
                      }
                      else if (pi == 10 && !instrument.MixInSupported)
                      {
                          // Uses programInfo.Name as a resource key and falls back to the
                          // instrument program's name when GetString finds no string.
                          info.Add(new ProgramChoiceInfo { Name = Resources.Strings.ResourceManager.GetString(programInfo.Name) ?? program.Name, ProgIdx = programInfo.Index, Icon = programInfo.IconExtraSmall, EnvironmentID = program.UnifiedEnvironmentId });
                      }
                  }
              }
          }
      }

      return info;
    }

    public ToggleViewModel<int> AllPrograms { get { return Choices[0]; } }

    /// <summary>
    /// Starts at 1 to skip the all-programs entry, yielding programs in the order GetPrograms
    /// produced them.
    /// </summary>
    public IEnumerable<ToggleViewModel<int>> Programs {
      get {
        for(int i = 1; i < Choices.Count; i++)
          yield return Choices[i];
      }
    }

    /// <summary>
    /// Returns null instead of throwing for a negative or too-large index.
    /// </summary>
    public ToggleViewModel this[int index] {
      get {
        if(index >= 0 && Choices.Count > index)
          return Choices[index];
        return null;
      }
    }

    public static RSRQuestionnaireQuestionInfo AddQuestionsAndAnswers(ICollection<RSRQuestionnaireQuestionInfo> questions, IEnumerable<int> answer) {
      var question = new RSRQuestionnaireQuestionInfo();
      question.Answers = new List<RSRQuestionnaireQuestionAnswerInfo>();
      question.QuestionType = RSRQuestionnaireQuestionType.MultipleChoice;
      
      var programManager = Mvx.GetSingleton<ProgramManager>();
      // GetPrograms runs again for each selected value. A program matched by several values gets
      // one answer per match, and a value matching no current program adds nothing.
      foreach (var progIdx in answer)
      {
          foreach (var info in GetPrograms())
          {
              if (info.ProgIdx == progIdx || progIdx == AllProgramsIndex)
              {
                  AddAnswer(question, info.Name, info.Icon);
              }
          }
      }
      questions.Add(question);
      return question;
    }

    /// <summary>
    /// The program name goes in directly as fallback text, so TextualAnswerId is a fixed string and
    /// every answer is marked selected.
    /// </summary>
    private static void AddAnswer(RSRQuestionnaireQuestionInfo question, string text, string iconId) {
      RSRQuestionnaireQuestionAnswerInfo answer = new RSRQuestionnaireQuestionAnswerInfo();
      answer.AnswerType = RSRQuestionnaireQuestionAnswerType.FixedTextarea;
      answer.TextualAnswerFallback = text;
      answer.TextualAnswerId = "N/A";
      answer.IsSelectedAnswer = true;
      answer.IconId = iconId;
      question.Answers.Add(answer);
    }
  }
}
