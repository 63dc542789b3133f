/*
 * Gives the KMP stack tests a serial media they fully control. Write records each outgoing slice
 * and passes it at once to Reply. Deliver pushes Reply's bytes into the input buffer and raises
 * SerialDataReceived, so the answer is in place before Write returns. Unstuff and Frame turn wire
 * bytes into a body and back, and Communication puts a KmpCommunication over this media.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Keystone.Protocol.Apl;
using Keystone.Protocol.Dll;
using Keystone.Protocol.Phl;

namespace Tests.Keystone
{
    // Stands in for the serial media under the physical layer: records what is written and hands
    // back the bytes that Reply computes from the request.
    class FakeMedia : IPhysicalMedia
    {
        public readonly List<byte[]> Written = new List<byte[]>();
        public Func<byte[], byte[]> Reply = req => new byte[0];

        public ICircularBuffer<byte> SerialInputBuffer { get; } = new CircularBuffer<byte>(1024);
        public event Action<IOException> SerialError;
        public event Action SerialDataReceived;

        public void Open() { }
        public void Close() { }

        public void Write(byte[] data, int offset, int lenght)
        {
            Written.Add(data.Skip(offset).Take(lenght).ToArray());
            // Reply sees only the slice just recorded, which is Written.Last().
            Deliver(Reply(Written.Last()));
        }

        public void Deliver(byte[] bytes)
        {
            // An empty reply raises no event, so the link sees silence and runs into its timeout.
            if (bytes.Length == 0) return;
            foreach (byte b in bytes) SerialInputBuffer.Add(b);
            SerialDataReceived?.Invoke();
        }

        public void Fail() => SerialError?.Invoke(new IOException("gone"));

        // The unstuffed request between 80 and 0D.
        public static List<byte> Unstuff(byte[] wire)
        {
            var list = new List<byte>();
            // Skips the first and last byte; an escape 1B joins the next byte XOR FF, so 1B 7F
            // gives 80. The two CRC bytes stay at the end of the list.
            for (int i = 1; i < wire.Length - 1; i++)
                list.Add(wire[i] == 0x1B ? (byte)(wire[++i] ^ 0xFF) : wire[i]);
            return list;
        }

        // 40 + stuff(body + CRC) + 0D.
        public static byte[] Frame(IEnumerable<byte> body)
        {
            var b = body.ToList();
            ushort crc = new CrcCcitt().CalculateChecksum(b);
            b.Add((byte)(crc >> 8));
            b.Add((byte)crc);
            var wire = KmpPhysical.Stuff(b);
            wire[0] = 0x40;
            return wire.ToArray();
        }

        public static KmpCommunication Communication(FakeMedia media, int timeout = 150, uint retries = 0)
            => new KmpCommunication(DataLinkFactory.GetDataLink(media, timeout), null, retries);
    }
}
