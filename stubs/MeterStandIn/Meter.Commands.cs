// Stands in for the heat meter: the KMP commands it answers. Each answer is computed from the
// request and the meter's state (MeterState); writes change that state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeterStandIn
{
    public partial class Meter
    {
        /// <summary>
        /// Carries out one APL request (CID, data). Returns the reply APL (CID [sub] data), or an empty list
        /// with ackOnly set where a bare ACK answers, or null for an unknown command (no reply).
        /// </summary>
        List<byte> Apply(List<byte> apl, out bool ackOnly)
        {
            ackOnly = false;
            if (apl.Count == 0) return null;
            byte cid = apl[0];
            var p = apl.GetRange(1, apl.Count - 1);
            var r = new List<byte> { cid };
            MeterState s = State;
            switch (cid)
            {
                case 0x01: // GetType: type(2) swrev(2)
                    r.AddRange(BigEndian(s.TypeCode, 2));
                    r.AddRange(BigEndian(s.SoftwareRevision, 2));
                    return r;
                case 0x02: // GetSerialNo: serial(4), register 1001
                    r.AddRange(BigEndian(s.Registers.TryGetValue(1001, out var sn) ? sn.Value : 0, 4));
                    return r;
                case 0x03: // WriteEeprom: pw(2) a(2) n d
                    if (p.Count < 5) return null;
                    Write(s.Eeprom, U16(p, 2), p.Skip(5).Take(p[4]));
                    return Ack(out ackOnly);
                case 0x04: // ReadEeprom: a(2) n
                    if (p.Count < 3) return null;
                    r.AddRange(Read(s.Eeprom, U16(p, 0), p[2], 0xFF));
                    return r;
                case 0x05: // ReadRam: a(2) n
                    if (p.Count < 3) return null;
                    r.AddRange(Read(s.Ram, U16(p, 0), p[2], 0x00));
                    return r;
                case 0x06: // WriteRam: pw(2) a(2) n d, like WriteEeprom
                    if (p.Count < 5) return null;
                    Write(s.Ram, U16(p, 2), p.Skip(5).Take(p[4]));
                    return Ack(out ackOnly);
                case 0x07: // Reset: pw(2)
                case 0x08: // ProductionInit
                    return Ack(out ackOnly);
                case 0x09: // SetClock: date(4, YYMMDD) time(4, hhmmss) -> registers 1003 and 1002
                    if (p.Count < 8) return null;
                    SetValue(1003, 0x30, U32(p, 0));
                    SetValue(1002, 0x2F, U32(p, 4));
                    return Ack(out ackOnly);
                case 0x0A: // WriteEepromExtended: pw(2) a(4) n d
                    if (p.Count < 7) return null;
                    Write(s.Eeprom, U32(p, 2), p.Skip(7).Take(p[6]));
                    return Ack(out ackOnly);
                case 0x0B: // ReadEepromExtended: a(4) n
                    if (p.Count < 5) return null;
                    r.AddRange(Read(s.Eeprom, U32(p, 0), p[4], 0xFF));
                    return r;
                case 0x0D: // GetInternalAdr
                    r.AddRange(s.InternalAddress);
                    return r;
                case 0x10: // GetRegister: n id(2)*n -> one record per id the meter has
                    if (p.Count < 1) return null;
                    for (int i = 0; i < p[0] && 3 + 2 * i <= p.Count; i++)
                        if (s.Registers.TryGetValue(U16(p, 1 + 2 * i), out var reg))
                            r.AddRange(reg.ToRecord());
                    return r;
                case 0x11: // PutRegister: pw(2) id(2) unit len siex value(len)
                    if (p.Count < 7) return null;
                    {
                        ushort id = U16(p, 2);
                        s.SetRegister(id, p[4], p[5], p[6], ReadBigEndian(p, 7, p[5]));
                        if (id == 232)
                            foreach (CompressedLog c in s.CompressedLogs.Values)
                                c.Entries.Clear();
                    }
                    return Ack(out ackOnly);
                case 0x22: // AutoIntegrate: ctr n vol(2); HLCVoltageTest: 96 l -> voltage(2, mV)
                    if (p.Count >= 2 && p[0] == 0x96)
                    {
                        r.AddRange(BigEndian((ulong)Math.Max(0, s.HlcMillivolt - 10 * p[1]), 2));
                        return r;
                    }
                    s.AutoIntegrations++;
                    return Ack(out ackOnly);
                case 0x23: // AutoIntegrateCalculation
                    s.AutoIntegrations++;
                    return Ack(out ackOnly);
                case 0x24: // GetHighResUpdated: u32, register 266 (E1 high resolution)
                    r.AddRange(BigEndian(Value(266), 4));
                    return r;
                case 0x27: // PowerTest / display standby: sb
                    s.PowerTestState = p.Count > 0 ? p[0] : (byte)0;
                    return Ack(out ackOnly);
                case 0x28: // ProductionReset: pw(2)
                    return Ack(out ackOnly);
                case 0x41: return RfTest(p, r);
                case 0x42: return FlowAdjust(p, r);
                case 0x43: return Verification(p, r, out ackOnly);
                case 0x47: return FileDownload(p, r);
                case 0x48: return HistogramCommand(p, r);
                case 0x61: return Pressure(p, r);
                case 0x62: case 0x63: case 0x64: case 0x65: case 0x66: case 0x67:
                    return History(cid, p, r);
                case 0x68: // SetXday: v(4)
                    if (p.Count < 4) return null;
                    s.XDay = U32(p, 0);
                    return Ack(out ackOnly);
                case 0x70: // Set2400Baud: the pty has no baud rate
                    return Ack(out ackOnly);
                case 0x71: // SetInA: v(4) -> register 84
                case 0x72: // SetInB: v(4) -> register 85
                    if (p.Count < 4) return null;
                    SetValue(cid == 0x71 ? (ushort)84 : (ushort)85, 0x28, U32(p, 0));
                    return Ack(out ackOnly);
                case 0x74: s.Display = "TEMP"; return Ack(out ackOnly);
                case 0x75: s.Display = "CALL"; return Ack(out ackOnly);
                case 0x76: s.Display = "OK"; return Ack(out ackOnly);
                case 0x77: // StartAutoIntegration: n
                    s.AutoIntegrations = p.Count > 0 ? p[0] : (byte)0;
                    return Ack(out ackOnly);
                case 0x79: // SetP1P2: v(4)
                    if (p.Count < 4) return null;
                    s.P1P2 = U32(p, 0);
                    return Ack(out ackOnly);
                case 0x7A: // GetRTC: date(4, YYMMDD) time(4, hhmmss)
                    r.AddRange(BigEndian(Value(1003), 4));
                    r.AddRange(BigEndian(Value(1002), 4));
                    return r;
                case 0xB8: return CompressedLogger(p, r);
                default:
                    return null;
            }
        }

        static List<byte> Ack(out bool ackOnly)
        {
            ackOnly = true;
            return new List<byte>();
        }

        ulong Value(ushort id)
        {
            return State.Registers.TryGetValue(id, out var r) ? r.Value : 0;
        }

        /// <summary>Sets a register's value, keeping its format; a new register gets len 4, siex 0.</summary>
        void SetValue(ushort id, byte unit, ulong value)
        {
            if (State.Registers.TryGetValue(id, out var r))
                r.Value = value;
            else
                State.SetRegister(id, unit, 4, 0, value);
        }

        static void Write(Dictionary<uint, byte> mem, uint address, IEnumerable<byte> data)
        {
            foreach (byte b in data) mem[address++] = b;
        }

        static IEnumerable<byte> Read(Dictionary<uint, byte> mem, uint address, int n, byte blank)
        {
            for (int i = 0; i < n; i++)
                yield return mem.TryGetValue(address + (uint)i, out byte b) ? b : blank;
        }
    }
}
