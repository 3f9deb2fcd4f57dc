namespace Common
{
    /// <summary>
    /// When <see cref="Singleton"/> creates a manager. The lazy modes (the default Lazy, OnDemand,
    /// CreateOnFirstGet, ON_USE, OnFirstUseAsync, OnDependency, Manual, Auto, Singleton) wait for the
    /// first Get; the others are created by <see cref="Singleton.StartUp"/>.
    /// </summary>
    public enum ManagerInitializationMode
    {
        Lazy,
        OnDemand,
        CreateOnFirstGet,
        ON_USE,
        OnFirstUseAsync,
        OnDependency,
        Manual,
        Auto,
        Singleton,
        Eager,
        Active,
        Synchronous,
        Sync,
        Foreground,
        Parallel,
        DelayedParallel,
        Background,
        InitializeInBackground,
    }
}
