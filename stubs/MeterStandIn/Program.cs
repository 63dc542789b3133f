// Stands in for the heat meter: MeterStandIn <port-path> [meter data file] opens the port (one end of a
// pty pair made by socat) and answers KMP requests until it is stopped (Ctrl+C or SIGTERM).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace MeterStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: MeterStandIn <port-path> [meter data file]");
                return 2;
            }
            using (var meter = new Meter(args[0], args.Length > 1 ? args[1] : null))
            using (var stop = new ManualResetEventSlim())
            {
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
                {
                    meter.Start();
                    Console.WriteLine("MeterStandIn: meter type {0:X4} answering on {1}", meter.State.TypeCode, args[0]);
                    stop.Wait();
                }
            }
            return 0;
        }
    }
}
