// Stand-in for Mono.Android (not served): Android.Text.IInputFilter, cuts text put into a field.
namespace Android.Text
{
    public interface IInputFilter
    {
        /// <summary>
        /// The text as the field takes it.
        /// </summary>
        string Filter(string text);
    }
}
