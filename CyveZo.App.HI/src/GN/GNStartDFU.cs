/*
 * Puts the device into firmware update mode with a three-step write sequence: write 0 and wait for
 * a notification, write 1 and wait again, then write 1 a final time. A ManualResetEvent shared
 * with the FirstStep handler signals each notification. The constructor blocks until the tracer
 * singleton is available.
 */
using Common;
using Common.Logging;
using CyveZo.App.Tracing;
using System.Threading;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNStartDFU : PlatformProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNStartDFU>();
        private readonly ITracer _tracer;

        public GNStartDFU()
        {
            var tracerAsync = Singleton.Get<ITracer>();
            tracerAsync.Wait();
            _tracer = tracerAsync.Result;
        }

        public override string ToString()
        {
            return "Start DFU property";
        }

        private ManualResetEvent mre;

        private void FirstStep(IHIProperty prop)
        {
            mre.Set();
        }

        public async Task StartDFUMode()
        {
            _tracer.Log("RFU/DFU", "GNStartDFU.StartDFUMode start");

            // The handler and event are created on the first call only, so later calls reuse them
            // without subscribing twice.
            if (mre == null)
            {
                OnPropertyChanged += FirstStep;
                mre = new ManualResetEvent(false);
            }

            // step 1
            logger.Trace("DFU Step 1");
            mre.Reset();
            await Write(new byte[1] { 0 });
            // WaitOne runs on a pool thread so the async caller is not blocked. Its result is
            // ignored, so after 12 seconds without a notification the sequence continues anyway.
            await Task.Run(() => mre.WaitOne(12000));

            // step 2
            logger.Trace("DFU Step 2");
            mre.Reset();
            await Write(new byte[1] { 1 });
            await Task.Run(() => mre.WaitOne(12000));

            // step 3
            logger.Trace("DFU Step 3 - booting");
            // No wait follows this last write.
            await Write(new byte[1] { 1 });
        }

        public override bool PreventNotification
        {
            get
            {
                return false;
            }
        }
    }
}
