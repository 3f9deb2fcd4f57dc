using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Common.Statemachine.Model
{
    /// <summary>
    /// The object a state machine runs on: the actions and guards of the machine get it, and it
    /// keeps where in the machine it is. A trigger is handled to completion (states left, effect,
    /// states entered) before the next one; a trigger evaluated meanwhile, from an action or
    /// another thread, waits its turn.
    /// </summary>
    public abstract class StateMachineInstance<T> where T : StateMachineInstance<T>
    {
        private readonly object gate = new object();
        private readonly Queue<object> pending = new Queue<object>();
        private bool busy;

        internal StateMachine<T> Machine { get; private set; }

        /// <summary>
        /// The innermost state the instance is in; null before the start and once ended.
        /// </summary>
        internal State<T> CurrentState { get; private set; }

        internal bool IsEnded { get; private set; }

        internal bool AutoInvokeOnMainThread { get; private set; }

        internal SynchronizationContext MainThread { get; private set; }

        private T Self => (T)this;

        internal void Start(StateMachine<T> machine, PseudoState<T> initial, SynchronizationContext mainThread, bool autoInvokeOnMainThread)
        {
            Machine = machine;
            MainThread = mainThread;
            AutoInvokeOnMainThread = autoInvokeOnMainThread;
            CurrentState = null;
            IsEnded = false;
            RunToCompletion(() =>
            {
                Arrive(initial);
                return true;
            });
        }

        /// <summary>
        /// True when the trigger took a transition now; false when no transition of the current
        /// state or its composites accepts it, or when it waits behind a trigger being handled.
        /// </summary>
        internal bool Process(object trigger)
        {
            return RunToCompletion(() => Step(trigger), trigger);
        }

        private bool RunToCompletion(Func<bool> first, object trigger = null)
        {
            lock (gate)
            {
                if (busy)
                {
                    pending.Enqueue(trigger);
                    return false;
                }
                busy = true;
            }
            try
            {
                var taken = first();
                while (true)
                {
                    lock (gate)
                    {
                        if (pending.Count == 0)
                        {
                            busy = false;
                            return taken;
                        }
                        trigger = pending.Dequeue();
                    }
                    Step(trigger);
                }
            }
            catch
            {
                lock (gate)
                {
                    busy = false;
                }
                throw;
            }
        }

        private bool Step(object trigger)
        {
            if (IsEnded)
            {
                return false;
            }
            for (var state = CurrentState; state != null; state = state.Parent)
            {
                var transition = state.Transitions.FirstOrDefault(t => t.Guard != null && t.Guard(trigger, Self));
                if (transition != null)
                {
                    Take(transition);
                    return true;
                }
            }
            return false;
        }

        private void Take(Transition<T> transition)
        {
            var domain = Domain(transition.Source, transition.Target);
            while (CurrentState != null && CurrentState != domain)
            {
                var leaving = CurrentState;
                CurrentState = leaving.Parent;
                leaving.Leave(Self);
            }
            transition.EffectAction?.Invoke(Self);

            var entering = new Stack<State<T>>();
            for (var state = transition.Target as State<T> ?? transition.Target.Parent; state != domain; state = state.Parent)
            {
                entering.Push(state);
            }
            foreach (var state in entering)
            {
                CurrentState = state;
                state.Enter(Self);
            }
            Arrive(transition.Target);
        }

        /// <summary>
        /// A transition without a trigger leaves the vertex at once; a final or terminate pseudo
        /// state ends the instance.
        /// </summary>
        private void Arrive(Vertex<T> vertex)
        {
            if (vertex is PseudoState<T> pseudoState && pseudoState.Kind != PseudoStateKind.Initial)
            {
                CurrentState = null;
                IsEnded = true;
                return;
            }
            var completion = vertex.Transitions.FirstOrDefault(t => t.Guard == null);
            if (completion != null)
            {
                Take(completion);
            }
        }

        /// <summary>
        /// The innermost composite holding both ends, the source excluded (so a transition of a
        /// state to itself or into its own substates leaves and enters it again); null for the top.
        /// </summary>
        private static State<T> Domain(Vertex<T> source, Vertex<T> target)
        {
            var targetParents = new HashSet<State<T>>();
            for (var state = target.Parent; state != null; state = state.Parent)
            {
                targetParents.Add(state);
            }
            for (var state = source.Parent; state != null; state = state.Parent)
            {
                if (targetParents.Contains(state))
                {
                    return state;
                }
            }
            return null;
        }
    }
}
