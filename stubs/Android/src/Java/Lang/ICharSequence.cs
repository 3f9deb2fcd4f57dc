// Stand-in for Mono.Android (not served): Java.Lang.ICharSequence, a sequence of characters.
namespace Java.Lang
{
    public interface ICharSequence
    {
        int Length();

        string ToString();
    }
}
