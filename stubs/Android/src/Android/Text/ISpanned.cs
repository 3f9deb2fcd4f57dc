// Stand-in for Mono.Android (not served): Android.Text.ISpanned, text with marked-up spans.
namespace Android.Text
{
    public interface ISpanned
    {
        /// <summary>
        /// The plain text, without the markup.
        /// </summary>
        string ToString();
    }
}
