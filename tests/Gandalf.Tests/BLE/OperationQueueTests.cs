/*
 * Each test queues operations on an OperationQueue<object> as delegates that return tasks. The
 * first delegate awaits a TaskCompletionSource, which keeps it running while the test queues more
 * behind it. Operations run one at a time in the order given. A newer write to the same
 * characteristic cancels a waiting write but not the running one, and it leaves a waiting read in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BLE.HI;
using Xunit;

namespace Gandalf.Tests.BLE
{
    public class OperationQueueTests
    {
        /// <summary>
        /// Passed only as the device argument of each operation.
        /// </summary>
        private readonly FakeInstrument _device = new FakeInstrument();

        [Fact]
        public async Task OperationsRunOneAfterTheOtherInTheOrderGiven()
        {
            var queue = new OperationQueue<object>();
            var order = new List<string>();
            var release = new TaskCompletionSource<object>();

            var first = queue.InvokeRead(_device, Guid.NewGuid(), "first", async () => { order.Add("first"); return await release.Task; });
            var second = queue.InvokeRead(_device, Guid.NewGuid(), "second", () => { order.Add("second"); return Task.FromResult<object>("2"); });
            // The pause gives the second operation time to start if it were not held back.
            await Task.Delay(50);
            Assert.Equal(new[] { "first" }, order);

            // Completing the first operation lets the second one start.
            release.SetResult("1");
            Assert.Equal("1", await first);
            Assert.Equal("2", await second);
            Assert.Equal(new[] { "first", "second" }, order);
        }

        [Fact]
        public async Task ANewerWriteCancelsTheWaitingWriteToTheSameCharacteristicButNotTheRunningOne()
        {
            var queue = new OperationQueue<object>();
            var uuid = Guid.NewGuid();
            var release = new TaskCompletionSource<object>();
            var written = new List<string>();

            var running = queue.InvokeWrite(_device, uuid, "a", async () => { written.Add("a"); return await release.Task; });
            var waiting = queue.InvokeWrite(_device, uuid, "b", () => { written.Add("b"); return Task.FromResult<object>(null); });
            var newest = queue.InvokeWrite(_device, uuid, "c", () => { written.Add("c"); return Task.FromResult<object>(null); });

            // "b" waited behind "a" and was replaced by "c": its task fails with this exception
            // and its delegate never runs.
            await Assert.ThrowsAsync<BLEDeviceOperationCanceledException>(() => waiting);
            release.SetResult(null);
            await running;
            await newest;
            Assert.Equal(new[] { "a", "c" }, written);
        }

        [Fact]
        public async Task AWriteLeavesTheWaitingReadOfTheSameCharacteristicToRun()
        {
            var queue = new OperationQueue<object>();
            var uuid = Guid.NewGuid();
            var release = new TaskCompletionSource<object>();

            var running = queue.InvokeWrite(_device, uuid, "a", () => release.Task);
            var read = queue.InvokeRead(_device, uuid, "read", () => Task.FromResult<object>("value"));
            // The read stands between the two writes, and write "b" does not cancel it.
            var write = queue.InvokeWrite(_device, uuid, "b", () => Task.FromResult<object>(null));

            release.SetResult(null);
            await running;
            Assert.Equal("value", await read);
            await write;
        }
    }
}
