using System;
using System.Collections.Generic;
using System.IO;
using Keystone.Protocol.Frame;
using Keystone.Utilities.Log;

namespace Keystone.Protocol.Phl
{
    /// <summary>
    /// KMP physical layer: frames the request as 80 + stuffed bytes + 0D, writes it to the media,
    /// parses the reply into the same frame and reports a timeout when none comes in time.
    /// </summary>
    internal class KmpPhysical : IPhysical
    {
        private static readonly ILog Logger = LogManager.GetLog(typeof(KmpPhysical));

        /// <summary>
        /// Lead-in for PreAmble: bytes outside a frame, which the meter ignores.
        /// </summary>
        private static readonly byte[] PreAmbleBytes = { 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55, 0x55 };

        private readonly IPhysicalMedia _media;
        private readonly IParserStm _parser;
        private readonly ITimer _timer;
        private readonly object _lock = new object();
        private readonly List<byte> _received = new List<byte>();
        private KmpFrame _pending;

        public KmpPhysical(IPhysicalMedia media, IParserStm parser, ITimer timer)
        {
            _media = media;
            _parser = parser;
            _timer = timer;
            _parser.callback = b => _pending.Responce.Add(b);
            _media.SerialDataReceived += DataReceived;
            _media.SerialError += MediaError;
            _timer.Elapsed += TimerElapsed;
        }

        public int Timeout { get; set; }

        public event Action<KmpFrame> NewFrame;
        public event Action<KmpFrame> OnError;

        /// <summary>
        /// Stuffs 80 40 0D 06 1B as 1B followed by the byte XOR FF, i.e. exactly the bytes whose
        /// complement is an <see cref="EscapeCharacter"/>.
        /// </summary>
        public static List<byte> Stuff(List<byte> data)
        {
            List<byte> stuffed = new List<byte>(data.Count + 2);
            stuffed.Add((byte)SpecialCharacter.SOFREQ);
            foreach (byte b in data)
            {
                if (Enum.IsDefined(typeof(EscapeCharacter), b ^ 0xFF))
                {
                    stuffed.Add((byte)SpecialCharacter.CTR);
                    stuffed.Add((byte)(b ^ 0xFF));
                }
                else
                {
                    stuffed.Add(b);
                }
            }
            stuffed.Add((byte)SpecialCharacter.EOF);
            return stuffed;
        }

        public void Send(KmpFrame data)
        {
            data.StuffedRequest.Clear();
            data.StuffedRequest.AddRange(Stuff(data.Request));
            Logger.Frame(data.StuffedRequest, "Sending this physical frame: ", FrameLayer.PHL);
            lock (_lock)
            {
                _pending = data;
                _received.Clear();
                _parser.Reset();
                _timer.SetTimeout(Timeout);
                _timer.Start();
            }
            try
            {
                _media.Write(data.StuffedRequest.ToArray(), 0, data.StuffedRequest.Count);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                Fail(data, FrameError.None);
            }
        }

        public void PreAmble()
        {
            _media.Write(PreAmbleBytes, 0, PreAmbleBytes.Length);
        }

        /// <summary>
        /// Takes what the media has collected; bytes that come with no request pending are dropped.
        /// </summary>
        private void DataReceived()
        {
            KmpFrame done = null;
            bool invalid = false;
            List<byte> raw = null;
            lock (_lock)
            {
                ICircularBuffer<byte> buffer = _media.SerialInputBuffer;
                for (int i = 0; i < buffer.Count; i++)
                {
                    if (_pending == null)
                        break;
                    byte b = buffer[i];
                    _received.Add(b);
                    // A start byte begins the reply anew.
                    if (b == (byte)SpecialCharacter.SOFRES)
                        _pending.Responce.Clear();
                    _parser.HandleEvent(b);
                    if (_parser.CaughtEof)
                    {
                        _timer.Stop();
                        invalid = _parser.FrameState == FrameState.InvalidCtrl;
                        done = _pending;
                        raw = new List<byte>(_received);
                        _pending = null;
                        _parser.Reset();
                    }
                }
                buffer.Clear();
            }
            if (done == null)
                return;
            // A bare ACK has no start and stop byte to show as a frame.
            if (raw.Count > 1)
                Logger.Frame(raw, "Received this physical frame: ", FrameLayer.PHL);
            else
                Logger.Info("Received a bare ACK");
            if (invalid)
            {
                Logger.Warn("Got an invalid control character");
                if (OnError != null) OnError(AddError(done, FrameError.NotKmpFrame));
            }
            else if (NewFrame != null)
                NewFrame(done);
        }

        private void TimerElapsed()
        {
            KmpFrame frame;
            bool loud;
            lock (_lock)
            {
                frame = _pending;
                loud = _received.Count > 0;
            }
            // The data link turns either timeout into Status Timeout.
            if (frame != null)
                Fail(frame, loud ? FrameError.LoudTimeout : FrameError.SilentTimeout);
        }

        private void MediaError(IOException ex)
        {
            Logger.Error(ex);
            KmpFrame frame;
            lock (_lock)
                frame = _pending;
            if (frame != null)
                Fail(frame, FrameError.None);
        }

        /// <summary>
        /// Reports the frame once, if it is still the pending one.
        /// </summary>
        private void Fail(KmpFrame frame, FrameError error)
        {
            lock (_lock)
            {
                if (frame != _pending)
                    return;
                _pending = null;
                _timer.Stop();
                _parser.Reset();
            }
            if (OnError != null) OnError(AddError(frame, error));
        }

        private static KmpFrame AddError(KmpFrame frame, FrameError error)
        {
            frame.FrameError |= error;
            return frame;
        }
    }
}
