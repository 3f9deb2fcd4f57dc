namespace Common.Statemachine.Model
{
    /// <summary>
    /// What a pseudo state does: the initial one is where the machine starts and leaves at once
    /// through its transition; entering a final or terminate one ends the machine.
    /// </summary>
    public enum PseudoStateKind
    {
        Initial,
        Final,
        Terminate,
    }
}
