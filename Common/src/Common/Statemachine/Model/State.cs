using System;
using System.Collections.Generic;

namespace Common.Statemachine.Model
{
    /// <summary>
    /// A state; it may hold substates (a composite state). Entering a substate from outside enters
    /// its composite first; leaving it for a state outside leaves the composite last. A transition
    /// of a composite is taken from any of its substates.
    /// </summary>
    public class State<T> : Vertex<T> where T : StateMachineInstance<T>
    {
        private readonly List<Action<T>> entryActions = new List<Action<T>>();
        private readonly List<Action<T>> exitActions = new List<Action<T>>();

        internal State(string name, State<T> parent) : base(name, parent)
        {
        }

        /// <summary>
        /// Adds an action run on the instance each time the state is entered.
        /// </summary>
        public State<T> Entry(Action<T> action)
        {
            entryActions.Add(action);
            return this;
        }

        /// <summary>
        /// Adds an action run on the instance each time the state is left.
        /// </summary>
        public State<T> Exit(Action<T> action)
        {
            exitActions.Add(action);
            return this;
        }

        public State<T> CreateState(string name)
        {
            return new State<T>(name, this);
        }

        internal void Enter(T instance)
        {
            foreach (var action in entryActions)
            {
                action(instance);
            }
        }

        internal void Leave(T instance)
        {
            foreach (var action in exitActions)
            {
                action(instance);
            }
        }
    }
}
