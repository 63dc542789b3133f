// Stands in for the heat meter behind the optical head: it opens one end of a serial
// pseudo-terminal, takes KMP request frames (0x80 .. 0x0D, basic or extended rev 1/3), ignores the
// bytes between frames (the optical wake-up call) and answers each request from its state.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace MeterStandIn
{
    public partial class Meter : IDisposable
    {
        readonly string _portPath;
        SerialPort _port;
        Thread _reader;
        volatile bool _running;

        // Receive state: outside a frame, inside one, or just after the escape byte.
        bool _inFrame;
        bool _escaped;
        readonly List<byte> _body = new List<byte>();

        /// <summary>The meter's memory. Lock it while reading or changing it from another thread.</summary>
        public MeterState State { get; }

        /// <summary>The data file shipped next to the stand-in's assembly.</summary>
        static string DefaultDataFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(Meter).Assembly.Location), "meter.txt"); }
        }

        public Meter(string portPath, string dataFile = null)
        {
            _portPath = portPath;
            State = MeterState.Load(dataFile ?? DefaultDataFile);
        }

        /// <summary>Opens the port and answers on a background thread until Stop.</summary>
        public void Start()
        {
            _port = new SerialPort(_portPath, 1200, Parity.None, 8, StopBits.One) { ReadTimeout = 100 };
            _port.Open();
            _running = true;
            _reader = new Thread(ReadLoop) { IsBackground = true, Name = "MeterStandIn" };
            _reader.Start();
        }

        public void Stop()
        {
            _running = false;
            _reader?.Join(2000);
            _reader = null;
            _port?.Close();
            _port = null;
        }

        public void Dispose()
        {
            Stop();
        }

        void ReadLoop()
        {
            var buffer = new byte[256];
            while (_running)
            {
                int n;
                try
                {
                    n = _port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception) when (!_running)
                {
                    break;
                }
                catch (IOException)
                {
                    // The other end of the pty is not open (yet, or any more).
                    Thread.Sleep(50);
                    continue;
                }
                for (int i = 0; i < n; i++)
                {
                    byte[] reply = Receive(buffer[i]);
                    if (reply == null) continue;
                    try
                    {
                        _port.Write(reply, 0, reply.Length);
                    }
                    catch (IOException)
                    {
                        // Nobody on the other end any more: the reply is lost, as on a real line.
                    }
                }
            }
        }

        /// <summary>
        /// Feeds one received byte to the frame parser; returns the wire reply once a request frame is
        /// complete (null while collecting, for bytes outside frames, bad frames and unknown commands).
        /// </summary>
        byte[] Receive(byte b)
        {
            if (b == Kmp.RequestStart)
            {
                _inFrame = true;
                _escaped = false;
                _body.Clear();
                return null;
            }
            if (!_inFrame) return null;
            if (b == Kmp.Stop)
            {
                _inFrame = false;
                return Answer(new List<byte>(_body));
            }
            if (_escaped)
            {
                _body.Add((byte)(b ^ 0xFF));
                _escaped = false;
            }
            else if (b == Kmp.Escape)
                _escaped = true;
            else
                _body.Add(b);
            return null;
        }

        /// <summary>
        /// Answers one de-stuffed request body (address or extended header, APL, CRC): the wire reply, or
        /// null when the CRC is wrong, the address is not the meter's or the command is unknown.
        /// </summary>
        byte[] Answer(List<byte> body)
        {
            if (body.Count < 4 || Kmp.Crc(body) != 0) return null;
            body.RemoveRange(body.Count - 2, 2);
            lock (State)
            {
                if (body[0] == 0xFE)
                {
                    // Extended: FE ver dst(2) src(2) seq 00 APL. Reply: FE ver src(2) dst(2) seq status APL.
                    if (body.Count < 9 || (body[1] != 0x01 && body[1] != 0x03)) return null;
                    List<byte> apl = Apply(body.GetRange(8, body.Count - 8), out bool ackOnly);
                    if (apl == null) return null;
                    if (ackOnly) apl = EchoCommand(body[8], body.Count > 9 ? body[9] : (byte)0);
                    var reply = new List<byte> { 0xFE, body[1], body[4], body[5], body[2], body[3], body[6], 0x01 };
                    reply.AddRange(apl);
                    return Kmp.Frame(Kmp.ReplyStart, reply);
                }
                if (body[0] != 0x3F && body[0] != 0x7F) return null;
                List<byte> data = Apply(body.GetRange(1, body.Count - 1), out bool ack);
                if (data == null) return null;
                if (ack) return new[] { Kmp.Ack };
                data.Insert(0, body[0]);
                return Kmp.Frame(Kmp.ReplyStart, data);
            }
        }

        /// <summary>The CIDs whose replies carry the sub-command byte after the CID (AplFrame's list).</summary>
        static bool EchoesSubCommand(byte cid)
        {
            return cid == 0x1E || cid == 0x1F || cid == 0x41 || cid == 0x43 || cid == 0x47 || cid == 0x48 || cid == 0xB8;
        }

        static List<byte> EchoCommand(byte cid, byte sub)
        {
            var r = new List<byte> { cid };
            if (EchoesSubCommand(cid)) r.Add(sub);
            return r;
        }

        internal static List<byte> BigEndian(ulong v, int length)
        {
            var r = new List<byte>();
            for (int i = length - 1; i >= 0; i--) r.Add(i >= 8 ? (byte)0 : (byte)(v >> (8 * i)));
            return r;
        }

        static ulong ReadBigEndian(List<byte> a, int index, int length)
        {
            ulong v = 0;
            for (int i = 0; i < length && index + i < a.Count; i++) v = (v << 8) | a[index + i];
            return v;
        }

        static ushort U16(List<byte> a, int i) { return (ushort)ReadBigEndian(a, i, 2); }
        static uint U32(List<byte> a, int i) { return (uint)ReadBigEndian(a, i, 4); }
    }
}
