// Stand-in for MvvmCross 5.1 (not served): the one setup of the process.
using System;
using System.Linq;
using Android.Content;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Exceptions;

namespace MvvmCross.Droid.Platform
{
    /// <summary>
    /// Made for the application context: its Setup is the MvxAndroidSetup class of the
    /// application's assembly (else of another loaded assembly), made with the context. EnsureInitialized runs the setup once; a
    /// later call (from any thread) returns when that run is over. MvxSingleton.ClearAllSingletons
    /// forgets it, so that a new start of the app in the same process runs a new setup.
    /// </summary>
    public class MvxAndroidSetupSingleton : MvxSingleton<MvxAndroidSetupSingleton>
    {
        private static readonly object Lock = new object();

        private readonly MvxAndroidSetup _setup;
        private bool _initialized;

        private MvxAndroidSetupSingleton(MvxAndroidSetup setup)
        {
            _setup = setup;
        }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            lock (Lock)
            {
                return Instance ?? new MvxAndroidSetupSingleton(CreateSetup(applicationContext));
            }
        }

        public void EnsureInitialized()
        {
            lock (Lock)
            {
                if (_initialized)
                {
                    return;
                }
                _initialized = true;
                _setup.Initialize();
            }
        }

        private static MvxAndroidSetup CreateSetup(Context applicationContext)
        {
            var appAssembly = applicationContext.GetType().Assembly;
            var setupType = new[] { appAssembly }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != appAssembly))
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => !t.IsAbstract && typeof(MvxAndroidSetup).IsAssignableFrom(t));
            if (setupType == null)
            {
                throw new MvxException("No setup class for {0}", appAssembly.GetName().Name);
            }
            return (MvxAndroidSetup)Activator.CreateInstance(setupType, applicationContext);
        }
    }
}
