namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// One answer to an RSR question; OtherAnswer holds free text. A fixed answer is named by the
    /// id of its text, with the text itself as fallback for readers without it.
    /// </summary>
    public class RSRQuestionnaireQuestionAnswerInfo
    {
        public RSRQuestionnaireQuestionAnswerType AnswerType { get; set; }

        public string TextualAnswerId { get; set; }

        public string TextualAnswerFallback { get; set; }

        public string IconId { get; set; }

        public bool IsSelectedAnswer { get; set; }

        public string OtherAnswer { get; set; }
    }
}
