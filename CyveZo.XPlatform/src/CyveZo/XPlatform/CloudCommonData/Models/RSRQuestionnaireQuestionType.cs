namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// How an RSR question is answered: a free text, a choice among several answers, or a point on
    /// a scale.
    /// </summary>
    public enum RSRQuestionnaireQuestionType
    {
        TextualQuestion,
        MultipleChoice,
        ContinuousScale,
    }
}
