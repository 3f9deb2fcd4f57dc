/*
 * Implements the BLE invoker by running each action through the MvvmCross main-thread dispatcher
 * and blocking the caller until the action finishes.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Platform.Core;

namespace Gandalf.OpenTok.RemoteDevice
{
    /// <summary>
    /// Runs BLE actions on the main thread and waits for their result.
    /// </summary>
    public class XBLEMainThreadInvoker : BLE.XPlatform.RemoteCommunication.IXBLEInvoker
    {
        private IMvxMainThreadDispatcher dispatcher;

        public XBLEMainThreadInvoker(IMvxMainThreadDispatcher aDispatcher)
        {
            dispatcher = aDispatcher;
        }

        public T Invoke<T>(BLE.XPlatform.RemoteCommunication.IXBLAction<T> action)
        {
            // Carries the action's result or exception back from the dispatched delegate to the
            // waiting caller.
            var result = new TaskCompletionSource<T>();
            dispatcher.RequestMainThreadAction(() =>
            {
                try
                {
                    result.SetResult(action.Invoke());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            }, true);
            // Blocks the calling thread; an exception from the action resurfaces wrapped in an
            // AggregateException.
            return result.Task.Result;
        }
    }
}
