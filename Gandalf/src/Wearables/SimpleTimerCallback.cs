namespace Gandalf.Wearables
{
    /// <summary>
    /// Called by a SimpleTimer when it is due, with the state it was given.
    /// </summary>
    internal delegate void SimpleTimerCallback(object state);
}
