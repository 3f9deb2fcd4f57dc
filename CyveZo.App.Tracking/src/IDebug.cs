/*
 * Debug output interface; ConsoleTracker writes through it, and Debug implements it with empty
 * method bodies.
 */
namespace CyveZo.App.Tracking
{
    public interface IDebug
    {
        void Assert(bool condition);
        void Assert(bool condition, string message);
        void WriteLine(object value);
        void WriteLine(string message);
        void WriteLine(string format, params object[] args);
        void WriteLineIf(bool condition, string message);
    }
}
