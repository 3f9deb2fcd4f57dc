/*
 * Converts an OpenTok session error code into the app's SessionConnectionIssue categories.
 */
using Com.Opentok.Android;
using static Com.Opentok.Android.OpentokError;
using Gandalf.OpenTok.SignalProtocol;

namespace Gandalf.Droid
{
    public static class OpenTokSessionErrorCodeMapper
    {
        public static SessionConnectionIssue GetMap(ErrorCode opentokError)
        {
            // Only authorization and connection failures get specific issues; every other code,
            // including unknown ones, becomes GeneralError.
            return
            opentokError == ErrorCode.AuthorizationFailure ? SessionConnectionIssue.InvalidToken
            : opentokError == ErrorCode.ConnectionFailed ? SessionConnectionIssue.ConnectionError
            : SessionConnectionIssue.GeneralError;
        }
    }
}
