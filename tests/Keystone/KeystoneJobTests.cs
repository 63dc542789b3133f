using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Keystone;
using Keystone.Meters;
using Keystone.Protocol;
using Keystone.Protocol.Apl;
using Keystone.Protocol.Dll;
using Keystone.Utilities.Registers;
using MeterStandIn;
using Tests.Support;
using Xunit;

namespace Tests.Keystone
{
    /// <summary>
    /// xUnit creates this once for the test class and disposes it after the class's last test,
    /// which disposes the shared pty.
    /// </summary>
    public class MeterFixture : IDisposable
    {
        public readonly MeterPty Pty = new MeterPty();
        public void Dispose() => Pty.Dispose();
    }

    // Each public job of Keystone, from its public call through the serial port to the stand-in meter and back.
    public class KeystoneJobTests : IClassFixture<MeterFixture>
    {
        readonly MeterPty _pty;
        public KeystoneJobTests(MeterFixture fixture) { _pty = fixture.Pty; }

        MeterState State => _pty.Meter.State;
        /// <summary>
        /// Each call builds a new module on the shared client port, so an address set in one test
        /// does not carry into another.
        /// </summary>
        KeystoneBaseModule Module() => new KeystoneBaseModule(_pty.ClientPort, 1200, 1, 2000);
        MC603 Mc603() => new MC603(_pty.ClientPort, 1200, 1, 2000);
        flowIQx2xx FlowIQ() => new flowIQx2xx(_pty.ClientPort, 1200, 1, 2000);

        /// <summary>
        /// Puts the most significant byte first over n bytes: BigEndian(0x1234, 2) gives 12 34, and
        /// bits above n bytes are dropped.
        /// </summary>
        static List<byte> BigEndian(ulong v, int n) => Enumerable.Range(0, n).Select(i => (byte)(v >> (8 * (n - 1 - i)))).ToList();
        /// <summary>
        /// Locks State while reading so the meter side cannot change memory mid-read; an address
        /// missing from the dictionary throws KeyNotFoundException.
        /// </summary>
        List<byte> Memory(Dictionary<uint, byte> mem, uint at, int n) { lock (State) return Enumerable.Range(0, n).Select(i => mem[at + (uint)i]).ToList(); }
        ulong Value(ushort id) { lock (State) return State.Registers[id].Value; }

        [Fact]
        public void GetType_GivesTypeAndRevision()
        {
            Module().GetType(out List<byte> type);
            // Expects four bytes: the type code and then the software revision, each two bytes
            // big-endian.
            Assert.Equal(BigEndian(State.TypeCode, 2).Concat(BigEndian(State.SoftwareRevision, 2)), type);
        }

        [Fact]
        public void GetSerialNo_GivesRegister1001()
        {
            Module().GetSerialNo(out List<byte> serial);
            Assert.Equal(Value(1001), serial.ToUInt(0));
        }

        [Fact]
        public void WriteEeprom_WritesInChunksOf64()
        {
            // The bytes are 0, 3, 6 … 207. Seventy bytes is more than one 64-byte chunk, and the
            // check covers every address from 0x0300 to 0x0345.
            var data = Enumerable.Range(0, 70).Select(i => (byte)(i * 3)).ToList();
            Module().WriteEeprom(0, 0x0300, data);
            Assert.Equal(data, Memory(State.Eeprom, 0x0300, 70));
        }

        [Fact]
        public void ReadEeprom_GivesTheBytes()
        {
            Module().ReadEeprom(0x0100, 12, out List<byte> bytes);
            Assert.Equal(Memory(State.Eeprom, 0x0100, 12), bytes);
        }

        [Fact]
        public void ReadRam_ReadsRamNotEeprom()
        {
            // Comparing with State.Ram rather than State.Eeprom shows which memory the read
            // reaches.
            Module().ReadRam(0x0000, 16, out List<byte> bytes);
            Assert.Equal(Memory(State.Ram, 0x0000, 16), bytes);
        }

        [Fact]
        public void Reset_IsAcknowledged()
        {
            // Passes when the call throws nothing; the meter state is not checked.
            Assert.Null(Record.Exception(() => Module().Reset(0x1234)));
        }

