// Stand-in for Mono.Android (not served): Android.Text.Style.LeadingMarginSpanStandard, an indent of a paragraph.
namespace Android.Text.Style
{
    public class LeadingMarginSpanStandard : Java.Lang.Object
    {
        public LeadingMarginSpanStandard(int first, int rest)
        {
            First = first;
            Rest = rest;
        }

        public int First { get; }

        public int Rest { get; }
    }
}
