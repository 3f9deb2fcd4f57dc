/*
 * Tests the byte-level readers: LTV records, fitting data that wraps a model record, mapping of GN
 * version numbers, and firmware revision text.
 */
using System;
using System.Linq;
using System.Text;
using BLE.GATT;
using BLE.HI;
using BLE.HI.DataStructures;
using BLE.HI.GN;
using CyveZo.XPlatform.Transform.Parsers;
using Xunit;

namespace Gandalf.Tests.BLE
{
    public class ProtocolParsingTests
    {
        [Fact]
        public void LtvParserSplitsRecordsSkipsEmptyOnesAndKeepsTheFirstOfATypeUntilDataRunsOut()
        {
            // The length byte counts the type plus the value: 3, 0x13 gives 0x13 = AA BB. The 0 is
            // an empty record and is skipped. 2, 0x14 gives 0x14 = CC. The second 0x13 record is
            // ignored because the first one is kept. 5, 0x15 claims four value bytes, but only one
            // remains, so it is dropped.
            var data = new byte[] { 3, 0x13, 0xAA, 0xBB, 0, 2, 0x14, 0xCC, 2, 0x13, 0xDD, 5, 0x15, 0x01 };

            var records = LTVParser.Parse(data);

            Assert.Equal(new byte[] { 0x13, 0x14 }, records.Keys.OrderBy(k => k));
            Assert.Equal(new byte[] { 0xAA, 0xBB }, records[0x13]);
            Assert.Equal(new byte[] { 0xCC }, records[0x14]);
        }

        [Fact]
        public void FittingDataReadsTheModelRecordInsideItsLtvPayload()
        {
            var model = new byte[40];
            model[1] = 0x42;
            model[7] = 0x2B;
            // The firmware text starts at offset 8, after a 0x01 flag byte that FwRevision drops.
            Encoding.ASCII.GetBytes("\u00011.2.3").CopyTo(model, 8);
            // 41 is the 0x13 type byte plus the 40 model bytes.
            var payload = new byte[] { 41, 0x13 }.Concat(model).ToArray();
            // The outer length is payload plus 3: the 0x16 type and the two UUID bytes, which are
            // read as 0xFEFE. Here that is 42 + 3 = 45.
            var data = new byte[] { (byte)(payload.Length + 3), 0x16, 0xFE, 0xFE }.Concat(payload).ToArray();

            var fitting = new FITFittingDataDataStructure(data);

            Assert.Equal(0xFEFE, fitting.ServiceUuid);
            Assert.True(fitting.HiModelData.BrandRecConfig.IsLeftSide);
            Assert.Equal(2, fitting.HiModelData.BrandRecConfig.DeviceReceiverConfig);
            Assert.Equal("1.2.3", fitting.HiModelData.FwRevision.VersionWithoutFormat);
        }

        [Fact]
        public void GnVersionPicksTheInterfaceAndDescriptionAndFallsBackToPalpatine6()
        {
            // 2 maps to Dooku1 and 3 to the Dooku2 description; 9 and 0 fall back to Palpatine6.
            Assert.Equal(HIInterfaceType.Dooku1, new GnVersionConverter(2).ToHiInterfaceType());
            Assert.Equal(GATTDescriptionPlatform.Dooku2, new GnVersionConverter(3).ToGattDescriptionPlatform());
            Assert.Equal(HIInterfaceType.Palpatine6, new GnVersionConverter(9).ToHiInterfaceType());
            Assert.Equal(GATTDescriptionPlatform.Palpatine6, new GnVersionConverter(0).ToGattDescriptionPlatform());
        }

        [Fact]
        public void FirmwareRevisionDropsItsFlagByteAndTheVersionIsFoundInTheText()
        {
            // The leading 0x01 flag and the trailing zero bytes are dropped, which leaves "9.4.1".
            var revision = new FwRevision(new byte[] { 0x01, (byte)'9', (byte)'.', (byte)'4', (byte)'.', (byte)'1', 0, 0 });

            Assert.Equal("9.4.1", revision.VersionWithoutFormat);
            Assert.True(DeviceFirmwareVersionParser.TryParseFirmwareVersionString("FW " + revision.VersionWithoutFormat + ".7 rc", out var version));
            Assert.Equal(new Version(9, 4, 1, 7), version);
            Assert.False(DeviceFirmwareVersionParser.TryParseFirmwareVersionString("P451", out _));
        }
    }
}
