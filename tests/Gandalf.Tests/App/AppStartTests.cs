using Gandalf.Tests.Model;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using System.Threading.Tasks;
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

    [Collection(AppCollection.Name)]
    public class AppStartTests
    {
        [Fact]
        public async Task AFreshInstallOnAPhoneStartsWithTheTerms()
        {
            var app = new AppRig(onDevice: true);

            Mvx.Resolve<IMvxAppStart>().Start();

            await app.Screens.WaitFor("TermsViewModel");
            Assert.Equal(new[] { "TermsViewModel" }, app.Screens.Shown);
        }
    }
}
