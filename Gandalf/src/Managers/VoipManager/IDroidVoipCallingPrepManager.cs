/*
 * Declares Android Nougat checks, phone account registration and enabling for VoIP calls, with a
 * callback that reports whether the account ended up enabled.
 */
namespace Gandalf.Managers.VoipManager
{
    public delegate void EnablePhoneAccountCallback(bool IsPhoneAccountEnabled);
    public interface IDroidVoipCallingPrepManager
    {
        bool IsRunningOnAndroidNougat();
        bool RegisterPhoneAccount();
        bool IsPhoneAccountEnabledOnNougat();
        void EnableCallingAccountOnAndroidNougat(EnablePhoneAccountCallback enablePhoneAccountCallback);
    }
}
