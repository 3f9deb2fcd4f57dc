// Stand-in for Mono.Android (not served): Android.Text.Method.IMovementMethod, how a text view moves through its text.
namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }
}
