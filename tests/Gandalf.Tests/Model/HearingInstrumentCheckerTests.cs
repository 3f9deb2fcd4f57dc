/*
 * Checks which hearing instruments the checker accepts. Each test first loads a connectivity
 * configuration into the static HearingInstrumentCheckerJSON, then asks checkers built around a
 * device name, model number and private label id. Both tests replace that shared static
 * configuration, so each must load its own before asserting. The first test reads the
 * configuration embedded with the app. The second deserializes an inline one that allows one
 * brand, one price point and one private label id.
 */
using BLE.HI;
using Model;
using Newtonsoft.Json;
using Xunit;

namespace Gandalf.Tests.Model
{
    public class HearingInstrumentCheckerTests
    {
        /// <summary>
        /// Every other constructor value is fixed, so only the device name, model number and
        /// private label id can change the outcome.
        /// </summary>
        private static HearingInstrumentCheckerBase Checker(string deviceName, string modelNumber = "BTE13", ushort privateLabelId = 0)
        {
            return new HearingInstrumentCheckerBase
            {
                HearingInstrumentInfo = new HearingInstrumentInfo(1, new byte[20], "F1", modelNumber, "1600800000", "Own", "Other", 1,
                    deviceName, privateLabelId, HIInterfaceType.Palpatine6)
            };
        }

        [Fact]
        public void ShippedConfigurationAcceptsTheListedPlatforms()
        {
            HearingInstrumentCheckerJSON.LoadHearingInstrumentCheckerJson(
                JsonConvert.DeserializeObject<Connectivity>(ModelResources.Read("HearingInstrumentChecker.json")));

            Assert.True(Checker("RS.P6.Top.BeBTE13DWHO.0.0").IsHearingInstrumentSupported());
            Assert.True(Checker("RS.D2.Bas.BeRIE312DW.1.0").IsHearingInstrumentSupported());
            // Swapping P6 for X9 in a name the previous lines accept is enough to reject it.
            Assert.False(Checker("RS.X9.Top.BeBTE13DW.0.0").IsHearingInstrumentSupported());
            // The same accepted name fails when the model number is AB12-XA instead of the default
            // BTE13.
            Assert.False(Checker("RS.P6.Top.BeBTE13DW.0.0", "AB12-XA").IsHearingInstrumentSupported());
            Assert.True(HearingInstrumentCheckerJSON.AppSupportsP4P5);
        }

        [Fact]
        public void BrandPricePointAndPrivateLabelsFollowTheConfiguration()
        {
            // This configuration allows only brand Obrirex, the TopSegment price point and private
            // label id 7.
            HearingInstrumentCheckerJSON.LoadHearingInstrumentCheckerJson(JsonConvert.DeserializeObject<Connectivity>(
                "{ \"ProductInformationPlatform\": [ \"Palpatine4\", \"Palpatine5\", \"Palpatine6\" ], \"ProductInformationBrand\": \"Obrirex\"," +
                " \"ProductInformationPricePoint\": [ \"TopSegment\" ], \"IsNativeBrandHIsSupported\": true, \"AllowedPrivateLabelId\": [ 7 ] }"));

            Assert.True(Checker("OB.P6.Top.BeBTE13DW.0.0").IsHearingInstrumentSupported());
            // The RS brand that the shipped configuration accepts is rejected once the
            // configuration names another brand.
            Assert.False(Checker("RS.P6.Top.BeBTE13DW.0.0").IsHearingInstrumentSupported());
            // Pls is not in the listed price points, so the name fails on that part alone.
            Assert.False(Checker("OB.P6.Pls.BeBTE13DW.0.0").IsHearingInstrumentSupported());
            // A basic Palpatine4 is decided by the extension letter B alone.
            Assert.True(Checker("OB.P4.Bas.BeBTE13DW.B.0.0").IsHearingInstrumentSupported());
            Assert.False(Checker("OB.P4.Bas.BeBTE13DW.0.0").IsHearingInstrumentSupported());
            // From Palpatine6 on, the label id alone makes a private label; only listed ones pass.
            Assert.True(Checker("OB.P6.Top.BeBTE13DW.0.0", privateLabelId: 7).IsHearingInstrumentSupported());
            Assert.False(Checker("OB.P6.Top.BeBTE13DW.0.0", privateLabelId: 8).IsHearingInstrumentSupported());
        }
    }
}
