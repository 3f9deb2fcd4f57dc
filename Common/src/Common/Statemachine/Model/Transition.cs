using System;

namespace Common.Statemachine.Model
{
    /// <summary>
    /// A transition between two vertices: the guard (When) picks the triggers that take it, the
    /// effect runs on the instance after the states are left and before the target is entered.
    /// </summary>
    public class Transition<T> where T : StateMachineInstance<T>
    {
        internal Transition(Vertex<T> source, Vertex<T> target)
        {
            Source = source;
            Target = target;
        }

        internal Vertex<T> Source { get; }

        internal Vertex<T> Target { get; }

        /// <summary>
        /// Null for a transition taken without a trigger.
        /// </summary>
        internal Func<object, T, bool> Guard { get; private set; }

        internal Action<T> EffectAction { get; private set; }

        public Transition<T> When(Func<string, bool> guard)
        {
            return When<string>(guard);
        }

        public Transition<T> When(Func<string, T, bool> guard)
        {
            return When<string>(guard);
        }

        /// <summary>
        /// Taken for a trigger of type TArg that the guard accepts.
        /// </summary>
        public Transition<T> When<TArg>(Func<TArg, bool> guard)
        {
            return When<TArg>((arg, instance) => guard(arg));
        }

        public Transition<T> When<TArg>(Func<TArg, T, bool> guard)
        {
            Guard = (trigger, instance) => trigger is TArg arg && guard(arg, instance);
            return this;
        }

        public Transition<T> Effect(Action<T> effect)
        {
            EffectAction = effect;
            return this;
        }

        public override string ToString()
        {
            return Source + " -> " + Target;
        }
    }
}
