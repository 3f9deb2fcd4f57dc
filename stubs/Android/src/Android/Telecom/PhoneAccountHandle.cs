// Stand-in for Mono.Android (not served): Android.Telecom.PhoneAccountHandle, names a phone account.
using Android.Content;
using Android.OS;

namespace Android.Telecom
{
    public sealed class PhoneAccountHandle : Java.Lang.Object, IParcelable
    {
        public PhoneAccountHandle(ComponentName componentName, string id)
        {
            ComponentName = componentName;
            Id = id;
        }

        public ComponentName ComponentName { get; }

        public string Id { get; }

        /// <summary>
        /// Equality here compares id, class and package only; Android's also compares the user
        /// handle.
        /// </summary>
        public override bool Equals(object obj) =>
            obj is PhoneAccountHandle other && other.Id == Id && other.ComponentName?.ClassName == ComponentName?.ClassName && other.ComponentName?.PackageName == ComponentName?.PackageName;

        public override int GetHashCode() => (Id, ComponentName?.ClassName).GetHashCode();

        public override string ToString() => $"{ComponentName?.ClassName}, {Id}";
    }
}
