/*
 * Builds Register objects from a DateTime as a clock or date register, from a byte list holding a
 * run of register records, or from one colon-separated hex string. Each byte record is two id
 * bytes (high first), a unit byte, a length byte, a sign-exponent byte and then length value
 * bytes. The list parsers step over one record at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Keystone.Utilities.Registers
{
    [ExcludeFromCodeCoverage]
    public static class RegisterExtentions
    {
        public static Register ToKmpClock(this DateTime dt)
        {
            var reg = new Register();
            {
                reg.Unit = 0x2f;
                reg.Id = 0x03EA;
                reg.SignExp = 0x00;
                reg.Value.Add(0);
                reg.Value.Add((byte) dt.Hour);
                reg.Value.Add((byte) dt.Minute);
                reg.Value.Add((byte) dt.Second);
            }
            return reg;
        }
        public static Register ToKmpDato1(this DateTime dt)
        {
            var reg = new Register();
            {
                reg.Unit = 0x30;
                reg.Id = 0x03EB;
                reg.SignExp = 0x00;
                reg.Value.Add(0);
                reg.Value.Add((byte)(dt.Year % 100));
                reg.Value.Add((byte)dt.Month);
                reg.Value.Add((byte)dt.Day);
            }
            return reg;
        }
        public static List<Register> ToKmpRegister(this List<byte> lb)
        {
            if (lb == null)
                throw new ArgumentNullException();
            // The list must end exactly at a record boundary, since a trailing partial record
            // makes indexing or GetRange throw.
            if (lb.Count < 6)
                throw new ArgumentOutOfRangeException();
            var listOfRegisters = new List<Register>();
            // Each step skips the five header bytes plus the length byte's value. [0x03, 0xEA,
            // 0x2F, 0x02, 0x00, 0x0C, 0x22] gives Id 0x03EA, Unit 0x2F, SignExp 0 and Value {0x0C,
            // 0x22}, then i becomes 7 and the loop ends. A length of 0 gives a register with an
            // empty Value.
            for (int i = 0; i < lb.Count; i += 5 + (lb[i + 3]))
            {
                var reg = new Register();
                reg.Id = (ushort) (lb[i] << 8 | lb[i + 1]);
                reg.Unit = lb[i + 2];
                reg.SignExp = lb[i + 4];
                reg.Value.AddRange(lb.GetRange(i + 5, lb[i + 3]));
                listOfRegisters.Add(reg);
            }
            return listOfRegisters;
        }

        public static List<Register> ToKmpRegisterCounted(this List<byte> lb, int countPrFormat)
        {
            if (lb == null)
                throw new ArgumentNullException();
            if (lb.Count < 6)
                throw new ArgumentOutOfRangeException();
            if(countPrFormat > lb.Count)
                throw new ArgumentOutOfRangeException();

            var listOfRegisters = new List<Register>();
            // Each header is followed by countPrFormat values of the length byte's size, and each
            // value becomes its own Register with the same id, unit and sign-exponent. With
            // countPrFormat 3 and length 2, six value bytes give three registers and the next
            // header starts 11 bytes on. A length of 0 yields no registers for that header.
            for (int i = 0; i < lb.Count; i += 5 + (countPrFormat * lb[i+3]))
            {
                for (int j = 0; j < countPrFormat * lb[i+3]; j+=lb[i+3])
                {
                    var reg = new Register();
                    reg.Id = (ushort)(lb[i] << 8 | lb[i + 1]);
                    reg.Unit = lb[i + 2];
                    reg.SignExp = lb[i + 4];
                    reg.Value.AddRange(lb.GetRange(i + 5 + j, lb[i + 3]));
                    listOfRegisters.Add(reg);
                }
            }
            return listOfRegisters;
        }

        public static List<Register> ToKmpRegister(this List<byte> lb, int startIndex)
        {
            if (lb == null)
                throw new ArgumentNullException();
            if (lb.Count < 6)
                throw new ArgumentOutOfRangeException();
            var listOfRegisters = new List<Register>();
            for (int i = startIndex; i < lb.Count; i += 5 + (lb[i + 3]))
            {
                var reg = new Register();
                reg.Id = (ushort)(lb[i] << 8 | lb[i + 1]);
                reg.Unit = lb[i + 2];
                reg.SignExp = lb[i + 4];
                reg.Value.AddRange(lb.GetRange(i + 5, lb[i + 3]));
                listOfRegisters.Add(reg);
            }
            return listOfRegisters;
        }

        public static List<Register> ToKmpRegister(this List<byte> lb, int startIndex, int endIndex)
        {
            if (lb == null)
                throw new ArgumentNullException();
            if (lb.Count < 6)
                throw new ArgumentOutOfRangeException();

            var listOfRegisters = new List<Register>();
            // Only a record's start is compared with endIndex; a record beginning before it is
            // read in full even if it runs past.
            for (int i = startIndex; i < endIndex; i += 5 + (lb[i + 3]))
            {
               var reg = new Register();
                reg.Id = (ushort) (lb[i] << 8 | lb[i + 1]);
                reg.Unit = lb[i + 2];
                reg.SignExp = lb[i + 4];
                reg.Value.AddRange(lb.GetRange(i + 5, lb[i + 3]));
                listOfRegisters.Add(reg);
            }
            return listOfRegisters;
        }

        public static Register ToKmpRegister(this string str)
        {
            if (str == null)
                throw new ArgumentNullException();

            // Fields are id, unit, length, sign-exponent, then value bytes, all hex without a 0x
            // prefix. Empty fields are dropped, so "3EA:2F:2:0:0C:22" gives Id 0x3EA, Unit 0x2F,
            // SignExp 0 and Value {0x0C, 0x22}.
            var arr = str.Split(new[] {':'}, StringSplitOptions.RemoveEmptyEntries);
            if (arr.Count() < 5)
                throw new InvalidOperationException();

            var reg = new Register();
            reg.Id = ushort.Parse(arr[0], NumberStyles.AllowHexSpecifier);
            reg.Unit = byte.Parse(arr[1], NumberStyles.AllowHexSpecifier);
            reg.SignExp = byte.Parse(arr[3], NumberStyles.AllowHexSpecifier);
            // The length field sets how many value fields are read; extra fields are ignored, and
            // too few make arr[i] throw IndexOutOfRangeException.
            for (int i = 4; i < 4 + byte.Parse(arr[2], NumberStyles.AllowHexSpecifier); i++)
            {
                reg.Value.Add(byte.Parse(arr[i], NumberStyles.AllowHexSpecifier));
            }

            return reg;
        }
    }
}
