using System;
using System.Collections.Generic;
using System.Linq;
using Keystone.Utilities.Registers;

namespace Keystone.Protocol.Apl
{
    /// <summary>
    /// A bunch of helper methods
    /// </summary>
    public static class KmpExtentions
    {
        /// <summary>
        /// Converts a number og bytes to uint
        /// </summary>
        /// <param name="list">the original byte array</param>
        /// <param name="startIndex">Index in the array to start from.</param>
        ///  <param name="isBigEndian">should the Bytes be reversed endianess</param>
        /// <returns>a uint</returns>
        public static uint ToUInt(this List<Byte> list, int startIndex, bool isBigEndian = true)
        {
            // Exactly four bytes are read from startIndex. BitConverter uses the machine's byte
            // order, which is little-endian on .NET Framework, so reversing yields big-endian: 00
            // 00 01 02 becomes 258.
            List<byte> t = list.GetRange(startIndex, 4);
            if (isBigEndian)
                t.Reverse();

            return BitConverter.ToUInt32(t.ToArray(), 0);
        }

        /// <summary>
        /// Converts a number of bytes to an ushort.
        /// </summary>
       /// <param name="list">the original byte array</param>
        /// <param name="startIndex">where to start.</param>
        ///  <param name="isBigEndian">if true then the bytes will be re-ordered.</param>
        /// <returns>an ushort</returns>
        public static ushort ToUShort(this List<Byte> list, int startIndex, bool isBigEndian = true)
        {
            // Two bytes are read here; with isBigEndian set, 01 02 becomes 258.
            List<byte> t = list.GetRange(startIndex, 2);
            if (isBigEndian)
                t.Reverse();

            return BitConverter.ToUInt16(t.ToArray(), 0);
        }

        /// <summary>
        /// Converts a part of an array of bytes to an register.
        /// </summary>
        /// <param name="list">the original byte array.</param>
        /// <param name="startIndex">Index in the array to start from.</param>
        /// <returns>a kmp register</returns>
        public static KmpRegister ToRegister(this List<Byte> list, int startIndex)
        {
            KmpRegister register = new KmpRegister();
            // Layout: 2-byte big-endian ID, then unit, length and sign/exponent, then Length value
            // bytes starting at offset 5.
            register.RegisterId = ToUShort(list, startIndex, true);
            register.Unit = list[startIndex + 2];
            register.Length = list[startIndex + 3];
            register.SignExponent = list[startIndex + 4];
            register.RegisterValue = list.GetRange(startIndex + 5, register.Length);
            return register;
        }

        /// <summary>
        /// Converts a part of an array of bytes to an register.
        /// </summary>
        /// <param name="list">the original byte array.</param>
        /// <param name="startIndex">Index in the array to start from.</param>
         /// <param name="NumberOfBytes">The number of bytes to grap.</param>
         /// <param name="Id">The meter registerId for the original register.</param>
         /// <param name="Unit">The meter unit number for the original register.</param>
         /// <param name="SignExp">The Sign and exponent.</param>
        /// <returns>a kmp register</returns>
        public static KmpRegister ToRegister(this List<Byte> list, int startIndex,byte NumberOfBytes,ushort Id,byte Unit,byte SignExp)
        {
            KmpRegister register = new KmpRegister();
            register.RegisterId = Id;
            register.Unit = Unit;
            register.SignExponent = SignExp;
            register.RegisterValue = list.GetRange(startIndex,NumberOfBytes);
            register.Length = NumberOfBytes;
            return register;
        }

        /// <summary>
        /// Converts a KmpRegister entity to a byte list.
        /// </summary>
        /// <param name="register">The register to convert.</param>
        /// <returns>a list of bytes</returns>
        public static List<Byte> ToList(this KmpRegister register)
        {
            List<byte> list = new List<byte>();
            // The register ID is not written; the list starts with the unit.
            list.Add(register.Unit);
            list.Add(register.Length);
            list.Add(register.SignExponent);

            list.AddRange(register.RegisterValue);

            return list;
        }

        static UInt64 ToUInt64(List<Byte> arr,Boolean BigEndian)
        {
            UInt64 val=0;
                // The list is reversed in place and then restored, so the caller's list is left in
                // its original order. It must hold at least 8 bytes.
                if (BigEndian)
                    arr.Reverse();
                val=BitConverter.ToUInt64(arr.ToArray(), 0);
                if (BigEndian)
                    arr.Reverse();

            return val;
        }

            /// <summary>
        /// Converts a hexstring to an aplframe
        /// </summary>
        /// <param name="hexstring">a string of hex digits, two per byte.</param>
        /// <returns>on AplFrame</returns>
        public static AplFrame ToAplFrame(this string hexstring)
        {
            // This takes every even offset as a two-digit hex pair, so an odd-length string throws
            // on the last Substring; "1F0A" gives 0x1F, 0x0A.
            var bytes = Enumerable.Range(0, hexstring.Length)
                                   .Where(x => x % 2 == 0)
                                   .Select(x => Convert.ToByte(hexstring.Substring(x, 2), 16))
                                   .ToList();
            AplFrame frame = new AplFrame();
            frame.ToFrame(bytes);
            return frame;
        }
    }
}
