using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Gandalf.Wearables;
using MvvmCross.Platform;
using Xunit;

namespace Gandalf.Tests.App
{
    /// <summary>
    /// The watch's model observer on the app in demo mode, with a paired watch.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class ModelObserverTests
    {
        [Fact]
        public async Task AProgramChangeTheWatchCannotTakeStaysInsideTheObserversHandler()
        {
            new AppRig(onDevice: false);
            var watch = new Watch();
            Singleton.SetSingleton<IDeviceManager>(watch);
            Singleton.SetSingleton<IDeviceProtocol>(watch);
            watch.StartupWithSession(new Paired());
            var programs = Mvx.GetSingleton<ProgramManager>();

            // The message for the watch cannot be made, at the first try and at both retries.
            watch.Broken = true;
            var main = new MainThread();
            SynchronizationContext.SetSynchronizationContext(main);
            try
            {
                programs.ChangeSelectedProgram(programs.AvailableProgramDefinitions[1]);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }

            // The handler tries three times in about five and a half seconds.
            for (var i = 0; i < 150 && main.Running; i++)
            {
                await Task.Delay(100);
            }
            Assert.False(main.Running, "the observer's handler did not end");
            Assert.Empty(main.Errors);
        }

        /// <summary>
        /// A watch that is always there, whose messages cannot be made once it is broken.
        /// </summary>
        private sealed class Watch : DeviceManager, IDeviceProtocol
        {
            public bool Broken { get; set; }

            public Message CreateMessage() => Broken ? throw new InvalidOperationException("no message") : new Message();

            public Message CreateMessage(string[] rawKeyPath, object value) => CreateMessage();

            public override bool Start() => true;
            public override bool DeviceHasPairedDevice() => true;
            public override bool DeviceHasAppInstalled() => true;
            public override ConnectionManager CreateConnectionManager() => new Link();
            public override ModelObserver CreateModelObserver() => new ModelObserver();
        }

        private sealed class Paired : DeviceSession
        {
            public override void Activate(object owner) { }
            public override bool HasPairedDevice() => true;
            public override bool HasAppInstalled() => true;
            public override bool IsAvailable() => true;
            public override bool IsReady() => true;
            public override void SendMessage(Message message) { }
        }

        private sealed class Link : ConnectionManager
        {
            public override void SubmitMessage(Message message, MessageType messageType) { }
        }

        /// <summary>
        /// The app's main thread as far as async handlers see it: what is posted runs at once,
        /// and what it throws is kept.
        /// </summary>
        private sealed class MainThread : SynchronizationContext
        {
            private int _running;

            public List<Exception> Errors { get; } = new List<Exception>();
            public bool Running => Volatile.Read(ref _running) > 0;

            public override void OperationStarted() => Interlocked.Increment(ref _running);

            public override void OperationCompleted() => Interlocked.Decrement(ref _running);

            public override void Post(SendOrPostCallback d, object state)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    d(state);
                }
                catch (Exception e)
                {
                    lock (Errors) Errors.Add(e);
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }
    }
}
