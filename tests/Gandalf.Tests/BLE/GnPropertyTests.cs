/*
 * Tests GN properties against a FakeInstrument. Add seeds a characteristic with bytes, Connect
 * yields the platform, Get gives the property, and Read decodes what was seeded. Setters encode
 * values and the characteristic records each write in Written, while Notify pushes bytes as the
 * device would. Some properties depend on the values of others, so those are read first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;
using Xunit;

namespace Gandalf.Tests.BLE
{
    /// <summary>
    /// GN properties over the characteristic-based platform: what the device sends is decoded, what
    /// the app sets is encoded and written.
    /// </summary>
    public class GnPropertyTests
    {
        [Fact]
        public async Task BatteryLevelIsTheFirstByteReadFromTheDevice()
        {
            var device = new FakeInstrument();
            // The second byte plays no part; only 0x55 comes out as the level.
            device.Add<GNBatteryLevel>(0x55, 0x01);
            var platform = await device.Connect();

            var battery = await platform.Get<GNBatteryLevel>();
            await battery.Read();

            Assert.Equal(0x55, battery.GetBatteryLevel());
        }

        [Fact]
        public async Task CurrentProgramIsWrittenAsOneByteAndFollowsNotifications()
        {
            var device = new FakeInstrument();
            var characteristic = device.Add<GNCurrentActiveProgram>(0);
            var platform = await device.Connect();
            var program = await platform.Get<GNCurrentActiveProgram>();
            var changes = new List<byte>();
            program.OnPropertyChanged += p => changes.Add(((GNCurrentActiveProgram)p).GetCurrentActiveProgram());

            await program.SetCurrentActiveProgram(3);
            // A notification updates the value and raises OnPropertyChanged without a Read.
            characteristic.Notify(5);

            Assert.Equal(new byte[] { 3 }, characteristic.Written[0]);
            Assert.Equal(5, program.GetCurrentActiveProgram());
            Assert.Equal(5, changes[changes.Count - 1]);
        }

        [Fact]
        public async Task TwoByteVolumeLayoutWritesTheActiveProgramWithTheAttenuation()
        {
            var device = new FakeInstrument();
            device.Add<GNCurrentActiveProgram>(1);
            var volume = device.Add<GNMicAttenuation>(2, 7);
            var platform = await device.Connect();
            // The active program is read before the attenuation is written, since that write
            // carries it.
            await (await platform.Get<GNCurrentActiveProgram>()).Read();
            var mic = await platform.Get<GNMicAttenuation>();

            await mic.Read();
            Assert.Equal(7, mic.GetMicrophoneAttenuation());
            Assert.Equal(2, mic.GetProgramIndex());

            await mic.SetMicrophoneAttenuation(4);
            // The write carries the active program 1, not the program index 2 read from the
            // attenuation characteristic, followed by the new value 4.
            Assert.Equal(new byte[] { 1, 4 }, volume.Written[0]);
        }

        [Fact]
        public async Task ProgramNamesEndAtTheTerminatorAndP451GetsOneForNonAsciiNames()
        {
            var device = new FakeInstrument();
            var name = device.Add<GNProgramName>(Encoding.UTF8.GetBytes("Music\0xy"));
            // The firmware revision is read first; its P451 suffix decides the terminator rule for
            // writes.
            device.Add<DevInfoFWRevision>(Encoding.UTF8.GetBytes("1.2.0.P451"));
            var platform = await device.Connect();
            await (await platform.Get<DevInfoFWRevision>()).Read();
            var programName = await platform.Get<GNProgramName>();

            await programName.Read();
            // Reading stops at the first zero byte, so the trailing xy is dropped.
            Assert.Equal("Music", programName.GetProgramName());

            await programName.SetProgramName("Café");
            await programName.SetProgramName("Cafe");
            // Café is five UTF-8 bytes and gets a zero appended; the ASCII name is written as its
            // four bytes alone.
            Assert.Equal(Encoding.UTF8.GetBytes("Café\0"), name.Written[0]);
            Assert.Equal(Encoding.UTF8.GetBytes("Cafe"), name.Written[1]);
        }

        [Fact]
        public async Task FittedProgramsReadBothMaskLayouts()
        {
            var device = new FakeInstrument();
            var mask = device.Add<GNFittedPrograms>(0x00, 0x00, 0x00, 0x05);
            var platform = await device.Connect();
            var fitted = await platform.Get<GNFittedPrograms>();

            await fitted.Read();
            var old = fitted.GetFittedPrograms();
            // In this layout the set bits of the last byte, 0x05, mark programs 0 and 2.
            Assert.True(old[0] && !old[1] && old[2]);

            fitted.OnPropertyChanged += p => { };
            mask.Notify(0x40, 0x20, 0x00, 0x00);
            var current = fitted.GetFittedPrograms();
            // Set bits in the leading bytes are read with the other layout, giving programs 1 and
            // 10 and not 0.
            Assert.True(!current[0] && current[1] && current[10]);
        }

        [Fact]
        public async Task ANotifyReplyTheDeviceDoesNotSendReadsAsNoneAndNotAsTheLastOne()
        {
            var notify = new PlatformNotify();
            await notify.Initialize(new HandleBasedPlatform(true, null, new List<Guid>()) { device = new FakeInstrument() }, "notify", Guid.Empty);
            // the last reply: a DFU status asking for the next data
            notify.Data = new byte[] { 0, 0, 32, 0, 1, 0 };

            // Reset has to clear the stale reply; since the fake instrument sends nothing, the
            // wait ends with null.
            notify.Reset();
            Assert.Null(await notify.WaitForResponse());
        }
    }
}
