namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// One answer to an RSR question; OtherAnswer holds free text.
    /// </summary>
    public class RSRQuestionnaireQuestionAnswerInfo
    {
        public RSRQuestionnaireQuestionAnswerType AnswerType { get; set; }

        public bool IsSelectedAnswer { get; set; }

        public string OtherAnswer { get; set; }
    }
}
