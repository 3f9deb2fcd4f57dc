/*
 * Checks consent handling two ways. With the app started through AppRig, it checks which handler
 * the consent manager picks for each consent state. With a DispatchProxy fake of the manager, it
 * checks that aborting the existing-agreement flow while it runs ends its request with
 * ConsentResult.Break. The fake slows one property read so that the abort lands inside the flow.
 */
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Gandalf.Consent;
using Gandalf.Tests.Jobs;
using Gandalf.Tests.Model;
using Model.Consent;
using Xunit;

namespace Gandalf.Tests.App
{
    [Collection(AppCollection.Name)]
    public class ConsentManagerTests
    {
        [Fact]
        public async Task PicksTheHandlerForMissingOrExpiredConsent()
        {
            new AppRig(onDevice: true);
            var consent = await Singleton.Get<IConsentManager>();

            var missing = consent.GetConsentHandlerForstate(ConsentState.MissingConsent);
            Assert.IsType<ConsentHandlerForMissingConsent>(missing);
            // MissingConsent and NoConsent share one handler instance, not two equal ones.
            Assert.Same(missing, consent.GetConsentHandlerForstate(ConsentState.NoConsent));
            Assert.IsType<ConsentHandlerForExpired>(consent.GetConsentHandlerForstate(ConsentState.Expired));
            Assert.Null(consent.GetConsentHandlerForstate(ConsentState.Unknown));
        }

        [Fact]
        public async Task AbortingTheExistingAgreementScreenEndsTheRequestWithBreak()
        {
            // No screens: the consent pages keep the manager of the first that shows them.
            MvvmCross.Platform.Core.MvxSingleton.ClearAllSingletons();
            // The proxy's class derives from SlowToHandOverItsContext, so the cast below reaches
            // its Returns and Calls.
            var manager = DispatchProxy.Create<IConsentManager, SlowToHandOverItsContext>();
            var fake = (Fake<IConsentManager>)(object)manager;
            fake.Returns["GetUserConsentAsync"] = Task.FromResult(new ConsentInfo());
            var handler = new ConsentHandlerForExistingAgreement();

            // The handler runs on the thread pool so the test can abort it while it waits. Waiting
            // for two recorded calls means the flow has already started using the manager before
            // the abort.
            var request = Task.Run(() => handler.HandleConsentNeededAsync(manager, ConsentState.ExistingAgreement));
            await PairedPhone.Until(() => fake.Calls.Count == 2);
            handler.AbortConsentFlow(manager);

            Assert.Equal(ConsentResult.Break, await request);
        }

        /// <summary>
        /// A consent manager that takes a moment to hand over its consent context.
        /// </summary>
        public class SlowToHandOverItsContext : Fake<IConsentManager>
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == "get_ConsentContextInstance")
                {
                    Thread.Sleep(300);
                }
                return base.Invoke(method, args);
            }
        }
    }
}
