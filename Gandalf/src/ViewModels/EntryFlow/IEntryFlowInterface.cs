namespace Gandalf.ViewModels.EntryFlow
{
    /// <summary>
    /// The other app the entry flow sends users to when their hearing system does not work with
    /// this one; the platform implements it.
    /// </summary>
    public interface IEntryFlowInterface
    {
        bool CanOpenApp();

        void OpenApp();

        void DownloadApp();
    }
}