        [Fact]
        public void SetClock_SetsDateAndTime()
        {
            Module().SetClock(261224, 183000);
            // Register 1003 takes the first argument and register 1002 the second.
            Assert.Equal((261224UL, 183000UL), (Value(1003), Value(1002)));
        }

        [Fact]
        public void GetRegister_One()
        {
            Module().GetRegister(68, out KmpRegister register);
            // The decimal value must be the raw register divided by 100, so raw 12345 gives
            // 123.45.
            Assert.Equal(Value(68) / 100m, register.ConvertToDecimal());
        }

        [Fact]
        public void GetRegister_ManyInTwoFrames()
        {
            // Eleven ids, which the test name says need two frames; the order of the ids and each
            // raw value must both come back unchanged.
            var ids = new List<ushort> { 60, 61, 62, 63, 64, 65, 68, 69, 72, 73, 86 };
            Module().GetRegister(ids, out List<KmpRegister> registers);
            Assert.Equal(ids, registers.Select(r => r.RegisterId));
            Assert.Equal(ids.Select(Value), registers.Select(r => (ulong)r.RegisterValue.ToUInt64BigEndian()));
        }

        [Fact]
        public void UpdateRegister_Bytes()
        {
            // The four bytes 00 00 01 02, read big-endian, give 0x0102 = 258.
            Module().UpdateRegister(0, 222, new List<byte> { 0, 0, 1, 2 });
            Assert.Equal(0x0102UL, Value(222));
        }

        [Fact]
        public void UpdateRegister_Decimal()
        {
            // 1234.567 is stored as 1234567, so the register keeps three decimals.
            Module().UpdateRegister(0, 239, 1234.567m);
            Assert.Equal(1234567UL, Value(239));
        }

        [Fact]
        public void UpdateRegister_DecimalTooLargeForTheRegister_IsRefusedAndNotWritten()
        {
            ulong before = Value(239);
            // Both forms are tried: the overload that throws and the one that returns false with
            // an error text. Scaled like 1234.567, the value 5000000 would become 5000000000.
            Assert.Throws<OverflowException>(() => Module().UpdateRegister(0, 239, 5000000m));
            Assert.False(Module().UpdateRegister(0, 239, 5000000m, out string error, out _));
            Assert.NotEmpty(error);
            // The register keeps its earlier value after both refusals.
            Assert.Equal(before, Value(239));
        }

        [Fact]
        public void FlowAdjustment_SetThenRead_GivesTheUserAndPointsBack()
        {
            // Built directly from the factory, so the port is opened here and closed in finally
            // even when an assertion fails.
            var communication = KmpCommunicationFactory.GetKmpCommunication(_pty.ClientPort, 2000, 1, 1200);
            communication.SerialSettings.Open();
            try
            {
                var flow = new FlowAdjustKmpCommands(communication);
                // Fifteen points, 100 to 1500, with a sixteen-character user; reading adjustment 5
                // must return both unchanged.
                var points = Enumerable.Range(1, 15).Select(i => (ushort)(i * 100)).ToList();
                Assert.Equal(Status.Ack, flow.SetAdjustment(0, 5, "ABCDEFGHIJKLMNOP", points));
                string user = "";
                var read = new List<ushort>();
                Assert.Equal(Status.Ack, flow.ReadAdjustment(5, ref user, new List<uint>(), read));
                Assert.Equal("ABCDEFGHIJKLMNOP", user);
                Assert.Equal(points, read);
            }
            finally { communication.SerialSettings.Close(); }
        }

        [Fact]
        public void ProductionInit_IsAcknowledged()
        {
            Assert.Null(Record.Exception(() => Module().ProductionInit()));
        }

        [Fact]
        public void ClearSoftwareDownloadLogs_ClearsTheDownloadRegisters()
        {
            // Sets 375 to a nonzero value first so the clear can be seen, since the shared meter's
            // earlier value is not known.
            lock (State) State.Registers[375].Value = 7;
            Module().ClearSoftwareDownloadLogs();
            Assert.Equal(0UL, Value(375));
        }

        [Fact]
        public void SendDisplayTestData_WritesLcdRam()
        {
            var pattern = new byte[] { 0xAA, 0x55, 0x0F, 0xF0 };
            Module().SendDisplayTestData(0x1234, 0x100, pattern);
            Assert.Equal(pattern, Memory(State.LcdRam, 0x100, 4));
        }

