using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Common;
using CyveZo.App.Persistence;
using Gandalf.Classes;
using Gandalf.Managers.AIAssistantManager;
using Gandalf.Managers.NotificationPermission;
using Gandalf.Managers.NotificationPermission.Implementation;
using Gandalf.Tests.Model;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform.IoC;
using Persistence;
using Xunit;

namespace Gandalf.Tests.App
{
    /// <summary>
    /// The app's container and the Singleton registry are process-wide, so these tests run alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class AppCollection
    {
        public const string Name = "App";
    }

    /// <summary>
    /// The app's own start (App.Initialize) after the Android app's Setup has registered the
    /// platform's services (pairing, network, calls, VoIP, permissions, notifications, location,
    /// ...), with a temporary folder for files, the Android view dispatcher over Screens in place
    /// of the Android presenter (which needs activities the host brings up; its choices are
    /// tested in Droid/DroidPresenterTests), and no what's-new pages.
    /// </summary>
    internal sealed class AppRig
    {
        public Screens Screens { get; } = new Screens();
        public IPersistenceManager Settings { get; } = new global::Persistence.Droid.PersistenceManager(new Application());
        public CountingNotificationPermissions NotificationPermissions { get; private set; }

        /// <param name="onDevice">false: an emulator, where the hearing model runs in demo mode.</param>
        public AppRig(bool onDevice)
        {
            // A start of its own: the main thread of an earlier start has ended with it.
            Android.OS.Looper.PrepareMainLooper();
            Gandalf.Tests.Droid.Phone.NewModelUpdates();
            MvxSimpleIoCContainer.Initialize();
            // The Android app makes its platform singletons (persistence, logging) before its Setup.
            global::Gandalf.Droid.Platform.PlatformSingletons.Init();
            Singleton.SetSingleton(Settings);
            Singleton.SetSingleton(new global::Common.ErrorHandling.LogManager(null));
            new PlatformServices(Application.Context).Initialize();
            Both<IFileSystemAdapter>(new Folder(Directory.CreateTempSubdirectory().FullName));
            Mvx.RegisterSingleton<IGNPresenter>(Screens);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(new global::Gandalf.Droid.Cross.DroidViewDispatcher(Screens));
            Mvx.RegisterSingleton<INotificationPermissionManager>(() => NotificationPermissions = Mvx.IocConstruct<CountingNotificationPermissions>());
            var whatsNew = Fake<IWhatsNewRepository>.Create();
            whatsNew.Fake.Returns["Get"] = new WhatsNewData();
            Mvx.RegisterSingleton(whatsNew.Object);

            new global::Gandalf.App(onDevice, true).Initialize();
            AIAssistantFactory.Create(false).RegisterIAIAssistantManager<AIAssistantManager>();
        }

        private static void Both<T>(T instance) where T : class
        {
            Mvx.RegisterSingleton(instance);
            Singleton.SetSingleton(instance);
        }

        /// <summary>
        /// The Android app's Setup, as far as it registers the platform's services.
        /// </summary>
        private sealed class PlatformServices : global::Gandalf.Droid.Setup
        {
            public PlatformServices(Android.Content.Context context) : base(context) { }

            public void Initialize() => InitializePlatformServices();
        }

        private sealed class Folder : CoreFileSystemAdapter
        {
            private readonly string _path;
            public Folder(string path) => _path = path;
            public override string LibraryPath => _path;
        }
    }

    /// <summary>
    /// The Android notification permission manager, counting requests.
    /// </summary>
    internal sealed class CountingNotificationPermissions : global::Gandalf.Droid.Platform.Notifications.DroidNotificationPermissionManager
    {
        public CountingNotificationPermissions(IPersistenceManager persistenceManager) : base(persistenceManager) { }

        public int Requests { get; private set; }

        public override Task<bool> RequestAuthentication()
        {
            Requests++;
            return base.RequestAuthentication();
        }
    }

    /// <summary>
    /// The screen, as the Android app's presenter keeps it: each requested view model goes on top
    /// (an instance of its type, not built) and a close takes it off.
    /// </summary>
    internal sealed class Screens : IMvxAndroidViewPresenter, IGNPresenter
    {
        private readonly List<IMvxViewModel> _stack = new List<IMvxViewModel>();

        public List<string> Shown { get; } = new List<string>();
        public IMvxViewModel CurrentShownViewModel { get { lock (_stack) return _stack.LastOrDefault(); } }

        public event EventHandler<ViewShowingEventArgs> OnViewShowing;

        public void Show(MvxViewModelRequest request)
        {
            var viewModel = (IMvxViewModel)RuntimeHelpers.GetUninitializedObject(request.ViewModelType);
            lock (_stack)
            {
                _stack.Add(viewModel);
                Shown.Add(request.ViewModelType.Name);
            }
            OnViewShowing?.Invoke(this, new ViewShowingEventArgs(viewModel));
        }

        /// <summary>
        /// The user closes the screen: its view model is closed through the view dispatcher.
        /// </summary>
        public void Close(string name)
        {
            IMvxViewModel viewModel;
            lock (_stack) viewModel = _stack.Last(v => v.GetType().Name == name);
            Mvx.Resolve<IMvxViewDispatcher>().ChangePresentation(new MvxClosePresentationHint(viewModel));
        }

        public void ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint close)
            {
                lock (_stack) _stack.Remove(close.ViewModelToClose);
            }
        }

        /// <summary>
        /// Waits (10 s at most) until the screen has been shown count times in all.
        /// </summary>
        public async Task WaitFor(string name, int count = 1)
        {
            for (var i = 0; i < 200 && Count(name) < count; i++)
            {
                await Task.Delay(50);
            }
            Assert.True(Count(name) >= count, name + " not shown; shown: " + string.Join(", ", Shown));
        }

        public int Count(string name)
        {
            lock (_stack) return Shown.Count(n => n == name);
        }
    }
}
