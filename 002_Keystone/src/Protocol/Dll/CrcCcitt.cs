using System.Collections.Generic;

namespace Keystone.Protocol.Dll
{
    /// <summary>
    /// CRC-16 CCITT as KMP uses it: polynomial 0x1021, initial value 0, no reflection, no final XOR.
    /// </summary>
    internal class CrcCcitt : IChecksum
    {
        private const ushort Polynomial = 0x1021;

        public ushort CalculateChecksum(List<byte> data)
        {
            ushort crc = 0;
            foreach (byte b in data)
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ Polynomial) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
