// Stand-in for Mono.Android (not served): Java.Lang.IRunnable, work to run.
namespace Java.Lang
{
    public interface IRunnable
    {
        void Run();
    }
}
