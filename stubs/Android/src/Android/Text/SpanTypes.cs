// Stand-in for Mono.Android (not served): Android.Text.SpanTypes, how a span grows with its text.
namespace Android.Text
{
    public enum SpanTypes
    {
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34,
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
    }
}
