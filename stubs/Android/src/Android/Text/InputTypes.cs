// Stand-in for Mono.Android (not served): Android.Text.InputTypes, what kind of text a field takes.
using System;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        NumberFlagDecimal = 8192,
        TextFlagCapSentences = 16384,
        TextFlagMultiLine = 131072,
    }
}
