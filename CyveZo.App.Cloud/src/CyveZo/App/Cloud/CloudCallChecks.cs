/*
 * Flag set: its power-of-two values combine with bitwise OR, and NoChecks is the empty set.
 */
using System;

namespace Cloud
{
    [Flags]
    public enum CloudCallChecks
    {
        NoChecks = 0,
        Registered = 0x1,
        RFUConsent = 0x2,
        ROSConsent = 0x4,
        AllowDemoMode = 0x8
    }
}