        [Fact]
        public void HLCVoltageTest_GivesTheVoltage()
        {
            Module().HLCVoltageTest(5, out List<byte> results);
            // The result is two bytes from offset 0 and must be 50 below the meter's HlcMillivolt.
            Assert.Equal(State.HlcMillivolt - 50, results.ToUShort(0));
        }

        [Fact]
        public void PackIt_WritesTheStuffedRequestAndTheApl()
        {
            string dir = Directory.CreateTempSubdirectory("packit").FullName;
            var module = Module();
            // With PackIt set, GetType writes the stuffed request as hex to the first file and 01
            // to the second. The request is the same 80 3F 01 05 8A 0D that KmpRuleTests expects
            // on the wire.
            module.SetPackItEnabled(Path.Combine(dir, "cmd.txt"), Path.Combine(dir, "stuff.txt"));
            module.GetType(out _);
            Assert.Equal("803F01058A0D", File.ReadAllText(Path.Combine(dir, "cmd.txt")).Trim());
            Assert.Equal("01", File.ReadAllText(Path.Combine(dir, "stuff.txt")).Trim());
        }

        [Fact]
        public void ExtendedRev3_GetType()
        {
            var module = Module();
            module.SetExtendedAddress(0x003F, 0x0001, ExtendedRevision.Three);
            module.GetType(out List<byte> type);
            module.GetSerialNo(out List<byte> serial);
            // Only the first two bytes of the revision 3 GetType reply, the type code, are
            // compared.
            Assert.Equal(BigEndian(State.TypeCode, 2), type.Take(2));
            Assert.Equal(Value(1001), serial.ToUInt(0));
        }

        [Fact]
        public void Timeout_IsRetriedThenThrown()
        {
            var module = new KeystoneBaseModule(_pty.ClientPort, 1200, 2, 150);
            module.SetBasicAddress(0x20);   // an address the meter does not answer
            var watch = Stopwatch.StartNew();
            var ex = Assert.Throws<KeystoneException>(() => module.GetType(out _));
            Assert.Equal(Status.Timeout, ex.Status);
            Assert.Contains("SilentTimeout", ex.Message);
            // Three waits of 150 ms, the first try and two more, must pass before
            // KeystoneException carries status Timeout and names SilentTimeout.
            Assert.True(watch.ElapsedMilliseconds >= 3 * 150);
        }

        [Fact]
        public void Mc603_GetLogConfiguration()
        {
            bool ok = Mc603().GetLogConfiguration(4, out _, out _, out _, out _, out _, out _, out byte intervalFormat, out byte interval,
                out ushort depth, out List<ushort> ids, out string error, out _);
            Assert.True(ok, error);
            CompressedLog log = State.CompressedLogs[4];
            Assert.Equal((log.IntervalFormat, log.Interval, log.Depth), (intervalFormat, interval, depth));
            Assert.Equal(log.Ids, ids);
        }

        [Fact]
        public void Mc603_GetLogIdPastAbs()
        {
            CompressedLog log = State.CompressedLogs[5];
            var ids = new List<ushort> { 1003, 60 };
            bool ok = Mc603().GetLogIdPastAbs(5, ids, log.LatestLogId - 1, 3, out List<List<KmpRegister>> entries, out uint first,
                out uint latest, out _, out string error, out _);
            Assert.True(ok, error);
            // The request asks for three entries of ids 1003 and 60, starting from LatestLogId -
            // 1, so first is latest - 1 and latest is LatestLogId.
            Assert.Equal((log.LatestLogId - 1, log.LatestLogId), (first, latest));
            // The entries hold one list per requested id in request order, so entries[1] is
            // register 60. It is compared with the first three log entries whose LogId is below
            // LatestLogId.
            Assert.Equal(log.Entries.Where(e => e.LogId < log.LatestLogId).Take(3).Select(e => e.Values[60]),
                entries[1].Select(r => r.RegisterValue.ToUInt64BigEndian()));
        }

