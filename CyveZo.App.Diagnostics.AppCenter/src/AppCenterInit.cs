using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.App.Diagnostics.AppCenter
{
  /// <summary>
  /// Collects the service modules requested by each reporter and starts the service with them only
  /// once, on the first Initialize call.
  /// </summary>
  public class AppCenterInit
  {
    private static readonly List<Type> _types = new List<Type>();
    private static bool _initialized = false;
    public static void Add<T>()
    {
      // Duplicates are allowed here; Start receives each type only once.
      _types.Add(typeof(T));
    }
    public static void Initialize(string key)
    {
      if (!_initialized)
      {
        // Set before Start, so later calls skip starting even if Start throws.
        _initialized = true;
        // once AppCenter is initialized, it cannot be initialized multiple times, hence the static methods
        Microsoft.AppCenter.AppCenter.Start(key, _types.Distinct().ToArray());
      }
    }
  }
}
