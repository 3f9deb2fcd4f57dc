// Stand-in for Mono.Android (not served): Android.Content.ComponentName, names a class of an app.
namespace Android.Content
{
    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public ComponentName(Context pkg, string className) : this(pkg.PackageName, className)
        {
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }
}
