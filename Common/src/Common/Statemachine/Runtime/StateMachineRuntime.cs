using System;
using System.Threading;
using Common.Statemachine.Model;

namespace Common.Statemachine.Runtime
{
    public static class StateMachineRuntime
    {
        /// <summary>
        /// Hands a trigger to an instance that machine has started: the first transition (of its
        /// current state, then of the composites around it) whose guard accepts it is taken.
        /// With invokeOnMainThread, or when the instance was started so, a trigger evaluated away
        /// from the main thread is handled there later, and false is returned.
        /// </summary>
        /// <returns>true when a transition was taken</returns>
        /// <exception cref="InvalidOperationException">the machine has not started the instance</exception>
        public static bool Evaluate<T>(this StateMachine<T> machine, T instance, object trigger, bool invokeOnMainThread = false)
            where T : StateMachineInstance<T>
        {
            if (instance == null || instance.Machine != machine)
            {
                throw new InvalidOperationException("The instance has not been initialised by state machine " + machine?.Name);
            }
            var mainThread = instance.MainThread;
            if ((invokeOnMainThread || instance.AutoInvokeOnMainThread) && mainThread != null && SynchronizationContext.Current != mainThread)
            {
                mainThread.Post(_ => instance.Process(trigger), null);
                return false;
            }
            return instance.Process(trigger);
        }
    }
}
