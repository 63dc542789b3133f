using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mideno.Heat.PressureMeterCommunication;
using Mideno.PRIVITIA.Protocol;
using MeterStandIn;
using Tests.Support;
using Xunit;

namespace Tests.Protocol
{
    /// <summary>
    /// Shares the "pty" collection with KMPCommandsTests, so xUnit runs these socat-backed tests
    /// one after another instead of in parallel.
    /// </summary>
    [Collection("pty")]
    public class FunctionsTests
    {
        /// <summary>
        /// One signature covers all six history methods, so the theory below can call each one
        /// through its CID.
        /// </summary>
        delegate bool HistRead(Functions f, byte device, ushort registerId, ushort start, byte count, List<double> values, out byte unit, out string error);

        static readonly Dictionary<byte, HistRead> HistReads = new Dictionary<byte, HistRead>
        {
            { 0x62, (Functions f, byte d, ushort r, ushort s, byte n, List<double> v, out byte u, out string e) => f.GetHistConfigData(d, r, s, n, v, out u, out e) },
            { 0x63, (Functions f, byte d, ushort r, ushort s, byte n, List<double> v, out byte u, out string e) => f.GetHistHourData(d, r, s, n, v, out u, out e) },
            { 0x64, (Functions f, byte d, ushort r, ushort s, byte n, List<double> v, out byte u, out string e) => f.GetHistYearData(d, r, s, n, v, out u, out e) },
            { 0x65, (Functions f, byte d, ushort r, ushort s, byte n, List<double> v, out byte u, out string e) => f.GetHistMonthData(d, r, s, n, v, out u, out e) },
            { 0x66, (Functions f, byte d, ushort r, ushort s, byte n, List<double> v, out byte u, out string e) => f.GetHistDayData(d, r, s, n, v, out u, out e) },
            { 0x67, (Functions f, byte d, ushort r, ushort s, byte n, List<double> v, out byte u, out string e) => f.GetHistInfoData(d, r, s, n, v, out u, out e) },
        };

        /// <summary>
        /// Sets 1200 baud, and the retry count and timeout default to 2 and 1000 unless a test
        /// needs a tighter timing.
        /// </summary>
        static Functions Connect(MeterPty pty, int retries = 2, double timeout = 1000)
        {
            var functions = new Functions();
            functions.SetComPort(pty.ClientPort, 1200, retries, timeout);
            return functions;
        }

        [Fact]
        public void GetDataDecodesRecordsAndLeavesOutUnknownRegisters()
        {
            using (var pty = new MeterPty())
            {
                var registers = new List<ushort> { 1001, 9999, 68 };

                bool ok = Connect(pty).GetData(0x3F, 3, registers, out List<double> values, out List<byte> units, out string error);

                Assert.True(ok, error);
                Assert.Equal(new[] { 67012345d, 12345.67 }, values);
                Assert.Equal(new byte[] { pty.Meter.State.Registers[1001].Unit, 0x28 }, units);
                // A request that asks only for the unknown register is expected to fail, since no
                // value would come back.
                Assert.False(Connect(pty).GetData(0x3F, 1, new List<ushort> { 9999 }, out values, out units, out error));
            }
        }

        [Theory]
        [InlineData((byte)0x62)]
        [InlineData((byte)0x63)]
        [InlineData((byte)0x64)]
        [InlineData((byte)0x65)]
        [InlineData((byte)0x66)]
        [InlineData((byte)0x67)]
        public void HistoryReadAddsTheRecordDatesToTheCallersList(byte cid)
        {
            using (var pty = new MeterPty())
            {
                // The -1 already in the list must survive, so the read appends its results instead
                // of replacing the list.
                var values = new List<double> { -1 };

                bool ok = HistReads[cid](Connect(pty), 0x3F, 1003, 2, 3, values, out byte unit, out string error);

                Assert.True(ok, error);
                Assert.Equal(0x30, unit);
                List<LogRecord> records = pty.Meter.State.HistoryLogs[cid].Records;
                var expected = new List<double> { -1 };
                // Start 2 and count 3 ask for records 2 to 4 (list indexes 1 to 3); with three
                // records the fourth slot is expected to be 0.
                for (int k = 2; k <= 4; k++)
                    expected.Add(k <= records.Count ? MeterState.ToKmpDate(records[k - 1].Time) : 0);
                Assert.Equal(expected, values);
            }
        }

        [Fact]
        public void HistoryReadWithoutValuesIsAFailure()
        {
            using (var pty = new MeterPty())
            {
                var values = new List<double>();

                Assert.False(Connect(pty).GetHistMonthData(0x3F, 1003, 1, 0, values, out _, out string error));
                Assert.Empty(values);
                Assert.NotEqual("", error);
            }
        }

