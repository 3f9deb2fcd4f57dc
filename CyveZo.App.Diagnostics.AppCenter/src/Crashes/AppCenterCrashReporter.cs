/*
 * Adapts App Center's Crashes service to ICrashReporter: Report records a caught exception as a
 * handled error, and the enable state is read and set asynchronously through Crashes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using CyveZo.App.CrashReporter;

namespace CyveZo.App.Diagnostics.AppCenter.Crashes
{
  public class AppCenterCrashReporter : ICrashReporter
  {
    private readonly string _appKey;

    public AppCenterCrashReporter(string appKey)
    {
      // This must run before the first AppCenterInit.Initialize call, because only services
      // registered by then are started.
      AppCenterInit.Add<Microsoft.AppCenter.Crashes.Crashes>();

      _appKey = appKey;
    }

    protected void Initialize()
    {
      AppCenterInit.Initialize(_appKey);
    }

    public Task<bool> IsEnabledAsync()
    {
      return Microsoft.AppCenter.Crashes.Crashes.IsEnabledAsync();
    }

    public Task SetEnabledAsync(bool enabled)
    {
      return Microsoft.AppCenter.Crashes.Crashes.SetEnabledAsync(enabled);
    }

    public void Report(
      Exception e)
    {
      Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
    }
  }
}
