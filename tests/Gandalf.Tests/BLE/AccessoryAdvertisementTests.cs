/*
 * Builds raw legacy advertisements and checks the fields AccessoryAdvertisementPackage reads from
 * its 0xFD20 service data, the bondable flag and the local name, and also what an update with a
 * new packet does.
 */
using System;
using System.Linq;
using System.Text;
using BLE;
using CyveZo.App.Accessory.Enums;
using CyveZo.App.Accessory.Scanning;
using Xunit;

namespace Gandalf.Tests.BLE
{
    public class AccessoryAdvertisementTests
    {
        /// <summary>
        /// Service data for 0xFD20: UUID, a flags byte (bit 2 = bondable), one more byte, then the
        /// 16-byte accessory struct.
        /// </summary>
        private static byte[] Advertisement(byte flags, byte bleType)
        {
            var accessory = new byte[] { 1, 3, 0, 0, (byte)(bleType << 1), 0, 0x15, 0x14, 0x13, 0x12, 0x11, 7, 0, 2, 1, 80 };
            // 0x20, 0xFD is the UUID 0xFD20 in little-endian order; flags 0x04 sets bit 2, the
            // bondable bit.
            var serviceData = new byte[] { 0x20, 0xFD, flags, 0 }.Concat(accessory).ToArray();
            var name = Encoding.UTF8.GetBytes("TV");
            // Each AD structure is a length byte counting its type byte plus its data, then the
            // type: 0x16 for service data, 0x09 for the local name. Here the 20 service data bytes
            // give a length of 21.
            return new[] { (byte)(serviceData.Length + 1), (byte)0x16 }.Concat(serviceData)
                .Concat(new[] { (byte)(name.Length + 1), (byte)0x09 }).Concat(name).ToArray();
        }

        [Fact]
        public void TheAccessoryFieldsAreReadFromItsServiceData()
        {
            var package = new AccessoryAdvertisementPackage(new BLEAdvertisementPackage { LegacyAdvertisementPackage = Advertisement(0x04, 0x0F) });

            Assert.Equal(AccessoryType.TvStreamer3, package.AccessoryType);
            Assert.Equal(new byte[] { 0x11, 0x12, 0x13, 0x14, 0x15 }, package.Serialnumber);
            Assert.Equal(new Version(1, 2, 0, 7), package.AccessoryFirmwareVersion);
            Assert.Equal(80, package.BatteryLevel);
            Assert.Equal(3, package.Brand);
            Assert.True(package.IsBondable);
            Assert.Equal("TV", package.LocalName);
        }

        [Fact]
        public void AnUpdateTakesTheNewPacketAndUnknownTypesStayUnknown()
        {
            var package = new AccessoryAdvertisementPackage(new BLEAdvertisementPackage { LegacyAdvertisementPackage = Advertisement(0x04, 0x0F) });

            package.UpdatePackageData(new BLEAdvertisementPackage { LegacyAdvertisementPackage = Advertisement(0x00, 0x33) });

            Assert.Equal(AccessoryType.Unknown, package.AccessoryType);
            Assert.False(package.IsBondable);
        }
    }
}
