/*
 * Extension methods that turn a KmpRegister's raw bytes into a decimal, DateTime or string,
 * checked against its RegisterType and, for dates, chosen by Unit. The numeric path pads the bytes
 * to eight, reads an unsigned 64-bit integer and scales it by the sign-exponent byte, and the
 * numeric date units reuse it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Keystone.Utilities.Registers
{
    public static class KmpRegisterConversion
    {
        public static byte NoDecimals(this KmpRegister kmpRegister)
        {
            if (kmpRegister.RegisterType != RegisterType.Decimal)
                throw new ArgumentException("Register does not contain decimal value");

            // Bits 0 to 5 hold the exponent magnitude; the exponent's sign in bit 6 is ignored
            // here.
            var noDecimals = kmpRegister.SignExponent & 0b00111111;
            return (byte) noDecimals;
        }

        public static decimal ConvertToDecimal(this KmpRegister kmpRegister)
        {
            if (kmpRegister.RegisterValue.Count > 8)
            {
                throw new ArithmeticException("ToDecimal_MoreThan8Bytes");
            }
            var frameReg = new List<byte>();

            // More than eight bytes throws. Zeros go first, then big-endian bytes are appended
            // after them and little-endian bytes inserted at the front, so {0x01, 0x02} reads as
            // 258 big-endian and 513 little-endian.
            for (int i = 0; i < 8 - kmpRegister.RegisterValue.Count; i++)
            {
                frameReg.Add(0);
            }
            for (int i = 0; i < kmpRegister.RegisterValue.Count; i++)
            {
                frameReg.Insert(kmpRegister.BigEndian ? frameReg.Count : i, kmpRegister.RegisterValue[i]);
            }

            var value = ToUInt64(frameReg, kmpRegister.BigEndian);
			var exponent = kmpRegister.SignExponent & 0b00111111;

            // Bit 7 negates the value and bit 6 negates the exponent: 0xC2 means a negative value
            // with exponent -2, so raw 12345 becomes -123.45. The power of ten is a double cast to
            // decimal, so 10 to the 29th or more throws OverflowException.
            var bits = new BitArray(new byte[] {kmpRegister.SignExponent});
            
            var returnValue = (decimal) value * (decimal) (Math.Pow(-1, Convert.ToInt16(bits.Get(7))) *
                                         Math.Pow(10, Math.Pow(-1, Convert.ToInt16(bits.Get(6))) * exponent));
            return returnValue;
        }

        private static ulong ToUInt64(List<byte> arr, bool BigEndian)
        {
            ulong val = 0;
            // Reversing puts the most significant byte last, the order BitConverter reads on a
            // little-endian host; the second reverse restores the caller's list.
            if (BigEndian) arr.Reverse();
            val = BitConverter.ToUInt64(arr.ToArray(), 0);
            if (BigEndian) arr.Reverse();
            return val;
        }

        public static DateTime ConvertToDateTime(this KmpRegister kmpRegister)
        {
            if (kmpRegister.RegisterType != RegisterType.DateTime)
                throw new ArgumentException("Register is not a DateTime value");

            var ret = new DateTime(2000, 1, 1);

            switch (kmpRegister.Unit)
            {
                // Reads the number as yymmdd: year 2000 + value / 10000, month the middle two
                // digits and day the last two. Zero, or a zero month or day, keeps the initial
                // value; an out-of-range month or day makes the DateTime constructor throw.
                case 0x30:
                    var decimalValue = Convert.ToInt32(ConvertToDecimal(kmpRegister));
                    var year = 2000 + decimalValue / 10000;
                    var month = (decimalValue % 10000) / 100;
                    var day = decimalValue % 100;
                    if (decimalValue != 0 && month > 0 && day > 0)
                    {
                        ret = new DateTime(year, month, day);
                    }
                    break;
                case 0x2F:
                case 0x31:
                case 0x32:
                case 0x33:
                case 0x34:
                case 0x35:
                case 0x3E:
                case 0x3F:
                case 0x40:
                case 0x4C:
                // Any unit other than 0x30, 0x48 and 0x4F throws NotImplementedException.
                default:
                    throw new NotImplementedException();
                case 0x48:
                    var sec = Convert.ToUInt64(ConvertToDecimal(kmpRegister));
                    // Keeps the low 32 bits, so the offset wraps at 4294967296 seconds; a value of
                    // 3600 adds one hour.
                    sec = sec % 0x100000000;
                    ret = ret.AddSeconds(sec);
                    break;
                case 0x4f:
                    
                    // Reads raw bytes, least significant first: second, minute, hour, day, month,
                    // then years after 2000 in byte 5. Fewer than six bytes or a zero month or day
                    // keeps the initial value.
                    var frame = kmpRegister.RegisterValue;
                    if (frame.Count >=6)
                    {
                        var y = 2000 + frame[5];
                        var mt = frame[4];
                        var day3 = frame[3];
                        var h = frame[2];
                        var min = frame[1];
                        var s = frame[0];
                        if(mt > 0 && day3 >0)
                            ret = new DateTime(y, mt, day3, h, min, s);
                    }


                    break;
            }

            return ret;

           
        }

        public static string ConvertToString(this KmpRegister kmpRegister)
        {
            if (kmpRegister.RegisterType != RegisterType.String)
                throw new ArgumentException("Register is not a string");

            var msg = "";
            for (int i = 0; i < kmpRegister.RegisterValue.Count; i++)
            {
                // Zero bytes are skipped wherever they occur; every other byte maps to the char
                // with the same code, 0 to 255.
                if (kmpRegister.RegisterValue[i] != 0)
                {
                    msg += Convert.ToChar(kmpRegister.RegisterValue[i]);
                }

            }


            return msg;
        }
    }
}
