using System.Text;

namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// Names a product from the device id it reports over BLE. The id packs the product fields,
    /// low bits first: price point (4 bits), project (4), form factor (4), battery size (3),
    /// microphones (3), wireless (1), platform (3), then major (3) and minor (3) version. A field
    /// that is 0 or out of range is left out of the name. The full name reads
    /// "{brand}.{platform}.{price point}.{project}{form factor}{battery}{microphones}{wireless}.{major}.{minor}",
    /// for example "RS.P6.Top.BeBTE13DW.0.0"; the calibration (such as "HO") is named only by
    /// <see cref="ToDeviceName"/>, and callers splice it in before the version.
    /// </summary>
    public class BleIdentifier
    {
        private static readonly string[] PricePoints = { "Top", "Prp", "Pls", "Prm", "Bas", "Bst", "Bsp", "Bsl", "Bsb", "Bdg", "Bdt", "Bdp", "Bdb", "Bdl" };
        private static readonly string[] Projects = { "", "Sy", "Lo", "Mi", "Ph", "Be", "Da", "Lx", "Re", "De", "Bo", "Li", "Wo" };
        private static readonly string[] FormFactors = { "", "BTE", "RIE", "ITE", "ITC", "CIC", "IIC", "MITE", "MITC", "MCIC", "MIH", "PBTE", "MBTE", "MRIE", "HBTE", "OTC" };
        private static readonly string[] BatterySizes = { "", "675", "312", "13", "10A", "45" };
        private static readonly string[] Microphones = { "", "S", "D", "T", "Q" };
        private static readonly string[] Platforms = { "", "P4", "P5", "P6", "D1", "D2", "D3" };
        private static readonly string[] Configurations = { "", "HC", "HO", "NC", "NO", "LC", "LO", "EC", "EO" };
        /// <summary>
        /// Brand codes by brand number (the three brand bits of the configuration byte).
        /// </summary>
        private static readonly string[] Brands = { "", "RS", "OB", "FV", "CB", "CI", "FL", "BM" };

        private readonly int deviceId;

        public BleIdentifier()
        {
        }

        public BleIdentifier(int deviceId)
        {
            this.deviceId = deviceId;
        }

        public BleIdentifier(int deviceId, Brand brand) : this(deviceId)
        {
            Brand = brand;
        }

        public Brand Brand { get; }

        public DeviceConfiguration CalibrationPowerlevel { get; set; }

        public BatterySize BatterySize => (BatterySize)Field(12, 3, BatterySizes.Length);

        public static string GetDeviceName(int deviceId, Brand brand)
        {
            return new BleIdentifier(deviceId, brand).ToDeviceNameWithBrandInfo();
        }

        /// <summary>
        /// The product part of the name, followed by the calibration when one is set.
        /// </summary>
        public string ToDeviceName()
        {
            return ProductName() + Lookup(Configurations, (int)CalibrationPowerlevel);
        }

        public string ToDeviceNameWithBrandInfo()
        {
            return string.Join(".", Lookup(Brands, (int)Brand), Platforms[Field(19, 3, Platforms.Length)],
                PricePoints[Field(0, 4, PricePoints.Length)], ProductName());
        }

        public string ToDeviceNameWithBrandAndVersionInfo()
        {
            return $"{ToDeviceNameWithBrandInfo()}.{Field(22, 3, 8)}.{Field(25, 3, 8)}";
        }

        private string ProductName()
        {
            var name = new StringBuilder();
            name.Append(Projects[Field(4, 4, Projects.Length)]);
            name.Append(FormFactors[Field(8, 4, FormFactors.Length)]);
            name.Append(BatterySizes[Field(12, 3, BatterySizes.Length)]);
            name.Append(Microphones[Field(15, 3, Microphones.Length)]);
            if (deviceId != 0)
            {
                name.Append(Field(18, 1, 2) == 1 ? "W" : "N");
            }
            return name.ToString();
        }

        private int Field(int shift, int bits, int count)
        {
            var value = (deviceId >> shift) & ((1 << bits) - 1);
            return value < count ? value : 0;
        }

        private static string Lookup(string[] table, int index)
        {
            return index >= 0 && index < table.Length ? table[index] : "";
        }
    }
}
