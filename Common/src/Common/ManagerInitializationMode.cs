namespace Common
{
    /// <summary>
    /// When <see cref="Singleton"/> creates a manager. Eager and Active managers are created by
    /// <see cref="Singleton.StartUp"/>; every other mode waits for the first Get (the lazy modes,
    /// and those that say how or where the manager is built, synchronously, in the foreground, in
    /// parallel or in the background: their factories take what the app registers after StartUp,
    /// as the app's connection and entry flow managers do).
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
        Synchronous,
        Sync,
        Foreground,
        Parallel,
        DelayedParallel,
        Background,
        InitializeInBackground,
        Eager,
        Active,
    }
}
