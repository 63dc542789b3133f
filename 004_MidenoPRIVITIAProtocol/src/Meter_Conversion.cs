namespace Mideno.PRIVITIA.Protocol
{
    using System.Collections.Generic;

    public static class Meter_Conversion
    {
        /// <param name="value"></param>
        /// <param name="BigEndian">true puts the most significant byte first</param>
        /// <returns>the two bytes of value</returns>
        public static IEnumerable<byte> ToByteArray(ushort value, bool BigEndian)
        {
            byte bytHigh = (byte)(value >> 8);
            byte bytLow = (byte)(value & 0xFF);

            return BigEndian ? new byte[] { bytHigh, bytLow } : new byte[] { bytLow, bytHigh };
        }
    }
}
