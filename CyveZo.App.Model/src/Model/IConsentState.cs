namespace Model
{
    /// <summary>
    /// One state of a consent context; the context calls Enter on entry, StepState for each answer
    /// and Exit on leaving.
    /// </summary>
    public interface IConsentState
    {
        void Enter();

        void StepState(ConsentStepState state);

        void Exit();
    }
}
