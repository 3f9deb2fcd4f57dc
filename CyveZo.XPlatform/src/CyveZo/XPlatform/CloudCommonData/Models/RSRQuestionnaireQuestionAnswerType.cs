namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Kind of answer to an RSR question.
    /// </summary>
    public enum RSRQuestionnaireQuestionAnswerType
    {
        Other,
        Text,
        FixedTextarea,
        FreeText = Other,
    }
}
