/*
 * Creates the process-wide persistence and logging managers once, behind a double-checked lock,
 * and registers the persistence manager with Singleton so other code can resolve it.
 */
using Android.App;
using Common;
using Gandalf.Droid.Platform.Logging;
using Gandalf.Droid.Platform.Persistence;
using Persistence;
using Persistence.Droid;

namespace Gandalf.Droid.Platform
{
    public static class PlatformSingletons
    {
        // Locks the init section to conform with thread safety
        private const string _lockingPrimitive = "";
        /// <summary>
        /// Volatile and set last, so a thread that sees true also sees both managers already
        /// assigned.
        /// </summary>
        private static volatile bool _initialized = false;

        public static Managers.LoggingManager.ILoggingManager LoggingManager { get; private set; }

        /// <summary>
        /// Gets IPersistenceManager. Initializes inside <see cref="Init"/>.
        /// </summary>
        public static IPersistenceManager PersistenceManager { get; private set; }

        /// <summary>
        /// Initializes static members
        /// </summary>
        internal static void Init()
        {

            // The unlocked check skips locking once initialization is done; the check inside the
            // lock stops a second thread that waited on the lock from creating everything again.
            if (!_initialized)
            {
                lock (_lockingPrimitive)
                {
                    if (!_initialized)
                    {
                        // Persistence needs to be initialized first
                        PersistenceManager =
                           (new PersistenceDroidManagerFactory(Application.Context)
                               .CreateInstance().Result as IPersistenceManager);

                        // The registered factory returns PersistenceManager, so the property must
                        // be assigned before this registration.
                        Singleton.Set<IPersistenceManager>(new PlatformPersistenceManagerFactory());
                        
                        LoggingManager = new LoggingManager();

                        _initialized = true;
                    }
                }
            }
        }
    }
}
