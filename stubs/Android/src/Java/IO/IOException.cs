// Stand-in for Mono.Android (not served): Java.IO.IOException.
namespace Java.IO
{
    public class IOException : Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
