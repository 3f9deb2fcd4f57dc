/*
 * Defines the fixed set of events that drive the entry flow state machine, each a named singleton
 * instance of a flow event base type.
 */
namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowEventEnum : FlowEventEnum
    {
        /// <summary>
        /// Private, so the static fields below are the only instances that can exist.
        /// </summary>
        private EntryFlowEventEnum(int rawValue, string displayValue) : base(rawValue, displayValue)
        {
        }

        /// <summary>
        /// Raw values are not consecutive; each one is passed to the base type with a display name
        /// taken from the field name through nameof.
        /// </summary>
        public static readonly EntryFlowEventEnum Ok = new EntryFlowEventEnum(2, nameof(Ok));
        public static readonly EntryFlowEventEnum Prev = new EntryFlowEventEnum(6, nameof(Prev));
        public static readonly EntryFlowEventEnum Next = new EntryFlowEventEnum(7, nameof(Next));
        public static readonly EntryFlowEventEnum Fail = new EntryFlowEventEnum(8, nameof(Fail));
        public static readonly EntryFlowEventEnum Retry = new EntryFlowEventEnum(9, nameof(Retry));
        public static readonly EntryFlowEventEnum Demo = new EntryFlowEventEnum(11, nameof(Demo));
        public static readonly EntryFlowEventEnum Auto = new EntryFlowEventEnum(13, nameof(Auto));
        public static readonly EntryFlowEventEnum Pair = new EntryFlowEventEnum(16, nameof(Pair));
        public static readonly EntryFlowEventEnum Completed = new EntryFlowEventEnum(17, nameof(Completed));
    }
}