        [Fact]
        public void Mc603_GetLogLastEntryPastAbs()
        {
            CompressedLog log = State.CompressedLogs[3];
            var ids = new List<ushort> { 1003, 68 };
            bool ok = Mc603().GetLogLastEntryPastAbs(3, ids, 0, 2, out List<List<KmpRegister>> entries, out uint first,
                out uint latest, out _, out string error, out _);
            Assert.True(ok, error);
            // Offset 0 means the latest entry, so first and latest both equal LatestLogId.
            // entries[0], register 1003, holds the log's first two entries.
            Assert.Equal((log.LatestLogId, log.LatestLogId), (first, latest));
            Assert.Equal(log.Entries.Take(2).Select(e => e.Values[1003]), entries[0].Select(r => r.RegisterValue.ToUInt64BigEndian()));
        }

        [Fact]
        public void Mc603_GetDataHex_GivesTheReplyAsHex()
        {
            Assert.True(Mc603().GetData("02", out string answer, out string error, out _), error);
            // The answer is the reply in hex: 02 and then register 1001 as eight hex digits, so a
            // value of 12345678 gives 0200BC614E.
            Assert.Equal("02" + Value(1001).ToString("X8"), answer);
        }

        [Fact]
        public void Mc603_GetDataHex_NamesGetDataWhenItFails()
        {
            // No retries and a short wait; code 99 fails, and the error text must name GetData.
            var meter = new MC603(_pty.ClientPort, 1200, 0, 150);
            Assert.False(meter.GetData("99", out _, out string error, out _));
            Assert.Contains("GetData failed", error);
        }

        [Fact]
        public void Mc603_DisplayCommands()
        {
            var meter = Mc603();
            Assert.True(meter.DisplayReturnFromStandby(out string error, out _), error);
            // Returning from standby must set PowerTestState to 1.
            Assert.Equal(1, State.PowerTestState);
            Assert.True(meter.DisplaySendCommand(MC603.DisplayCommands.ElementsOn_All, out error, out _), error);
            // ElementsOn_All must fill the 32 LCD RAM bytes at 0x4008A040 with FF.
            Assert.All(Memory(State.LcdRam, 0x4008A040, 32), b => Assert.Equal(0xFF, b));
        }

        [Fact]
        public void FlowIQ_GetDataIds()
        {
            var ids = new List<ushort> { 68, 74, 86 };
            Assert.True(FlowIQ().GetData(ids, out List<KmpRegister> registers, out string error, out _), error);
            Assert.Equal(ids, registers.Select(r => r.RegisterId));
            // Register 86, the third id, must read as its raw value divided by 100.
            Assert.Equal(Value(86) / 100m, registers[2].ConvertToDecimal());
        }

        [Fact]
        public void FlowIQ_GetLogConfiguration()
        {
            bool ok = FlowIQ().GetLogConfiguration(6, out _, out _, out _, out _, out _, out _, out _, out byte interval,
                out ushort depth, out List<ushort> ids, out string error, out _);
            Assert.True(ok, error);
            // Checks the interval, depth and ids of log 6; the interval format is not checked
            // here.
            Assert.Equal((State.CompressedLogs[6].Interval, State.CompressedLogs[6].Depth), (interval, depth));
            Assert.Equal(State.CompressedLogs[6].Ids, ids);
        }

        [Fact]
        public void FlowIQ_GetLogIdPastAbs()
        {
            CompressedLog log = State.CompressedLogs[6];
            bool ok = FlowIQ().GetLogIdPastAbs(6, new List<ushort> { 68 }, log.LatestLogId, 4, out List<List<KmpRegister>> entries,
                out uint first, out _, out _, out string error, out _);
            Assert.True(ok, error);
            // Starting at LatestLogId for four entries of register 68 gives LatestLogId as first,
            // and the single list holds the values of the log's first four entries.
            Assert.Equal(log.LatestLogId, first);
            Assert.Equal(log.Entries.Take(4).Select(e => e.Values[68]), entries.Single().Select(r => r.RegisterValue.ToUInt64BigEndian()));
        }

        [Fact]
        public void FlowIQ_GetLogLastEntryPastAbs()
        {
            CompressedLog log = State.CompressedLogs[6];
            bool ok = FlowIQ().GetLogLastEntryPastAbs(6, new List<ushort> { 74, 68 }, 1, 2, out List<List<KmpRegister>> entries,
                out uint first, out _, out _, out string error, out _);
            Assert.True(ok, error);
            // Offset 1 skips one entry: first is Entries[1].LogId and the values come from
            // Entries[1] and Entries[2], where offset 0 would give Entries[0] and Entries[1].
            Assert.Equal(log.Entries[1].LogId, first);
            Assert.Equal(log.Entries.Skip(1).Take(2).Select(e => e.Values[74]), entries[0].Select(r => r.RegisterValue.ToUInt64BigEndian()));
        }

