using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// One question of an RSR questionnaire.
    /// </summary>
    public class RSRQuestionnaireQuestionInfo
    {
        public RSRQuestionnaireQuestionType QuestionType { get; set; }

        public string TitleId { get; set; }

        public List<RSRQuestionnaireQuestionAnswerInfo> Answers { get; set; }
    }
}
