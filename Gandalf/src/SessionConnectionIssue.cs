namespace Gandalf
{
    /// <summary>
    /// Reason a session connection failed. None means no issue.
    /// </summary>
    public enum SessionConnectionIssue
    {
        None,
        NotKnown,
        AuthorizationFailure,
        NoNetwork,
        // The names the Android session's error mapping uses.
        InvalidToken = AuthorizationFailure,
        ConnectionError = NoNetwork,
        GeneralError = NotKnown
    }
}
