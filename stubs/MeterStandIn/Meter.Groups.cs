// Stands in for the heat meter: the command groups with sub-commands (RF test 41, flow adjust 42,
// verification 43, file download 47, histograms 48, compressed loggers B8), the heat history
// loggers 62-67 and the pressure events 61. Answers are computed from the request and the state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeterStandIn
{
    public partial class Meter
    {
        /// <summary>41 sub 00 ..: reply 41 sub status, status bit 7 set = done.</summary>
        List<byte> RfTest(List<byte> p, List<byte> r)
        {
            if (p.Count < 2) return null;
            byte sub = p[0];
            if (sub != 0x01 && sub != 0x02 && sub != 0x03 && sub != 0x04 && sub != 0x08) return null;
            State.RfTestState = sub;
            r.Add(sub);
            r.Add((byte)(0x80 | sub));
            return r;
        }

        /// <summary>
        /// 42 01|03 pw(2) AID uid(16) 15 points(2) [eb]: reply 42 sub AID 01.
        /// 42 02|04 AID: reply 42 sub AID r(4)*4 uid(16) points(2)*15 [eb], r = serial no, time set (s since 2000),
        /// write count, sum of points.
        /// </summary>
        List<byte> FlowAdjust(List<byte> p, List<byte> r)
        {
            if (p.Count < 2) return null;
            r.Add(p[0]);
            switch (p[0])
            {
                case 0x01:
                case 0x03:
                    {
                        if (p.Count < 50 || (p[0] == 0x03 && p.Count < 51)) return null;
                        var a = new FlowAdjustment();
                        p.CopyTo(4, a.UserId, 0, 16);
                        for (int i = 0; i < 15; i++) a.Points[i] = U16(p, 20 + 2 * i);
                        if (p[0] == 0x03) a.EventBits = p[50];
                        State.AdjustmentWrites++;
                        a.R[0] = (uint)Value(1001);
                        a.R[1] = MeterState.Seconds2000(State.Clock);
                        a.R[2] = State.AdjustmentWrites;
                        a.R[3] = (uint)a.Points.Sum(x => x);
                        (p[0] == 0x01 ? State.Adjustments : State.LegalEvents)[p[3]] = a;
                        r.Add(p[3]);
                        r.Add(0x01);
                        return r;
                    }
                case 0x02:
                case 0x04:
                    {
                        byte aid = p[1];
                        var store = p[0] == 0x02 ? State.Adjustments : State.LegalEvents;
                        if (!store.TryGetValue(aid, out var a)) a = new FlowAdjustment();
                        r.Add(aid);
                        foreach (uint v in a.R) r.AddRange(BigEndian(v, 4));
                        r.AddRange(a.UserId);
                        foreach (ushort v in a.Points) r.AddRange(BigEndian(v, 2));
                        if (p[0] == 0x04) r.Add(a.EventBits);
                        return r;
                    }
                default:
                    return null;
            }
        }

        /// <summary>43 sub ..: verification package; replies 43 sub ...</summary>
        List<byte> Verification(List<byte> p, List<byte> r, out bool ackOnly)
        {
            ackOnly = false;
            if (p.Count < 1) return null;
            byte sub = p[0];
            r.Add(sub);
            switch (sub)
            {
                case 0x01: // PulseSetup: ser(4) up ft bt (2 each) vm(1) pdv pde mt (2 each) rov roe (4 each)
                    {
                        uint[] ps = State.PulseSetup;
                        r.AddRange(BigEndian(Value(1001), 4));
                        r.AddRange(BigEndian(ps[0], 2));
                        r.AddRange(BigEndian(ps[1], 2));
                        r.AddRange(BigEndian(ps[2], 2));
                        r.Add((byte)ps[3]);
                        r.AddRange(BigEndian(ps[4], 2));
                        r.AddRange(BigEndian(ps[5], 2));
                        r.AddRange(BigEndian(ps[6], 2));
                        r.AddRange(BigEndian(ps[7], 4));
                        r.AddRange(BigEndian(ps[8], 4));
                        return r;
                    }
                case 0x02:
                case 0x03: // PulseValue: ser(4) mode -> mode [vh(4) eh(4) when mode 255]: registers 239, 266
                    {
                        if (p.Count < 6) return null;
                        byte mode = p[5];
                        r.Add(mode);
                        if (mode == 255)
                        {
                            r.AddRange(BigEndian(Value(239), 4));
                            r.AddRange(BigEndian(Value(266), 4));
                        }
                        return r;
                    }
                case 0x04: // GetRegisterImmediately: n ids -> ts(4, s since 2000) records
                    {
                        if (p.Count < 2) return null;
                        r.AddRange(BigEndian(MeterState.Seconds2000(State.Clock), 4));
                        for (int i = 0; i < p[1] && 4 + 2 * i <= p.Count; i++)
                            if (State.Registers.TryGetValue(U16(p, 2 + 2 * i), out var reg))
                                r.AddRange(reg.ToRecord());
                        return r;
                    }
                case 0x05: // TempAutoAdjust: Tm(4) To(4) ToT -> zero gain Tm-measured To-measured (2 each): T1 86, T2 87
                    {
                        if (p.Count < 10) return null;
                        ushort tm = (ushort)Value(86), to = (ushort)Value(87);
                        r.AddRange(BigEndian((ushort)(U32(p, 5) - to), 2));
                        r.AddRange(BigEndian((ushort)(U32(p, 1) - tm), 2));
                        r.AddRange(BigEndian(tm, 2));
                        r.AddRange(BigEndian(to, 2));
                        return r;
                    }
                case 0x06: // TempAutoPerform: ToT -> Tm To (T1, T2)
                    r.AddRange(BigEndian((ushort)Value(86), 2));
                    r.AddRange(BigEndian((ushort)Value(87), 2));
                    return r;
                case 0x08: // DefaultInit -> status 0
                    r.AddRange(BigEndian(0, 2));
                    return r;
                case 0x09: // SelfTest -> status: info register 99
                    r.AddRange(BigEndian((ushort)Value(99), 2));
                    return r;
                case 0x0B: // PulseOutTest: a b
                    return Ack(out ackOnly);
                case 0x0C: // ClearSWDownloadLogs: software download registers 374-376 to 0
                    foreach (ushort id in new ushort[] { 374, 375, 376 })
                        if (State.Registers.TryGetValue(id, out var reg)) reg.Value = 0;
                    return Ack(out ackOnly);
                case 0x10: // WriteLCDRam: pw(2) a(4) n data
                    if (p.Count < 8) return null;
                    Write(State.LcdRam, U32(p, 3), p.Skip(8).Take(p[7]));
                    return Ack(out ackOnly);
                default:
                    return null;
            }
        }

        /// <summary>47 sub ..: file download; replies 47 sub status ...</summary>
        List<byte> FileDownload(List<byte> p, List<byte> r)
        {
            if (p.Count < 1) return null;
            MeterState s = State;
            byte sub = p[0];
            r.Add(sub);
            bool session = p.Count >= 5 && s.SessionId != 0 && U32(p, 1) == s.SessionId;
            switch (sub)
            {
                case 0x01: // GetNonce: kt -> 00 kt nonce(4)
                    if (p.Count < 2) return null;
                    s.NonceCounter++;
                    r.Add(0);
                    r.Add(p[1]);
                    r.AddRange(BigEndian((uint)Value(1001) ^ (s.NonceCounter * 0x9E3779B9u), 4));
                    return r;
                case 0x03: // FilePrepareDownload: sess(4) party(4) ft size(4) blk(2) -> 0
                    if (p.Count < 16) return null;
                    s.SessionId = U32(p, 1);
                    s.FileSize = U32(p, 10);
                    s.BlockSize = U16(p, 14);
                    s.BlocksWritten.Clear();
                    s.FileData.Clear();
                    r.Add(s.SessionId != 0 && s.BlockSize != 0 ? (byte)0 : (byte)1);
                    return r;
                case 0x04: // FileWrite: sess(4) blk(2) data -> 0, or 1 outside the session or the file's blocks
                    if (p.Count < 7) return null;
                    session = session && (long)U16(p, 5) * s.BlockSize < s.FileSize;
                    if (session)
                    {
                        ushort blk = U16(p, 5);
                        int at = blk * s.BlockSize;
                        while (s.FileData.Count < at + p.Count - 7) s.FileData.Add(0xFF);
                        for (int i = 7; i < p.Count; i++) s.FileData[at + i - 7] = p[i];
                        s.BlocksWritten.Add(blk);
                    }
                    r.Add(session ? (byte)0 : (byte)1);
                    return r;
                case 0x10: // VerifyData: sess(4) -> 0 total(2) count ids(2)*count (at most 16), blocks from 0
                    {
                        if (!session) { r.Add(1); return r; }
                        var missing = MissingBlocks();
                        r.Add(0);
                        r.AddRange(BigEndian((ulong)missing.Count, 2));
                        var shown = missing.Take(16).ToList();
                        r.Add((byte)shown.Count);
                        foreach (ushort b in shown) r.AddRange(BigEndian(b, 2));
                        return r;
                    }
                case 0x11: // ExecuteProgramming: sess(4) party(4) ft MAC(16) -> 0 when every block is there
                    r.Add(session && MissingBlocks().Count == 0 ? (byte)0 : (byte)1);
                    return r;
                case 0xFF: // DownloadAbort: sess(4) -> 0
                    s.SessionId = 0;
                    s.BlocksWritten.Clear();
                    r.Add(0);
                    return r;
                default:
                    return null;
            }
        }

        List<ushort> MissingBlocks()
        {
            int blocks = State.BlockSize == 0 ? 0 : (int)((State.FileSize + State.BlockSize - 1) / State.BlockSize);
            return Enumerable.Range(0, blocks).Select(b => (ushort)b).Where(b => !State.BlocksWritten.Contains(b)).ToList();
        }

        /// <summary>
        /// 48 01 h first n: profile status start(4) lastUpdate(4) unit fmt value(4)*n;
        /// 48 02 h first n: profile status unit fmt limit(4)*n; 48 03 h: clears the values, restarts the times.
        /// Intervals past the end read 0. Times are seconds since 2000-01-01.
        /// </summary>
        List<byte> HistogramCommand(List<byte> p, List<byte> r)
        {
            if (p.Count < 2 || !State.Histograms.TryGetValue(p[1], out var h)) return null;
            byte sub = p[0];
            r.Add(sub);
            switch (sub)
            {
                case 0x01:
                case 0x02:
                    {
                        if (p.Count < 4) return null;
                        r.Add(h.Profile);
                        r.Add(h.Status);
                        if (sub == 0x01)
                        {
                            r.AddRange(BigEndian(h.StartTime, 4));
                            r.AddRange(BigEndian(h.LastUpdateTime, 4));
                        }
                        r.Add(sub == 0x01 ? h.Unit : h.LimitUnit);
                        r.Add(sub == 0x01 ? h.SignExponent : h.LimitSignExponent);
                        List<uint> list = sub == 0x01 ? h.Values : h.Limits;
                        for (int i = p[2]; i < p[2] + p[3]; i++)
                            r.AddRange(BigEndian(i < list.Count ? list[i] : 0u, 4));
                        return r;
                    }
                case 0x03:
                    for (int i = 0; i < h.Values.Count; i++) h.Values[i] = 0;
                    h.StartTime = h.LastUpdateTime = MeterState.Seconds2000(State.Clock);
                    return r;
                default:
                    return null;
            }
        }

        /// <summary>
        /// 61 rec (1 = newest): ctrl date(4) time(4) info(2), six values siex(1)+value(4), ns, ns samples(2).
        /// ctrl 0x08 = the oldest entry, 0x10 = an empty entry (past the end; all fields 0).
        /// </summary>
        List<byte> Pressure(List<byte> p, List<byte> r)
        {
            if (p.Count < 1) return null;
            int rec = p[0];
            var events = State.PressureEvents;
            bool empty = rec < 1 || rec > events.Count;
            PressureEvent e = empty ? new PressureEvent() : events[rec - 1];
            r.Add((byte)((empty ? 0x10 : 0) | (!empty && rec == events.Count ? 0x08 : 0)));
            r.AddRange(BigEndian(empty ? 0 : MeterState.ToKmpDate(e.Time), 4));
            r.AddRange(BigEndian(empty ? 0 : MeterState.ToKmpTime(e.Time), 4));
            r.AddRange(BigEndian(e.Info, 2));
            foreach (decimal v in e.Values) r.AddRange(EncodeDecimal(v));
            r.Add((byte)Math.Min(255, e.Samples.Count));
            foreach (ushort sample in e.Samples.Take(255)) r.AddRange(BigEndian(sample, 2));
            return r;
        }

        /// <summary>siex(1) + value(4): the fewest decimals that hold v exactly (at most 9).</summary>
        static List<byte> EncodeDecimal(decimal v)
        {
            decimal a = Math.Abs(v);
            int e = 0;
            while (e < 9 && decimal.Truncate(a) != a) { a *= 10; e++; }
            ulong m = (ulong)Math.Min(uint.MaxValue, decimal.Truncate(a));
            byte siex = (byte)((v < 0 ? 0x80 : 0) | (e > 0 ? 0x40 | e : 0));
            var r = new List<byte> { siex };
            r.AddRange(BigEndian(m, 4));
            return r;
        }

        /// <summary>
        /// 62-67 reg(2) start(2) n: reply CID reg(2) unit len siex value(len)*n for records start, start+1, ...
        /// (1 = newest); records past the end read 0; a register the logger does not hold gives unit 0, len 4,
        /// siex 0 and values 0.
        /// </summary>
        List<byte> History(byte cid, List<byte> p, List<byte> r)
        {
            if (p.Count < 5) return null;
            ushort id = U16(p, 0);
            int start = U16(p, 2), n = p[4];
            State.HistoryLogs.TryGetValue(cid, out var log);
            bool holds = log != null && (id == 1002 || id == 1003 || log.Ids.Contains(id) || log.Records.Any(x => x.Values.ContainsKey(id)));
            byte unit = 0, len = 4, siex = 0;
            if (holds && State.Registers.TryGetValue(id, out var reg))
            {
                unit = reg.Unit;
                len = reg.Length;
                siex = reg.SignExponent;
            }
            else if (holds)
                unit = id == 1003 ? (byte)0x30 : id == 1002 ? (byte)0x2F : (byte)0;
            r.AddRange(p.GetRange(0, 2));
            r.Add(unit);
            r.Add(len);
            r.Add(siex);
            for (int i = 0; i < n; i++)
            {
                int k = start + i;
                ulong v = 0;
                if (holds && k >= 1 && k <= log.Records.Count)
                    log.Records[k - 1].Values.TryGetValue(id, out v);
                r.AddRange(BigEndian(v, len));
            }
            return r;
        }

        /// <summary>
        /// B8 05 type: type fmt1 due1(2) fmt2 due2(2) maxRecFmt maxRec intFmt interval depth(2) n ids(2)*n.
        /// B8 06 type from(4) cnt(2) nIds ids: entries with log id from, from-1, ... (at most cnt);
        /// B8 07 type offset(2) cnt(2) nIds ids: entries latest-offset, ... (0 = the latest).
        /// Both reply type tableSize(2) nIds first(4) latest(4) info(2), then the first entry as full register
        /// records in request order, then the later entries as bare values, register by register.
        /// An empty result has no records (first = 0).
        /// </summary>
        List<byte> CompressedLogger(List<byte> p, List<byte> r)
        {
            if (p.Count < 2 || !State.CompressedLogs.TryGetValue(p[1], out var c)) return null;
            byte sub = p[0];
            r.Add(sub);
            r.Add(c.Type);
            switch (sub)
            {
                case 0x05:
                    r.Add(0);
                    r.AddRange(BigEndian(0, 2));
                    r.Add(0);
                    r.AddRange(BigEndian(0, 2));
                    r.Add(0);
                    r.Add((byte)Math.Min(255, c.Entries.Count));
                    r.Add(c.IntervalFormat);
                    r.Add(c.Interval);
                    r.AddRange(BigEndian(c.Depth, 2));
                    r.Add((byte)c.Ids.Count);
                    foreach (ushort id in c.Ids) r.AddRange(BigEndian(id, 2));
                    return r;
                case 0x06:
                case 0x07:
                    {
                        int head = sub == 0x06 ? 6 : 4;
                        if (p.Count < head + 3) return null;
                        int cnt = U16(p, head), nIds = p[head + 2];
                        var ids = new List<ushort>();
                        for (int i = 0; i < nIds && head + 5 + 2 * i <= p.Count; i++) ids.Add(U16(p, head + 3 + 2 * i));
                        List<LogRecord> picked = sub == 0x06
                            ? c.Entries.Where(x => x.LogId <= U32(p, 2)).Take(cnt).ToList()
                            : c.Entries.Skip(U16(p, 2)).Take(cnt).ToList();
                        r.AddRange(BigEndian(c.Depth, 2));
                        r.Add((byte)ids.Count);
                        r.AddRange(BigEndian(picked.Count > 0 ? picked[0].LogId : 0, 4));
                        r.AddRange(BigEndian(c.LatestLogId, 4));
                        r.AddRange(BigEndian(0, 2));
                        for (int e = 0; e < picked.Count; e++)
                            foreach (ushort id in ids)
                            {
                                byte unit = 0, len = 4, siex = 0;
                                if (State.Registers.TryGetValue(id, out var reg))
                                {
                                    unit = reg.Unit;
                                    len = reg.Length;
                                    siex = reg.SignExponent;
                                }
                                picked[e].Values.TryGetValue(id, out ulong v);
                                if (e == 0)
                                    r.AddRange(new Register { Id = id, Unit = unit, Length = len, SignExponent = siex, Value = v }.ToRecord());
                                else
                                    r.AddRange(BigEndian(v, len));
                            }
                        return r;
                    }
                default:
                    return null;
            }
        }
    }
}
