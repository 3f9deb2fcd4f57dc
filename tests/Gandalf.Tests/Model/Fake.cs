/*
 * Fake builds on DispatchProxy, so Create returns one proxy object typed both as T and as Fake<T>.
 * Invoke sends event add and remove calls into a handler table keyed by event name, so Raise can
 * fire the combined delegate later. Every other call is recorded in Calls as text. It is answered
 * from Returns by method name, or by property name for getters, or otherwise with a default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Gandalf.Tests.Model
{
    /// <summary>
    /// An implementation of any interface that records its calls, keeps the handlers added to its
    /// events and answers with the values set in Returns (else default, or a completed task).
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        /// <summary>
        /// Entries look like "Name(arg1,arg2)", with each argument's ToString, for example
        /// "DisconnectAsync()".
        /// </summary>
        public List<string> Calls { get; } = new List<string>();
        public Dictionary<string, object> Returns { get; } = new Dictionary<string, object>();
        private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();

        public static (T Object, Fake<T> Fake) Create()
        {
            var proxy = DispatchProxy.Create<T, Fake<T>>();
            // The cast goes through object because the proxy's generated type derives from Fake<T>
            // but is typed as T.
            return (proxy, (Fake<T>)(object)proxy);
        }

        /// <summary>
        /// A handler must have been added first; otherwise the dictionary lookup throws.
        /// </summary>
        public void Raise(string eventName, params object[] args) => handlers[eventName].DynamicInvoke(args);

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name;
            if (name.StartsWith("add_"))
            {
                // Delegate.Combine with a null first argument returns the added handler, so the
                // first subscription needs no special case.
                handlers[name.Substring(4)] = Delegate.Combine(handlers.GetValueOrDefault(name.Substring(4)), (Delegate)args[0]);
                return null;
            }
            if (name.StartsWith("remove_"))
            {
                handlers[name.Substring(7)] = Delegate.Remove(handlers.GetValueOrDefault(name.Substring(7)), (Delegate)args[0]);
                return null;
            }
            Calls.Add(name + "(" + string.Join(",", args ?? new object[0]) + ")");
            // Getters such as get_State look up "State"; other methods, including setters, look up
            // their full name.
            var key = name.StartsWith("get_") ? name.Substring(4) : name;
            if (Returns.TryGetValue(key, out var value))
            {
                return value;
            }
            // Only a non-generic Task gets a completed task; a Task<T> not found in Returns falls
            // through to null.
            if (method.ReturnType == typeof(Task))
            {
                return Task.CompletedTask;
            }
            // Value types get their default, such as false or an enum's zero; void and reference
            // types get null.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
