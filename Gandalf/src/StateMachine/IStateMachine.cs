/*
 * Generic state machine, constrained to flow state and event types, that exposes CurrentState and
 * handles an event together with its source view model.
 */
namespace Gandalf.StateMachine
{
    using Gandalf.ViewModels.EntryFlow;

    public interface IStateMachine <T,E>
                                        where T : FlowStateEnum
                                        where E : FlowEventEnum
    {        
        T CurrentState { get; }
        void OnEvent(E evnt, StateMachineViewModel sourceModel);
    }

}
