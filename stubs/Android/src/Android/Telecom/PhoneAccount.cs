// Stand-in for Mono.Android (not served): Android.Telecom.PhoneAccount, an account that places and takes calls.
namespace Android.Telecom
{
    public class PhoneAccount : Java.Lang.Object
    {
        public const int CapabilityCallProvider = 0x2;
        public const int CapabilitySelfManaged = 0x800;

        private PhoneAccount(PhoneAccountHandle accountHandle, string label, int capabilities)
        {
            AccountHandle = accountHandle;
            Label = label;
            Capabilities = capabilities;
        }

        public PhoneAccountHandle AccountHandle { get; }

        public string Label { get; }

        public int Capabilities { get; }

        /// <summary>
        /// A self-managed account is always enabled; any other waits for the user, who the host
        /// does not have.
        /// </summary>
        public bool IsEnabled => (Capabilities & CapabilitySelfManaged) != 0;

        public class Builder : Java.Lang.Object
        {
            private readonly PhoneAccountHandle _accountHandle;
            private readonly string _label;
            private int _capabilities;

            public Builder(PhoneAccountHandle accountHandle, string label)
            {
                _accountHandle = accountHandle;
                _label = label;
            }

            public Builder SetCapabilities(int value)
            {
                _capabilities = value;
                return this;
            }

            public PhoneAccount Build() => new PhoneAccount(_accountHandle, _label, _capabilities);
        }
    }
}
