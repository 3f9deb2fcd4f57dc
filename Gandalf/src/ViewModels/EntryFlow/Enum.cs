/*
 * Typed-enumeration pattern: each instance pairs an integer with a display string, and subclasses
 * expose fixed static instances. Equality is not overridden, so instances compare by reference.
 * This lets FlowStateEnum and FlowEventEnum be extended by further subclasses such as
 * EntryFlowEventEnum.
 */
using System;

namespace Gandalf.ViewModels.EntryFlow
{
    /// <summary>
    /// Within this namespace, the name Enum refers to this class rather than System.Enum.
    /// </summary>
    public class Enum
    {
        public int rawValue { get; protected set; }
        public string displayValue { get; protected set; }

        protected Enum(int rawValue, string displayValue)
        {
            this.rawValue = rawValue;
            this.displayValue = displayValue;
        }

        public override string ToString()
        {
            return this.displayValue;
        }
    }

    public class FlowStateEnum : Enum
    {
        protected FlowStateEnum(int rawValue, string displayValue) : base(rawValue, displayValue) { }

        /// <summary>
        /// Raw values restart at 0 in each subclass, so rawValue alone does not tell a state from
        /// an event.
        /// </summary>
        public static readonly FlowStateEnum Start = new FlowStateEnum(0, "Start");

        public static readonly FlowStateEnum End = new FlowStateEnum(1, "End");
    }

    public class FlowEventEnum : Enum
    {
        protected FlowEventEnum(int rawValue, string displayValue) : base(rawValue, displayValue) { }
        public static readonly FlowEventEnum Initialize = new FlowEventEnum(0, "Initialize");
        public static readonly FlowEventEnum Terminate = new FlowEventEnum(1, "Terminate");
    }
}