        [Fact]
        public void GetPressureEventsDecodesTheNewestAndMarksEntriesPastTheEnd()
        {
            using (var pty = new MeterPty())
            {
                Functions f = Connect(pty);
                List<PressureEvent> events = pty.Meter.State.PressureEvents;
                PressureEvent newest = events[0];

                Assert.True(f.GetPressureEvents(1, out byte control, out DateTime clock, out ushort info, out double avgPmax, out double avgPmin,
                    out double ampPmax, out double ampPmin, out double avgVarSkew, out double avgAmpVar, out List<ushort> samples, out string error), error);

                // A single stored event is expected to set bit 0x08, while more than one leaves
                // the control byte 0x00.
                Assert.Equal(events.Count == 1 ? 0x08 : 0x00, control);
                Assert.Equal(newest.Time, clock);
                Assert.Equal(newest.Info, info);
                Assert.Equal(newest.Values.Select(v => (double)v), new[] { avgPmax, avgPmin, ampPmax, ampPmin, avgVarSkew, avgAmpVar });
                Assert.Equal(newest.Samples, samples);

                // Index Count + 1 is one past the stored events, and the read still succeeds but
                // must set bit 0x10.
                Assert.True(f.GetPressureEvents((byte)(events.Count + 1), out control, out clock, out info, out avgPmax, out avgPmin,
                    out ampPmax, out ampPmin, out avgVarSkew, out avgAmpVar, out samples, out error), error);
                Assert.Equal(0x10, control & 0x10);
            }
        }

        [Fact]
        public void OpticaleEyeWakeUpCallGetsTheMetersType()
        {
            using (var pty = new MeterPty())
            {
                // Starting from a non-empty value checks that a successful wake-up clears the
                // error through ref.
                string error = "old";

                Assert.True(Connect(pty).OpticaleEyeWakeUpCall(ref error));
                Assert.Equal("", error);
            }
        }

        [Fact]
        public async Task ARequestIsRetriedWhenTheReplyIsLate()
        {
            using (var pty = new MeterPty())
            {
                Functions f = Connect(pty, 3, 300);
                Task<bool> read;
                string error = null;
                // The stand-in answers under this lock, so the first attempt gets no reply in time.
                lock (pty.Meter.State)
                {
                    read = Task.Run(() => f.GetData(0x3F, 1, new List<ushort> { 1001 }, out _, out _, out error));
                    // With 300 ms per attempt and the lock held for 450 ms, the first attempt runs
                    // out, and the second one gets its reply once the lock is released.
                    Thread.Sleep(450);
                }

                Assert.True(await read, error);
            }
        }

        [Fact]
        public void NoReplyGivesFalseAfterTheRetries()
        {
            using (var pty = new MeterPty())
            {
                // Address 0x01 gets no answer, so both attempts time out, no values are added, and
                // the error names the second retry.
                Assert.False(Connect(pty, 2, 200).GetData(0x01, 1, new List<ushort> { 1001 }, out List<double> values, out _, out string error));
                Assert.Empty(values);
                Assert.Contains("Start Byte Timeout(2. Retry)", error);
            }
        }

        /// <summary>
        /// Exposes the protected OnRxChar so the test can inject a reply byte by byte.
        /// </summary>
        class LineFunctions : Functions
        {
            public void Receive(IEnumerable<byte> bytes)
            {
                foreach (byte b in bytes)
                    OnRxChar(b);
            }
        }

        [Fact]
        public async Task AReplyWithABadCrcIsAFailure()
        {
            using (var pty = new MeterPty())
            {
                var f = new LineFunctions();
                // One attempt with a 2000 ms timeout leaves room for several 300 ms feeding rounds
                // before it gives up.
                f.SetComPort(pty.ClientPort, 1200, 1, 2000);
                // None of these data bytes needs stuffing, so the data sits at indexes 3 to 8 of
                // the buffer.
                List<byte> reply = new KMPDataFrame(0x40, 0x01, 0x65, new List<byte> { 0x03, 0xEB, 0x30, 0x01, 0x00, 0x11 }, 0x0D).GetCommBuffer();
                reply[8] ^= 0x01; // the last value byte, 0x11
                var values = new List<double>();
                string error = null;

                // address 0x01: the stand-in stays silent and the test supplies the reply
                Task<bool> read = Task.Run(() => f.GetHistMonthData(0x01, 1003, 1, 1, values, out _, out error));
                // fed until the read ends, since a reply fed before the request is cleared by it
                while (!read.IsCompleted)
                {
                    Thread.Sleep(300);
                    f.Receive(reply);
                }

                // The corrupted frame must make the read fail, report a CRC error and add no
                // values.
                Assert.False(await read);
                Assert.Contains("CRC Error", error);
                Assert.Empty(values);
            }
        }
    }
}
