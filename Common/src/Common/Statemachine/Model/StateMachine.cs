using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Common.Statemachine.Model
{
    /// <summary>
    /// The model of a state machine: its states, pseudo states and transitions. An instance runs
    /// on it once Initialise has started it; triggers are then handed to it through Evaluate
    /// (Common.Statemachine.Runtime).
    /// </summary>
    public class StateMachine<T> where T : StateMachineInstance<T>
    {
        private readonly List<Vertex<T>> vertices = new List<Vertex<T>>();

        public StateMachine(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public State<T> CreateState(string name)
        {
            var state = new State<T>(name, null);
            vertices.Add(state);
            return state;
        }

        public PseudoState<T> CreatePseudoState(string name, PseudoStateKind kind)
        {
            var pseudoState = new PseudoState<T>(name, kind, null);
            vertices.Add(pseudoState);
            return pseudoState;
        }

        /// <summary>
        /// Starts the instance at the initial pseudo state and takes its transition. The thread
        /// that calls this (its synchronization context) is the instance's main thread; with
        /// autoInvokeEventsOnMainThread every trigger evaluated later is handled there.
        /// </summary>
        /// <exception cref="InvalidOperationException">the machine has no initial pseudo state</exception>
        public void Initialise(T instance, bool autoInvokeEventsOnMainThread = false)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
            var initial = vertices.OfType<PseudoState<T>>().FirstOrDefault(v => v.Kind == PseudoStateKind.Initial);
            if (initial == null)
            {
                throw new InvalidOperationException("State machine " + Name + " has no initial pseudo state");
            }
            instance.Start(this, initial, SynchronizationContext.Current, autoInvokeEventsOnMainThread);
        }
    }
}
