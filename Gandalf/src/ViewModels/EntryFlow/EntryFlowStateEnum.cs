/*
 * Lists the states of the entry flow as named singleton instances, each carrying a raw number and
 * a display text handed to a flow state base type.
 */
namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowStateEnum : FlowStateEnum
    {
        /// <summary>
        /// Protected rather than private, so a subclass can declare further states next to these
        /// twelve.
        /// </summary>
        protected EntryFlowStateEnum(int rawValue, string displayValue) : base(rawValue, displayValue)
        {
        }

        /// <summary>
        /// Raw values run from 1 to 12 without gaps. Display texts are either readable phrases or,
        /// through nameof, the field name itself.
        /// </summary>
        public static readonly EntryFlowStateEnum PermissionRequest = new EntryFlowStateEnum(1, "Permission request");
        public static readonly EntryFlowStateEnum PairPrepare = new EntryFlowStateEnum(2, "Pairing prepare");
        public static readonly EntryFlowStateEnum PairScanning = new EntryFlowStateEnum(3, "Pairing scanning");
        public static readonly EntryFlowStateEnum GetUserTrackingDetails = new EntryFlowStateEnum(4, "Getting user tracking details");
        public static readonly EntryFlowStateEnum Welcome = new EntryFlowStateEnum(5, nameof(Welcome));
        public static readonly EntryFlowStateEnum Prepare = new EntryFlowStateEnum(6, nameof(Prepare));
        public static readonly EntryFlowStateEnum RebootInstructions = new EntryFlowStateEnum(7, "Reboot Instructions");
        public static readonly EntryFlowStateEnum Reboot = new EntryFlowStateEnum(8, nameof(Reboot));
        public static readonly EntryFlowStateEnum Connecting = new EntryFlowStateEnum(9, nameof(Connecting));
        public static readonly EntryFlowStateEnum Done = new EntryFlowStateEnum(10, nameof(Done));
        public static readonly EntryFlowStateEnum Compatibility = new EntryFlowStateEnum(11, "Compatability");
        public static readonly EntryFlowStateEnum ShowPair = new EntryFlowStateEnum(12, nameof(ShowPair));
    }
}
