/*
 * Exceptions that carry the reason discovery was aborted; the derived type also carries the
 * HearingInstrumentInfo that goes with the abort.
 */
using System;
using CyveZo.App;

namespace Model
{
    public class DiscoveryAbortedException : Exception
    {
        public DiscoveryAbortedException(DiscoveryAbortReason abortReason)
        {
            AbortReason = abortReason;
        }

        public DiscoveryAbortReason AbortReason { get; private set; }
    }

    public class DiscoveryAbortedProductInformationException : DiscoveryAbortedException
    {
        public DiscoveryAbortedProductInformationException(DiscoveryAbortReason abortReason,
            HearingInstrumentInfo hearingInstrumentInfo) : base(abortReason)
        {
            HearingInstrumentInfo = hearingInstrumentInfo;
        }

        public HearingInstrumentInfo HearingInstrumentInfo { get; private set; }
    }
}