        [Fact]
        public void FlowIQ_Histograms()
        {
            var meter = FlowIQ();
            Histogram h = State.Histograms[0];
            Assert.True(meter.GetHistogramLimits(out _, out _, out List<KmpRegister> limits, out string error, out _), error);
            Assert.Equal(h.Limits.Take(13).Select(v => (ulong)v), limits.Select(r => r.RegisterValue.ToUInt64BigEndian()));
            // The clear comes before the values are read, so all 12 bins must be 0 whatever
            // earlier tests on the shared meter did.
            Assert.True(meter.ClrHistogram(out error, out _), error);
            Assert.True(meter.GetHistogramValues(out byte profile, out _, out DateTime start, out _, out List<KmpRegister> values, out error, out _), error);
            Assert.Equal(h.Profile, profile);
            // The start time counts seconds from 2000-01-01.
            Assert.Equal(new DateTime(2000, 1, 1).AddSeconds(h.StartTime), start);
            Assert.Equal(12, values.Count);
            Assert.All(values, r => Assert.Equal(0UL, r.RegisterValue.ToUInt64BigEndian()));
        }
    }

    // Jobs that change the meter for the tests after them get a meter of their own.
    public class KeystoneOwnMeterTests
    {
        [Fact]
        public void Mc603_ResetDataLogger_ClearsTheLoggers()
        {
            // A private pty, so emptying the loggers cannot change the logs that the shared-meter
            // tests compare with.
            using var pty = new MeterPty();
            Assert.True(new MC603(pty.ClientPort, 1200, 1, 2000).ResetDataLogger(out string error, out _), error);
            Assert.All(pty.Meter.State.CompressedLogs.Values, c => Assert.Empty(c.Entries));
        }

        /// <summary>
        /// Runs the built KeystoneExample with dotnet against the given port and returns its
        /// standard output; the example must exit with 0 within 60 seconds.
        /// </summary>
        static string RunExample(string port, string logArgument)
        {
            // tests/bin/<Configuration>/net10.0/ -> examples/KeystoneExample/bin/<Configuration>/net10.0/
            var outDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
            // Four parents up from tests/bin/<Configuration>/net10.0 is the root, and
            // outDir.Parent.Name picks the example's build folder for the same configuration.
            string root = outDir.Parent.Parent.Parent.Parent.FullName;
            string dll = Path.Combine(root, "examples", "KeystoneExample", "bin", outDir.Parent.Name, "net10.0", "KeystoneExample.dll");
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            psi.ArgumentList.Add(dll);
            psi.ArgumentList.Add(port);
            if (logArgument != null) psi.ArgumentList.Add(logArgument);
            using var p = Process.Start(psi);
            // Reads all output before waiting, so a full output pipe cannot stall the child while
            // the test waits for it.
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000));
            Assert.True(p.ExitCode == 0, output);
            return output;
        }

        [Fact]
        public void Example_WithFileLog_LogsTheFrames()
        {
            using var pty = new MeterPty();
            // A path prefix: the example's frame log is read back from this path plus -frames.txt.
            string log = Path.Combine(Directory.CreateTempSubdirectory("keystonelog").FullName, "kmp");
            string output = RunExample(pty.ClientPort, log);
            // The serial number printed must equal the meter's register 1001.
            Assert.Contains("Serial number: " + pty.Meter.State.Registers[1001].Value, output);
            Assert.Contains("PHL: ", File.ReadAllText(log + "-frames.txt"));
        }

        [Fact]
        public void Example_WithConsoleLogger_PrintsTheFrames()
        {
            using var pty = new MeterPty();
            string output = RunExample(pty.ClientPort, "console");
            Assert.Contains("Phl-Frame", output);
            Assert.Contains("Day logger:", output);
        }
    }

    static class ByteListExtensions
    {
        /// <summary>
        /// Folds bytes most significant first, so 01 02 gives 0x0102; past eight bytes the earliest
        /// bytes shift out of the result.
        /// </summary>
        public static ulong ToUInt64BigEndian(this List<byte> bytes) => bytes.Aggregate(0UL, (v, b) => v << 8 | b);
    }
}
