using System.Collections.Generic;

namespace Common.Statemachine.Model
{
    /// <summary>
    /// A state or pseudo state of a machine: it has a name, the composite state it sits in (null at
    /// the top) and the transitions leaving it, in the order they were made.
    /// </summary>
    public abstract class Vertex<T> where T : StateMachineInstance<T>
    {
        private readonly List<Transition<T>> transitions = new List<Transition<T>>();

        protected Vertex(string name, State<T> parent)
        {
            Name = name;
            Parent = parent;
        }

        public string Name { get; }

        internal State<T> Parent { get; }

        internal IReadOnlyList<Transition<T>> Transitions => transitions;

        /// <summary>
        /// A transition from here to target. Without When it is taken as soon as this vertex is
        /// reached; with When only for a trigger that the guard accepts.
        /// </summary>
        public Transition<T> To(Vertex<T> target)
        {
            var transition = new Transition<T>(this, target);
            transitions.Add(transition);
            return transition;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
