using System;
using System.Threading.Tasks;

namespace CyveZo.App.CrashReporter
{
    /// <summary>
    /// Reports handled exceptions to a crash service whose collection can be switched on and off.
    /// </summary>
    public interface ICrashReporter
    {
        Task<bool> IsEnabledAsync();
        Task SetEnabledAsync(bool enabled);
        void Report(Exception e);
    }
}
