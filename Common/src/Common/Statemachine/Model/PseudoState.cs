/*
 * Kind is read when the instance arrives here. Initial passes on through its completion
 * transition, while Final or Terminate ends the instance.
 */
namespace Common.Statemachine.Model
{
    public class PseudoState<T> : Vertex<T> where T : StateMachineInstance<T>
    {
        internal PseudoState(string name, PseudoStateKind kind, State<T> parent) : base(name, parent)
        {
            Kind = kind;
        }

        internal PseudoStateKind Kind { get; }
    }
}
