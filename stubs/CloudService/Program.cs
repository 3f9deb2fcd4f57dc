// Stand-in for the maker's cloud service: the command that starts it on 127.0.0.1 (--port, --data).
using System;
using System.IO;
using System.Threading;

namespace CloudService
{
    /// <summary>
    /// Reads --port and --data as flag-value pairs (defaults 5080 and cloud-data) and runs a
    /// CloudServer over the data folder's full path until Ctrl+C, then disposes it; exits 0, or 2
    /// after printing usage.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var port = 5080;
            var data = "cloud-data";
            for (var i = 0; i < args.Length; i += 2)
            {
                // A trailing flag without a value, any other flag, or a non-integer port ends with
                // the usage message.
                if (i + 1 == args.Length || (args[i] != "--port" && args[i] != "--data") || (args[i] == "--port" && !int.TryParse(args[i + 1], out port)))
                {
                    Console.Error.WriteLine("usage: CloudService [--port N] [--data DIR]");
                    return 2;
                }

                if (args[i] == "--data")
                {
                    data = args[i + 1];
                }
            }

            using (var server = new CloudServer(port, Path.GetFullPath(data)))
            {
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Cancelling termination lets Wait return, so the using block disposes the
                    // server.
                    e.Cancel = true;
                    stop.Set();
                };
                server.Start();
                stop.Wait();
            }

            return 0;
        }
    }
}
