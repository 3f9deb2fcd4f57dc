using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// The questionnaire of a remote service request with the patient's answers.
    /// </summary>
    public class RSRQuestionnaireInfo
    {
        public List<RSRQuestionnaireQuestionInfo> Questions { get; set; }
    }
}
