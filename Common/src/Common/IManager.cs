namespace Common
{
    /// <summary>
    /// A manager the Singleton registry builds that has work to do once it is built, its
    /// dependencies with it (loading what it keeps, …).
    /// </summary>
    public interface IManager
    {
        void OnManagerSystemReady();
    }
}
