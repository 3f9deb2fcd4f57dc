namespace Gandalf.ViewModels.OpenTok
{
    /// <summary>
    /// What the hearing care professional is doing remotely while the progress shows: saving the
    /// fitting made in the session to the instruments, or calibrating them.
    /// </summary>
    public enum RemoteFittingAction
    {
        RemoteSave,
        RemoteCalibration,

        /// <summary>
        /// The remote save writes the fitting of the session, as an on-site fitting would.
        /// </summary>
        PERMORM_ON_SITE_FITTING = RemoteSave,
    }
}
