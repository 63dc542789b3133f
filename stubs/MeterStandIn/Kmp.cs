// Stands in for the heat meter: the KMP framing the meter uses on its optical port
// (CRC-16 CCITT, byte stuffing, 0x40-framed replies).
using System.Collections.Generic;

namespace MeterStandIn
{
    static class Kmp
    {
        public const byte RequestStart = 0x80;
        public const byte ReplyStart = 0x40;
        public const byte Stop = 0x0D;
        public const byte Ack = 0x06;
        public const byte Escape = 0x1B;

        /// <summary>CRC-16 CCITT: poly 0x1021, init 0, no reflection, no final XOR.</summary>
        public static ushort Crc(IEnumerable<byte> data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        static bool NeedsStuffing(byte b)
        {
            return b == RequestStart || b == ReplyStart || b == Stop || b == Ack || b == Escape;
        }

        /// <summary>Wire bytes: start, stuffed body + CRC (big-endian), stop.</summary>
        public static byte[] Frame(byte start, List<byte> body)
        {
            ushort crc = Crc(body);
            var plain = new List<byte>(body) { (byte)(crc >> 8), (byte)crc };
            var wire = new List<byte> { start };
            foreach (byte b in plain)
            {
                if (NeedsStuffing(b))
                {
                    wire.Add(Escape);
                    wire.Add((byte)(b ^ 0xFF));
                }
                else
                    wire.Add(b);
            }
            wire.Add(Stop);
            return wire.ToArray();
        }
    }
}
