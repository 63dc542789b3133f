// Stands in for the heat meter: the meter's memory (registers, EEPROM, RAM, loggers, histograms,
// pressure events), seeded from a small text file (meter.txt; its format is described there).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MeterStandIn
{
    /// <summary>A KMP register: id, unit, length, sign/exponent and the unsigned value (mantissa).</summary>
    public class Register
    {
        public ushort Id;
        public byte Unit;
        public byte Length;
        public byte SignExponent;
        public ulong Value;

        /// <summary>The record of a GetRegister reply: id(2) unit len siex value(len), big-endian.</summary>
        public List<byte> ToRecord()
        {
            var r = new List<byte> { (byte)(Id >> 8), (byte)Id, Unit, Length, SignExponent };
            r.AddRange(Meter.BigEndian(Value, Length));
            return r;
        }
    }

    /// <summary>One dated record of a heat history logger (0x62-0x67) or a compressed logger (B8).</summary>
    public class LogRecord
    {
        public uint LogId;
        public DateTime Time;
        public Dictionary<ushort, ulong> Values = new Dictionary<ushort, ulong>();
    }

    /// <summary>A heat history logger: the register ids it holds and its records, newest first.</summary>
    public class HistoryLog
    {
        public List<ushort> Ids = new List<ushort>();
        public List<LogRecord> Records = new List<LogRecord>();
    }

    /// <summary>A compressed logger (B8), by logger type 0..13.</summary>
    public class CompressedLog
    {
        public byte Type;
        /// <summary>1 minutes, 2 hours, 3 days, 4 months, 5 years, 0 event log (entries a week apart).</summary>
        public byte IntervalFormat;
        public byte Interval;
        public ushort Depth;
        public List<ushort> Ids = new List<ushort>();
        /// <summary>Newest first; LogId counts up, so Entries[0] has the latest id.</summary>
        public List<LogRecord> Entries = new List<LogRecord>();
        public uint LatestLogId;
    }

    public class Histogram
    {
        public byte Profile;
        public byte Status;
        /// <summary>Unit and sign/exponent of the values (48 01) and of the limits (48 02).</summary>
        public byte Unit;
        public byte SignExponent;
        public byte LimitUnit;
        public byte LimitSignExponent;
        /// <summary>Seconds since 2000-01-01.</summary>
        public uint StartTime;
        public uint LastUpdateTime;
        public List<uint> Limits = new List<uint>();
        public List<uint> Values = new List<uint>();
    }

    public class PressureEvent
    {
        public DateTime Time;
        public ushort Info;
        /// <summary>Avg_Pmax, Avg_Pmin, Amp_Pmax, Amp_Pmin, Avg_VarSkew, Avg_AmpVar.</summary>
        public decimal[] Values = new decimal[6];
        public List<ushort> Samples = new List<ushort>();
    }

    public class FlowAdjustment
    {
        public byte[] UserId = new byte[16];
        public ushort[] Points = new ushort[15];
        public uint[] R = new uint[4];
        public byte EventBits;
    }

    public class MeterState
    {
        public ushort TypeCode;
        public ushort SoftwareRevision;
        public List<byte> InternalAddress = new List<byte>();
        public Dictionary<ushort, Register> Registers = new Dictionary<ushort, Register>();
        /// <summary>EEPROM by address (16-bit commands 03/04 use the low 64 K of the 32-bit space of 0A/0B). Unwritten bytes read 0xFF.</summary>
        public Dictionary<uint, byte> Eeprom = new Dictionary<uint, byte>();
        /// <summary>RAM (05 read, 06 write). Unwritten bytes read 0x00.</summary>
        public Dictionary<uint, byte> Ram = new Dictionary<uint, byte>();
        /// <summary>Display RAM written by 43 10.</summary>
        public Dictionary<uint, byte> LcdRam = new Dictionary<uint, byte>();
        /// <summary>By CID: 0x62 config, 0x63 hour, 0x64 year, 0x65 month, 0x66 day, 0x67 info.</summary>
        public Dictionary<byte, HistoryLog> HistoryLogs = new Dictionary<byte, HistoryLog>();
        public Dictionary<byte, CompressedLog> CompressedLogs = new Dictionary<byte, CompressedLog>();
        public Dictionary<byte, Histogram> Histograms = new Dictionary<byte, Histogram>();
        /// <summary>Newest first (record 1 = newest).</summary>
        public List<PressureEvent> PressureEvents = new List<PressureEvent>();
        /// <summary>43 01 reply: up ft bt vm pdv pde mt rov roe.</summary>
        public uint[] PulseSetup = new uint[9];
        public Dictionary<byte, FlowAdjustment> Adjustments = new Dictionary<byte, FlowAdjustment>();
        public Dictionary<byte, FlowAdjustment> LegalEvents = new Dictionary<byte, FlowAdjustment>();
        public uint AdjustmentWrites;
        /// <summary>HLC supply in mV; 22 96 l answers this less 10 mV per load step l.</summary>
        public ushort HlcMillivolt = 3600;
        public byte PowerTestState;
        public byte RfTestState;
        public uint XDay;
        public uint P1P2;
        public byte AutoIntegrations;
        public string Display = "";
        public uint NonceCounter;
        public uint SessionId;
        public uint FileSize;
        public ushort BlockSize;
        public HashSet<ushort> BlocksWritten = new HashSet<ushort>();
        public List<byte> FileData = new List<byte>();

        public static readonly string[] HistoryLogNames = { "config", "hour", "year", "month", "day", "info" };

        public static byte HistoryCid(string name)
        {
            return (byte)(0x62 + Array.IndexOf(HistoryLogNames, name));
        }

        /// <summary>The meter clock, from registers 1003 (YYMMDD) and 1002 (hhmmss).</summary>
        public DateTime Clock
        {
            get
            {
                ulong d = Registers.TryGetValue(1003, out var rd) ? rd.Value : 0;
                ulong t = Registers.TryGetValue(1002, out var rt) ? rt.Value : 0;
                return FromKmp(d, t);
            }
        }

        public static DateTime FromKmp(ulong yymmdd, ulong hhmmss)
        {
            try
            {
                return new DateTime(2000 + (int)(yymmdd / 10000), (int)(yymmdd / 100 % 100), (int)(yymmdd % 100),
                    (int)(hhmmss / 10000), (int)(hhmmss / 100 % 100), (int)(hhmmss % 100));
            }
            catch (ArgumentOutOfRangeException)
            {
                return new DateTime(2000, 1, 1);
            }
        }

        public static uint ToKmpDate(DateTime t) { return (uint)((t.Year % 100) * 10000 + t.Month * 100 + t.Day); }
        public static uint ToKmpTime(DateTime t) { return (uint)(t.Hour * 10000 + t.Minute * 100 + t.Second); }
        public static uint Seconds2000(DateTime t) { return (uint)Math.Max(0, (t - new DateTime(2000, 1, 1)).TotalSeconds); }

        public Register SetRegister(ushort id, byte unit, byte length, byte siex, ulong value)
        {
            var r = new Register { Id = id, Unit = unit, Length = length, SignExponent = siex, Value = value };
            Registers[id] = r;
            return r;
        }

        /// <summary>
        /// The value a logger record dated t holds for a register that the data file does not give:
        /// date registers (unit 0x30) hold the record's date less (id mod 20)+1 days (1003 holds the date itself),
        /// time registers (0x2F) the record's time; the hour counter 1004 is the table value less the hours
        /// from t to the clock (other hour registers keep the table value); other counters (energy 01-04 and 05-08, volume 0x28, mass 0x2C) fall back at a
        /// steady rate, as if the table value had built up over ten years (value/87600 per hour); the rest
        /// (temperatures, flows, powers, pressures) vary around the table value by -2..+2 fiftieths, step k
        /// (1 = newest); info and bit fields keep the table value. An id that is not in the table gives 0.
        /// </summary>
        public ulong Derive(ushort id, DateTime t, int k)
        {
            if (!Registers.TryGetValue(id, out var r)) return 0;
            double hours = Math.Max(0, (Clock - t).TotalHours);
            switch (r.Unit)
            {
                case 0x30:
                    return id == 1003 ? ToKmpDate(t) : ToKmpDate(t.AddDays(-(id % 20 + 1)));
                case 0x2F:
                    return ToKmpTime(t);
                case 0x2E:
                    return id == 1004 ? (ulong)Math.Max(0, (double)r.Value - Math.Floor(hours)) : r.Value;
                case 0x01: case 0x02: case 0x03: case 0x04:
                case 0x05: case 0x06: case 0x07: case 0x08:
                case 0x28: case 0x2C:
                    return (ulong)Math.Max(0, (double)r.Value - Math.Floor(r.Value / 87600.0 * hours));
                case 0x00: case 0x33: case 0x3B:
                    return r.Value;
                default:
                    long step = (long)(r.Value / 50);
                    long v = (long)r.Value + step * ((k * 7 + id) % 5 - 2);
                    return (ulong)Math.Max(0, v);
            }
        }

        /// <summary>Reads the data file (see meter.txt for the format).</summary>
        public static MeterState Load(string path)
        {
            var s = new MeterState();
            var histLines = new List<string[]>();
            var clogLines = new List<string[]>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw;
                int hash = line.IndexOf('#');
                if (hash >= 0) line = line.Substring(0, hash);
                string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0) continue;
                switch (f[0])
                {
                    case "type":
                        s.TypeCode = Hex16(f[1]);
                        s.SoftwareRevision = Hex16(f[2]);
                        break;
                    case "serial":
                        s.SetRegister(1001, 0x33, 4, 0, ulong.Parse(f[1]));
                        break;
                    case "internal":
                        s.InternalAddress = HexBytes(f[1]);
                        break;
                    case "reg":
                        s.SetRegister(ushort.Parse(f[1]), Hex8(f[2]), byte.Parse(f[3]), Hex8(f[4]), ulong.Parse(f[5]));
                        break;
                    case "eeprom":
                    case "ram":
                        {
                            uint a = Convert.ToUInt32(f[1], 16);
                            var mem = f[0] == "eeprom" ? s.Eeprom : s.Ram;
                            foreach (byte b in HexBytes(f[2])) mem[a++] = b;
                        }
                        break;
                    case "hist":
                        histLines.Add(f);
                        break;
                    case "clog":
                        clogLines.Add(f);
                        break;
                    case "histogram":
                        {
                            var h = new Histogram
                            {
                                Profile = byte.Parse(f[2]),
                                Unit = Hex8(f[3]),
                                SignExponent = Hex8(f[4]),
                                LimitUnit = Hex8(f[5]),
                                LimitSignExponent = Hex8(f[6]),
                                StartTime = Seconds2000(FromKmp(ulong.Parse(f[7]), ulong.Parse(f[8]))),
                                LastUpdateTime = Seconds2000(FromKmp(ulong.Parse(f[9]), ulong.Parse(f[10])))
                            };
                            int i = Array.IndexOf(f, "limits") + 1;
                            for (; f[i] != "values"; i++) h.Limits.Add(uint.Parse(f[i]));
                            for (i++; i < f.Length; i++) h.Values.Add(uint.Parse(f[i]));
                            s.Histograms[byte.Parse(f[1])] = h;
                        }
                        break;
                    case "pressure":
                        {
                            var p = new PressureEvent { Time = FromKmp(ulong.Parse(f[1]), ulong.Parse(f[2])), Info = ushort.Parse(f[3]) };
                            for (int i = 0; i < 6; i++) p.Values[i] = decimal.Parse(f[4 + i], CultureInfo.InvariantCulture);
                            if (f.Length > 10)
                                p.Samples = f[10].Split(',').Select(ushort.Parse).ToList();
                            s.PressureEvents.Add(p);
                        }
                        break;
                    case "pulsesetup":
                        for (int i = 0; i < 9; i++) s.PulseSetup[i] = uint.Parse(f[1 + i]);
                        break;
                }
            }

            // Loggers last: their derived values need the whole register table and the clock.
            foreach (string[] f in histLines)
            {
                byte cid = HistoryCid(f[1]);
                if (!s.HistoryLogs.TryGetValue(cid, out var log))
                    s.HistoryLogs[cid] = log = new HistoryLog();
                if (f[2] == "ids")
                {
                    log.Ids.AddRange(f.Skip(3).Select(ushort.Parse));
                    continue;
                }
                var rec = new LogRecord { LogId = (uint)(log.Records.Count + 1), Time = FromKmp(ulong.Parse(f[2]), ulong.Parse(f[3])) };
                foreach (string kv in f.Skip(4))
                {
                    string[] p = kv.Split('=');
                    rec.Values[ushort.Parse(p[0])] = ulong.Parse(p[1]);
                }
                foreach (ushort id in log.Ids.Concat(new ushort[] { 1002, 1003 }))
                    if (!rec.Values.ContainsKey(id))
                        rec.Values[id] = id == 1002 ? ToKmpTime(rec.Time) : id == 1003 ? ToKmpDate(rec.Time) : s.Derive(id, rec.Time, (int)rec.LogId);
                log.Records.Add(rec);
            }
            foreach (string[] f in clogLines)
            {
                var c = new CompressedLog
                {
                    Type = byte.Parse(f[1]),
                    IntervalFormat = byte.Parse(f[2]),
                    Interval = byte.Parse(f[3]),
                    Depth = ushort.Parse(f[4])
                };
                int entries = int.Parse(f[5]);
                c.Ids.AddRange(f.Skip(6).Select(ushort.Parse));
                c.LatestLogId = (uint)entries;
                DateTime t = s.Clock;
                for (int k = 1; k <= entries; k++)
                {
                    var e = new LogRecord { LogId = (uint)(entries - k + 1), Time = t };
                    foreach (ushort id in c.Ids)
                        e.Values[id] = id == 1002 ? ToKmpTime(t) : id == 1003 ? ToKmpDate(t) : s.Derive(id, t, k);
                    c.Entries.Add(e);
                    t = c.Step(t);
                }
                s.CompressedLogs[c.Type] = c;
            }
            return s;
        }

        static byte Hex8(string s) { return Convert.ToByte(s, 16); }
        static ushort Hex16(string s) { return Convert.ToUInt16(s, 16); }

        static List<byte> HexBytes(string s)
        {
            var r = new List<byte>();
            for (int i = 0; i + 1 < s.Length; i += 2) r.Add(Convert.ToByte(s.Substring(i, 2), 16));
            return r;
        }
    }

    static class CompressedLogExtensions
    {
        /// <summary>The time of the entry before one at t.</summary>
        public static DateTime Step(this CompressedLog c, DateTime t)
        {
            int n = Math.Max(1, (int)c.Interval);
            switch (c.IntervalFormat)
            {
                case 1: return t.AddMinutes(-n);
                case 2: return t.AddHours(-n);
                case 3: return t.AddDays(-n);
                case 4: return t.AddMonths(-n);
                case 5: return t.AddYears(-n);
                default: return t.AddDays(-7 * n);
            }
        }
    }
}
