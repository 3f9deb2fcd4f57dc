using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// The questionnaire of a remote service request with the patient's answers.
    /// </summary>
    public class RSRQuestionnaireInfo
    {
        /// <summary>
        /// The culture name of the language the answers were given in.
        /// </summary>
        public string LanguageId { get; set; }

        public List<RSRQuestionnaireQuestionInfo> Questions { get; set; }
    }
}
