// Stand-in for MvvmCross 5.1 (not served): the base of bindings and the binding modes.
using System;
using MvvmCross.Core.ViewModels;

namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource,
    }

    public interface IMvxBinding : IDisposable
    {
    }

    /// <summary>
    /// A binding whose source object can be swapped (the binding context's data context).
    /// </summary>
    public interface IMvxUpdateableBinding : IMvxBinding
    {
        object DataContext { get; set; }
    }

    public abstract class MvxBinding : MvxMainThreadDispatchingObject, IMvxBinding
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }
}
