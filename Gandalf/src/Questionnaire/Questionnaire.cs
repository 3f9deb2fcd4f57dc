/*
 * Plain data models for a questionnaire. A questionnaire holds questions, and each question holds
 * its answer options together with the answers the user has given. The constructors start every
 * list empty, so code can add items without first creating the list.
 */
using System.Collections.Generic;
using QuestionnaireAnswerType = CyveZo.XPlatform.CloudCommonData.Models.RSRQuestionnaireQuestionAnswerType;

namespace Questionnaire
{
    public class QuestionnaireModel
    {
        public QuestionnaireModel()
        {
            Questions = new List<QuestionModel>();
        }

        public List<QuestionModel> Questions { get; set; }
        public bool AllowAccessToDataOnMyApp { get; set; }
    }

    public class QuestionModel
    {
        public QuestionModel()
        {
            Answers = new List<AnswerModel>();
        }

        public string TitleId { get; set; }
        public string QuestionId { get; set; }
        public List<AnswerModel> Answers { get; set; }
        /// <summary>
        /// With MaximumAnswerCount, this sets how many answers a question accepts.
        /// </summary>
        public int MinimumAnswerCount { get; set; }
        public int MaximumAnswerCount { get; set; }

        /// <summary>
        /// Nullable, so a question can have no default answer at all; otherwise this is an index
        /// into Answers.
        /// </summary>
        public int? DefaultAnswerIndex { get; set; }
        
        /// <summary>
        /// Lets one question point to the question after it, so questions can be chained.
        /// </summary>
        public QuestionModel NextQuestion { get; set; }
        public string NextTextId { get; set; }
    }

    public class AnswerModel
    {
        public string TextId { get; set; }
        public string TemplateTextId { get; set; }
        /// <summary>
        /// Together with AnswerType, the textual, numeric and boolean fields below can hold the
        /// value an answer carries.
        /// </summary>
        public QuestionnaireAnswerType AnswerType { get; set; }
        

        public string TextualAnswerId { get; set; }
        public string TextualAnswer { get; set; }
        /// <summary>
        /// Null here means the answer holds no numeric value.
        /// </summary>
        public float? NumericAnswer { get; set; }
        public bool? BooleanAnswer { get; set; }

        /// <summary>
        /// Shows whether this answer option is currently chosen.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
