namespace Gandalf.PairingFlow.Interfaces
{
    /// <summary>
    /// Opens a different app that is fixed by the implementation, so callers pass no application
    /// id.
    /// </summary>
    public interface IPairingFlowAppLauncher
    {
        /// <summary>
        /// Checks to see if the other app can be opened - determines if the app is installed or not
        /// </summary>
        /// <returns>true is the app is installed - false otherwise</returns>
        bool CanOpenApp();

        /// <summary>
        /// Configures a callback for when other app returns to this one
        /// Then opens the other app
        /// </summary>
        void OpenApp();

        /// <summary>
        /// Opens the other app store asking the user to download the other app
        /// </summary>
        void OpenStore();
    }
}
