/*
 * Builds a BLE identifier, a product id plus brand, for a connected hearing-instrument platform.
 */
using BLE;
using BLE.HI;
using BLE.HI.Fit;
using BLE.HI.GN;
using CyveZo.XPlatform.BleIdentifier;

using System.Threading.Tasks;

namespace Model
{
    public static class PlatformExtensions
    {
        public static async Task<BleIdentifier> GetBleIdentifier(this IHIPlatform hiPlatform)
        {
            try
            {
                var fitFittingData = await hiPlatform.Get<FitFittingData>();

                // Without fit fitting data, the GN device-info properties are used instead. This
                // fallback applies only for Dooku1 or later, or once the HIID has been read.
                if (fitFittingData == null)
                {
                    if (hiPlatform.InterfaceType < HIInterfaceType.Dooku1 && hiPlatform.State != HIPlatformConnectionState.HIIDRead)
                    {
                        return null;
                    }

                    GNDevInfoDeviceID devInfoDeviceID = await hiPlatform.Get<GNDevInfoDeviceID>();
                    GNDevInfoBrandID brandId = await hiPlatform.Get<GNDevInfoBrandID>();
                    // Both properties are fetched first and then read in one batch. Their values
                    // are extracted only after this read.
                    await hiPlatform.Read(new IHIProperty[] {devInfoDeviceID, brandId});

                    return new BleIdentifier(
                        (int) devInfoDeviceID.GetDevInfoDeviceID(), (Brand) (int) brandId.GetBrandId());
                }
                else
                {
                    // The fitting data must be read before ParsedData supplies the product id and
                    // brand.
                    await fitFittingData.Read();

                    uint productId = fitFittingData.ParsedData.HiModelData.ProductId;
                    Brand brand = fitFittingData.ParsedData.HiModelData.BrandRecConfig.Brand;

                    return new BleIdentifier(
                        (int) productId, brand);
                }
            }
            catch (BLEDeviceException)
            {
                return null;
            }
        }
    }
}
