/*
 * The first test registers the singletons the model needs (log manager, persistence and hearing
 * instrument checker data). It then registers a HearingModelFactory built from the demo
 * configuration with a program-naming callback, and checks the resulting demo hearing system:
 * binaural, connected, platform, program names and streamer availability. The second test loads
 * the demo configuration directly, checks its descriptors, and shows that dropping one program
 * makes loading throw.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Common;
using Common.ErrorHandling;
using Model;
using Xunit;

namespace Gandalf.Tests.Model
{
    public class DemoModeTests
    {
        [Fact]
        public async Task DemoSystemIsBuiltFromTheConfigurationAndNamedByTheApp()
        {
            Singleton.SetSingleton(new LogManager(null));
            Singleton.SetSingleton<global::Persistence.IPersistenceManager>(new global::Persistence.Droid.PersistenceManager(new Application()));
            HearingInstrumentCheckerJSON.LoadHearingInstrumentCheckerJson(
                Newtonsoft.Json.JsonConvert.DeserializeObject<Connectivity>(ModelResources.Read("HearingInstrumentChecker.json")));
            // Off a device the model always runs in demo mode.
            Singleton.Set<IHearingModel>(new HearingModelFactory(false, true, ModelResources.Read("DemoModeConfiguration.json"),
                (environmentId, accessoryType) => environmentId == HearingGlobals.AllAroundUnifiedEnvironmentId ? "Everyday" : null,
                new HearingInstrumentCheckerFactory()));

            // The model is obtained by awaiting the singleton, which resolves through the factory
            // registered above.
            var model = await Singleton.Get<IHearingModel>();
            var system = model.CurrentHearingSystem;

            Assert.True(model.DemoMode);
            Assert.Equal(HearingSystemConfiguration.Binaural, system.GetHearingSystemConfiguration());
            var left = system.GetHearingInstrumentForSide(HearingInstrumentSide.Left);
            Assert.Equal(HearingInstrumentState.Connected, left.State);
            Assert.Equal(ProductInformationPlatform.Palpatine6, left.Info.ProductInfo.Platform);
            Assert.Equal("Everyday", left.GetProgramForIndex(ProgramIndex.P1).Name);
            Assert.Equal("Restaurant", left.GetProgramForIndex(ProgramIndex.P2).Name);
            Assert.True(left.GetProgramForIndex(ProgramIndex.StreamerA).IsAvailable);
            Assert.False(left.GetProgramForIndex(ProgramIndex.StreamerB).IsAvailable);
        }

        [Fact]
        public void ConfigurationNeedsEveryUsedProgram()
        {
            var json = ModelResources.Read("DemoModeConfiguration.json");
            var configuration = DemoModeConfiguration.LoadDemoModeConfiguration(json);
            // The demo file holds 32 program descriptors, and the one at list position 5 has index
            // AutoPhone.
            Assert.Equal(32, configuration.DemoHearingInstrumentDescriptor.DemoProgramDescriptors.Count);
            Assert.Equal(ProgramIndex.AutoPhone, configuration.DemoHearingInstrumentDescriptor.DemoProgramDescriptors[5].Index);

            // Removing the Index 10 entry and the comma after Index 9 keeps the JSON valid; this
            // depends on the file's exact spacing, otherwise Replace changes nothing and the
            // Throws assert fails.
            var shortJson = json.Replace("{ \"Index\": 10 }", "").Replace("{ \"Index\": 9 },", "{ \"Index\": 9 }");
            Assert.Throws<ArgumentException>(() => DemoModeConfiguration.LoadDemoModeConfiguration(shortJson));
        }
    }
}
