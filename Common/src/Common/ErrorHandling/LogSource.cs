namespace Common.ErrorHandling
{
    /// <summary>
    /// The part of the program a message comes from.
    /// </summary>
    public enum LogSource
    {
        App,
        Cloud,
        EditProgram,
        Gandalf,
        Model
    }
}
