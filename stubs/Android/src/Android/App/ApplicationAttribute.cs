// Stand-in for Mono.Android (not served): Android.App.ApplicationAttribute, marks the app's Application class.
using System;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
    }
}
