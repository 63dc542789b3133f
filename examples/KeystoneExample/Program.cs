// KeystoneExample <port-path> [log-name | console]
// Calls the main Keystone jobs on the meter at <port-path> and prints what comes back. With a log
// name, frames and messages go to <log-name>.txt and <log-name>-frames.txt; with "console", to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using Keystone;
using Keystone.Meters;
using Keystone.Protocol.Apl;
using Keystone.Utilities.Log;
using Keystone.Utilities.Registers;

namespace KeystoneExample
{
    public static class Program
    {
        /// <summary>
        /// Combining the four FrameLayer flags with bitwise OR asks each logger for frames of every
        /// layer.
        /// </summary>
        const FrameLayer AllLayers = FrameLayer.APL | FrameLayer.DLL | FrameLayer.EXTDLL | FrameLayer.PHL;

        /// <summary>
        /// BitConverter.ToString gives text such as "01-2A-FF"; dropping the dashes prints "01 2A
        /// FF".
        /// </summary>
        static string Hex(IEnumerable<byte> bytes) => BitConverter.ToString(bytes.ToArray()).Replace("-", " ");

        /// <summary>
        /// Silent on success, so only failed jobs show up in the output.
        /// </summary>
        static void Check(string job, bool ok, string error)
        {
            if (!ok) Console.WriteLine("{0} failed: {1}", job, error);
        }

        public static int Main(string[] args)
        {
            // Exit codes: 2 when no port is given, 1 when a KeystoneException ends the first
            // block, 0 otherwise, even if later jobs report failure.
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: KeystoneExample <port-path> [log-name | console]");
                return 2;
            }
            // The factory stays null without a second argument; with one, each logger is built for
            // the Type it is handed.
            Func<Type, ILog> log = null;
            // Only the exact word "console" picks ConsoleLogger; any other value is a name base,
            // so "run" hands FileLog "run" and "run-frames".
            if (args.Length > 1)
                log = args[1] == "console" ? t => new ConsoleLogger(t, AllLayers) : t => new FileLog(t, args[1], args[1] + "-frames", AllLayers);

            var meter = new MC603(args[0], 1200, 2, 1000, log);
            string error, trace;
            // The return values of these calls are ignored; only a thrown KeystoneException stops
            // them, and it skips every job after it.
            try
            {
                meter.GetType(out List<byte> type);
                Console.WriteLine("Type:          {0}", Hex(type));
                meter.GetSerialNo(out List<byte> serial);
                Console.WriteLine("Serial number: {0}", serial.ToUInt(0));

                // Reading the clock once keeps the printed time equal to the one sent.
                DateTime now = DateTime.Now;
                // Each part becomes a decimal-digit number: 14:07:09 gives 140709, and leading
                // zeros vanish, so 09:05:00 gives 90500.
                meter.SetClock(uint.Parse(now.ToString("yyMMdd")), uint.Parse(now.ToString("HHmmss")));
                Console.WriteLine("Clock set to   {0:yyyy-MM-dd HH:mm:ss}", now);

                meter.GetRegister(new List<ushort> { (ushort)MC603Registers.RID_Date, (ushort)MC603Registers.RID_Clock,
                    (ushort)MC603Registers.RID_E1, (ushort)MC603Registers.RID_V1 }, out List<KmpRegister> registers);
                foreach (KmpRegister r in registers)
                    Console.WriteLine("Register {0,5}: {1} (unit {2:X2})", r.RegisterId, r.ConvertToDecimal(), r.Unit);

                meter.ReadEeprom(0x0000, 16, out List<byte> eeprom);
                Console.WriteLine("EEPROM 0000:   {0}", Hex(eeprom));
            }
            catch (KeystoneException ex)
            {
                Console.WriteLine("{0} (status {1})", ex.Message, ex.Status);
                return 1;
            }

            // Only the last three of the eleven configuration outputs are kept; the logger's own
            // register ids are then asked for again.
            bool ok = meter.GetLogConfiguration(4, out _, out _, out _, out _, out _, out _, out _, out byte interval,
                out ushort depth, out List<ushort> ids, out error, out trace);
            Check("GetLogConfiguration", ok, error);
            if (ok)
            {
                Console.WriteLine("Day logger:    interval {0}, depth {1}, registers {2}", interval, depth, string.Join(" ", ids));
                ok = meter.GetLogLastEntryPastAbs(4, ids, 0, 3, out List<List<KmpRegister>> entries, out uint first, out uint latest,
                    out ushort info, out error, out trace);
                Check("GetLogLastEntryPastAbs", ok, error);
                if (ok)
                {
                    Console.WriteLine("Log entries:   first id {0}, latest id {1}, info {2:X4}", first, latest, info);
                    // The outer list runs register by register, so each line shows one register's
                    // values across the entries, labelled by its first record.
                    foreach (List<KmpRegister> column in entries)
                        Console.WriteLine("  register {0,5}: {1}", column[0].RegisterId, string.Join(" ", column.Select(r => r.ConvertToDecimal())));
                }
            }

            ok = meter.GetData(MC603.DisplayCommands.GetSerialNumber, out string answer, out error, out trace);
            Check("GetData", ok, error);
            if (ok) Console.WriteLine("GetData(\"{0}\"): {1}", MC603.DisplayCommands.GetSerialNumber, answer);
            return 0;
        }
    }
}
