// Stand-in for Mono.Android (not served): Java.Lang.Reflect.Method, over a .NET method.
using System.Reflection;

namespace Java.Lang.Reflect
{
    public sealed class Method : Object
    {
        private readonly MethodInfo _method;

        internal Method(MethodInfo method)
        {
            _method = method;
        }

        public bool Accessible { get; set; }

        public object Invoke(object receiver, params object[] args) => _method.Invoke(receiver, args);
    }
}
